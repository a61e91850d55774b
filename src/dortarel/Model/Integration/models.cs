using System;

namespace dortarel.Model.Integration
{
    /// <summary>
    /// Cost of a product and option over the CostStart to CostEnd period; Cost and BomCost are kept
    /// separately.
    /// </summary>
    public class EntCost
    {
        public int Id { get; set; }
        public string ProductName { get; set; }
        public string Options { get; set; }
        public decimal Cost { get; set; }
        public decimal BomCost { get; set; }
        public DateTime CostStart { get; set; }
        public DateTime CostEnd { get; set; }
    }

    /// <summary>
    /// Links a stock count date to its input and output document numbers.
    /// </summary>
    public class EntCount
    {
        public int Id { get; set; }
        public DateTime EntSayimTarihi { get; set; }
        public int GirisBelgeNo { get; set; }
        public int CikisBelgeNo { get; set; }
    }

    public class Db
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class EntOpenAcc
    {
        public int Id { get; set; }
        public string Debit { get; set; }
    }

    public class EntProductionInput
    {
        public int Id { get; set; }
        public string ProductName { get; set; }
        public string Options { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public int VatRate { get; set; }
        public DateTime Date { get; set; }
        public int HeaderId { get; set; }
    }

    /// <summary>
    /// One stock consumption line of a production output, tying a product sale to the material it
    /// used, by stock id and code.
    /// </summary>
    public class EntProductionOutput
    {
        public int HeaderId { get; set; }
        public int Id { get; set; }
        public int StokId { get; set; }
        public string MaterialName { get; set; }
        public decimal Quantity { get; set; }
        public string ProductName { get; set; }
        public string Options { get; set; }
        public DateTime Date { get; set; }
        public string StokKodu { get; set; }
        public int BirimEX { get; set; }
        public int ProductId { get; set; }
    }

    /// <summary>
    /// One sold line. Price and Quantity are decimal, so fractional quantities can be held.
    /// </summary>
    public class EntSold
    {
        public int Id { get; set; }
        public string ProductName { get; set; }
        public string Options { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public int VatRate { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; }
    }
}
