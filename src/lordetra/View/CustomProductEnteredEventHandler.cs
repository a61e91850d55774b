namespace lordetra.View
{
    /// <summary>
    /// The handler receives the details of a product typed in by hand.
    /// </summary>
    public delegate void CustomProductEnteredEventHandler(CustomProductEnteredArgs e);
}
