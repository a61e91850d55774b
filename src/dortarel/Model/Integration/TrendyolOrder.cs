using System.Collections.Generic;

namespace dortarel.Model.Integration.TrendyolOrder
{
    /// <summary>
    /// A Trendyol package as stored in PhoneOrderJson: its order lines.
    /// </summary>
    public class Package
    {
        public List<Product> lines { get; set; }
    }

    public class Product
    {
    }
}
