namespace lordetra.View
{

#pragma warning disable CS1970 // Delegate type is not CLSCompliant
    /// <summary>
    /// The handler receives the item selected.
    /// </summary>
    public delegate void ItemSelectedHandler(ItemSelectedHandlerArgs e);
#pragma warning restore CS1970 // Delegate type is not CLSCompliant
}
