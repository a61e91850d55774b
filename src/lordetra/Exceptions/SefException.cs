using System;

/// <summary>
/// Business-rule failure whose message is shown to the user as it is.
/// </summary>
public class SefException : Exception
{
    public SefException(string message) : base(message)
    {
    }
}
