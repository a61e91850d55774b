namespace lordetra.View
{
    /// <summary>
    /// Product selection screen of a phone order: it takes items the way the order screen does,
    /// so it is the order view under the name the phone-order controller asks for.
    /// </summary>
    public interface IPhoneOrderProductSelectionOrderView : IOrderView
    {
    }
}
