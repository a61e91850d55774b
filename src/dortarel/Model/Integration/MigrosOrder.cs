using System.Collections.Generic;

namespace dortarel.Model.Integration.MigrosOrder
{
    /// <summary>
    /// A Migros order as stored in PhoneOrderJson: its products with their options and sub-options.
    /// </summary>
    public class PendingOrderDetailsDTO
    {
        public List<Product> products { get; set; }
    }

    public class Product
    {
        public string name { get; set; }
        public List<Option> options { get; set; }
    }

    public class Option
    {
        public string itemNames { get; set; }
        public string optionType { get; set; }
        public bool excluded { get; set; }
        public int quantity { get; set; }
        public List<SubOption> subOptions { get; set; }
    }

    public class SubOption
    {
        public string itemNames { get; set; }
        public int quantity { get; set; }
    }
}
