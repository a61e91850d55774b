/*
 * Plain data classes with auto-implemented properties and no behavior. Each is shaped as one row
 * of integration data: product costs, count document numbers, a database name, an open-account
 * debit, production input and output lines, sold lines, payment headers and lines, cash desk
 * entries and stock differences. Nothing in them validates or converts values, so decimals, dates
 * and strings hold whatever the filling code puts there.
 */
using System;

namespace dortarel.Model.Integration
{
    /// <summary>
    /// A product and option text with its Cost and BomCost, bounded by CostStart and CostEnd. No
    /// check keeps CostStart before CostEnd.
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
    /// A count dated EntSayimTarihi that carries two integer document numbers, GirisBelgeNo and
    /// CikisBelgeNo.
    /// </summary>
    public class EntCount
    {
        public int Id { get; set; }
        public DateTime EntSayimTarihi { get; set; }
        public int GirisBelgeNo { get; set; }
        public int CikisBelgeNo { get; set; }
    }

    /// <summary>
    /// Holds only an Id and a Name, and Name has no default, so it is null until set.
    /// </summary>
    public class Db
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Debit is held as a string, not a decimal.
    /// </summary>
    public class EntOpenAcc
    {
        public int Id { get; set; }
        public string Debit { get; set; }
    }

    /// <summary>
    /// One production input line: product and options with quantity, unit price, integer VAT rate
    /// and date, tied to a header through HeaderId.
    /// </summary>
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
    /// One material line carrying both its stock identity (StokId, StokKodu, MaterialName, BirimEX)
    /// and the product and header it is linked to.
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
    /// One sold line with price, quantity, integer VAT rate, date and a free-text Comment. Unlike
    /// the production types, it carries no HeaderId.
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

    /// <summary>
    /// One payment header: the bill's cash, card, ticket and online totals with its discount.
    /// </summary>
    public class EntPaymentHeader
    {
        public int Id { get; set; }
        public decimal CashPayment { get; set; }
        public decimal CreditPayment { get; set; }
        public decimal TicketPayment { get; set; }
        public decimal OnlinePayment { get; set; }
        public decimal Discount { get; set; }
        public DateTime PaymentTime { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress { get; set; }
        public int FastSale { get; set; }
        public string TableNo { get; set; }
        public string PaymentDetail { get; set; }
        public string PaymentMethod { get; set; }
    }

    /// <summary>
    /// One payment line of a bill.
    /// </summary>
    public class EntPayment
    {
        public int Id { get; set; }
        public int PaymentId { get; set; }
        public decimal Amount { get; set; }
        public string PaymentDetail { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime PaymentTime { get; set; }
    }

    /// <summary>
    /// One cash desk income or expense entry.
    /// </summary>
    public class EntCase
    {
        public int Id { get; set; }
        public decimal Revenue { get; set; }
        public decimal Expense { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Difference between inventory and count for one stock item and unit.
    /// </summary>
    public class EntDifference
    {
        public int StokId { get; set; }
        public int BirimId { get; set; }
        public decimal Envanter { get; set; }
        public decimal Sayim { get; set; }
        public decimal Miktar { get; set; }
        public decimal Maliyet { get; set; }
    }
}
