using System.Collections.Generic;

namespace dortarel.Model.Integration.GetirOrder
{
    /// <summary>
    /// A Getir order as stored in PhoneOrderJson: the order under "foodOrder", its products with
    /// their option categories, options nested under options. Names come per language ("tr").
    /// </summary>
    public class FoodOrder
    {
        public _GetirOrder foodOrder { get; set; }
    }

    public class _GetirOrder
    {
        public List<Product> products { get; set; }
    }

    public class Product
    {
        public Name name { get; set; }
        public List<OptionCategory> optionCategories { get; set; }
    }

    public class OptionCategory
    {
        public List<Option> options { get; set; }
    }

    public class Option
    {
        public Name name { get; set; }
        public List<OptionCategory> optionCategories { get; set; }
    }

    public class Name
    {
        public string tr { get; set; }
    }
}
