namespace lordetra.View
{

#pragma warning disable CS1970 // Delegate type is not CLSCompliant
    /// <summary>
    /// The handler receives the item selected.
    /// </summary>
    public delegate void ItemSelectedHandler(ItemSelectedHandlerArgs e);
#pragma warning restore CS1970 // Delegate type is not CLSCompliant

    /// <summary>
    /// The id and caption of the item selected, and the selection state of the touch screen.
    /// </summary>
    public class ItemSelectedHandlerArgs
    {
        public int Id;
        public string Text;
        public dortarel.Gui.TouchScreenPresenter.Selected Selected;
    }

    /// <summary>
    /// The row that an action applies to.
    /// </summary>
    public class DataRowSelectedEventArgs : System.EventArgs
    {
        public System.Data.DataRow SelectedRow;
        public dortarel.Gui.TouchScreenPresenter.Selected Selected;
    }
}
