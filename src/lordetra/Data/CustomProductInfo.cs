/*
 * Holds a custom product's name and price; Product.encodeProductName adds a non-empty name as the
 * last dotted part.
 */
namespace lordetra.Data
{
    public class CustomProductInfo
    {
        public string m_customProductName="";
        public decimal m_customProductPrice=0;

        public CustomProductInfo(decimal customProductPrice, string customProductName)
        {
            this.m_customProductPrice = customProductPrice;
            this.m_customProductName = customProductName;
        }


    }
}
