/*
 * Gives typed access to one DataRow whose columns hold a product name, an equivalent product name,
 * a multiplier and two choice ids. Each getter reads the row on every access and each setter
 * writes straight into it. The object keeps no copy of the values, so it shares the row with
 * whoever passed it in.
 */
namespace lordetra.Data
{
    public class EquProduct
    {

        private System.Data.DataRow headerRow;

        public System.Data.DataRow HeaderRow
        {
            get
            {
                return headerRow;
            }
            set
            {
                headerRow = value;
            }
        }

        public EquProduct(System.Data.DataRow dr)
        {
            headerRow = dr;
        }


       public int Id
        {
            get
            {
                return DataService.int_TryParse(HeaderRow["Id"].ToString(), 0);
            }
            set
            {
                HeaderRow["Id"] = value;
            }
        }

        public string ProductName
        {
            get
            {
                return HeaderRow["ProductName"].ToString();
            }
            set
            {
                HeaderRow["ProductName"] = value;
            }
        }

        public string EquProductName
        {
            get
            {
                return HeaderRow["EquProductName"].ToString();
            }
            set
            {
                HeaderRow["EquProductName"] = value;
            }
        }

        public decimal Multiplier
        {
            get
            {
                // The cell must hold decimal text, because this getter has no fallback: an empty
                // or DBNull cell becomes "" and decimal.Parse then throws FormatException.
                return decimal.Parse(HeaderRow["Multiplier"].ToString());
            }
            set
            {
                HeaderRow["Multiplier"] = value;
            }
        }

        public int Choice1Id
        {
            get
            {
                // A missing or non-numeric id reads as -1. Product.encodeProductName only uses ids
                // above -1, so -1 means no choice there.
                return DataService.int_TryParse(HeaderRow["choice1Id"].ToString(),-1);
            }
            set
            {
                HeaderRow["choice1Id"] = value;
            }
        }

        public int Choice2Id
        {
            get
            {
                return DataService.int_TryParse(HeaderRow["choice2Id"].ToString(),-1);
            }
            set
            {
                HeaderRow["choice2Id"] = value;
            }
        }
    
    
    }
}
