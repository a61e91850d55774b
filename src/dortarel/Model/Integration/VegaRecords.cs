namespace dortarel.Model.Integration
{
    /// <summary>
    /// Customer account (TBLCARI) the integration posts the branch's sales to.
    /// </summary>
    public class Cari
    {
        public int IND { get; set; }
    }

    /// <summary>
    /// Bank account that card payments are posted to.
    /// </summary>
    public class Banka
    {
        public int IND { get; set; }
    }

    /// <summary>
    /// Store (warehouse) that the branch's stock movements go to.
    /// </summary>
    public class Depo
    {
        public int IND { get; set; }
    }

    /// <summary>
    /// Branch of the accounting company; SUBEADI goes on cash records.
    /// </summary>
    public class Sube
    {
        public int IND { get; set; }
        public string SUBEADI { get; set; }
    }

    /// <summary>
    /// Cash desk of a branch; KASAADI goes on cash records.
    /// </summary>
    public class Kasa
    {
        public int IND { get; set; }
        public string KASAADI { get; set; }
    }

    /// <summary>
    /// Accounting company; its IND gives the table prefix (F0012).
    /// </summary>
    public class Firma
    {
        public int IND { get; set; }
    }

    /// <summary>
    /// Accounting period; its IND gives the period prefix (D0003).
    /// </summary>
    public class Donem
    {
        public int IND { get; set; }
    }
}
