namespace lordetra.View.PhoneOrder
{
    /// <summary>
    /// Returns a string result to the view that raised the event.
    /// </summary>
    public delegate string DoCollectEventHandler(object sender, DoCollectEventArgs args);
}
