using System.Collections.Generic;

namespace dortarel.Model.Integration.YemeksepetiOrder
{
    /// <summary>
    /// A Yemeksepeti order as stored in PhoneOrderJson: its products with the selected toppings and
    /// their children.
    /// </summary>
    public class Order
    {
        public List<Product> products { get; set; }
    }

    public class Product
    {
        public string name { get; set; }
        public List<SelectedTopping> selectedToppings { get; set; }
    }

    public class SelectedTopping
    {
        public string name { get; set; }
        public string type { get; set; }
        public int quantity { get; set; }
        public List<Children> children { get; set; }
    }

    public class Children
    {
        public string name { get; set; }
        public int quantity { get; set; }
    }
}
