namespace lordetra.View
{
    /// <summary>
    /// The handler receives the details of a product typed in by hand.
    /// </summary>
    public delegate void CustomProductEnteredEventHandler(CustomProductEnteredArgs e);

    /// <summary>
    /// The price and name typed in.
    /// </summary>
    public class CustomProductEnteredArgs
    {
        public lordetra.Data.CustomProductInfo m_info;
    }
}
