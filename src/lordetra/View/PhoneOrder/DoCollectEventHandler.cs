namespace lordetra.View.PhoneOrder
{
    /// <summary>
    /// Returns a string result to the view that raised the event.
    /// </summary>
    public delegate string DoCollectEventHandler(object sender, DoCollectEventArgs args);

    /// <summary>
    /// The amounts collected from the deliverer for one order.
    /// </summary>
    public class DoCollectEventArgs : System.EventArgs
    {
        public decimal cashPayment_;
        public decimal creditPayment_;
        public decimal ticketPayment_;
        public decimal onlinePayment_;
        public decimal discountTotal;
        public string krediKarti;
        public string yemekKarti;
        public string onlineOdeme;
        public int headerId;
        public lordetra.Model.PhoneOrder.DelivererQueryArgs deliverer;
    }

    /// <summary>
    /// The order marked as paid and its deliverer.
    /// </summary>
    public class DoSetPaidEventArgs : System.EventArgs
    {
        public int headerId;
        public lordetra.Model.PhoneOrder.DelivererQueryArgs selectedDeliverer;
    }
}
