/*
 * Holds one header record as settable properties: ids, date, customer name and address, decimal
 * discount and debit, bill type, comment, an EFatura flag with UUID, invoice number and alias, and
 * status codes; unset values keep their type defaults.
 */
using System;

namespace dortarel.Model.Integration
{
    public class EntSoldHeader
    {
        public int Id { get; set; }
        public int SoldId { get; set; }
        public DateTime Date { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress { get; set; }
        public decimal Discount { get; set; }
        public decimal Debit { get; set; }
        public int BillType { get; set; }
        public string Comment { get; set; }
        public bool EFatura { get; set; }
        public string UUID { get; set; }
        public string InvoiceNo { get; set; }
        public string Alias { get; set; }
        public int Status { get; set; }
        public int integrationfolder { get; set; }
        public int CustomerId { get; set; }
    }
}
