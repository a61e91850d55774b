namespace dortarel.Model.Cost
{
    /// <summary>
    /// A product sold in a period with its options text and the total quantity sold.
    /// </summary>
    public class SoldProduct
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public string Options { get; set; }
        public decimal Quantity { get; set; }
    }
}
