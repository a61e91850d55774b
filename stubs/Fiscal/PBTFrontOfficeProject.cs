// Stand-in for PBTFrontOfficeProject, the PBT 990 fiscal register's front-office SDK
// (FPUFuctions, FPUResult). The register is a device, so this stand-in plays one that works:
// it accepts the calls, keeps the open receipt in memory (lines, discount, payments), answers
// as the device does (error 91 when a receipt is already open, an error when a sale comes with
// no open receipt or a receipt is closed before it is paid) and keeps the closed receipts, the
// restaurant checks and the display text in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PBTFrontOfficeProject
{
    public class FPUResult
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; } = "";
        public string Data { get; set; } = "";

        internal static FPUResult Ok(string data = "") { return new FPUResult { Data = data ?? "" }; }
        internal static FPUResult Error(int code, string message) { return new FPUResult { ErrorCode = code, ErrorMessage = message }; }
    }

    /// <summary>An operation left open on the device (an open receipt).</summary>
    public class FPUOperation
    {
        public string Type { get; set; }
        public int ReceiptNumber { get; set; }
    }

    public class FPUReceiptLine
    {
        public string Description { get; set; }
        public int DepartmentCode { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
    }

    public class FPUReceipt
    {
        public int Number { get; set; }
        public int CashierId { get; set; }
        public int ReceiptType { get; set; }
        public List<FPUReceiptLine> Lines { get; } = new List<FPUReceiptLine>();
        public List<string> Texts { get; } = new List<string>();
        public decimal Discount { get; set; }
        public Dictionary<int, decimal> Payments { get; } = new Dictionary<int, decimal>();
        public bool Cancelled { get; set; }
        public decimal Total { get { return Lines.Sum(l => l.Price * l.Quantity) + Discount; } }
        public decimal Paid { get { return Payments.Values.Sum(); } }
    }

    public class FPUFuctions
    {
        /// <summary>
        /// This one shared instance keeps every receipt, check and display line in memory for the
        /// life of the process, whereas the real SDK sends these calls to the register, so nothing
        /// here is printed or kept on a device.
        /// </summary>
        static readonly FPUFuctions instance = new FPUFuctions();
        public static FPUFuctions Instance { get { return instance; } }

        readonly object sync = new object();
        int lastReceipt;
        FPUReceipt open;

        public int LoggedInCashier { get; private set; }
        public List<FPUReceipt> Journal { get; } = new List<FPUReceipt>();
        public Dictionary<int, double> RestaurantChecks { get; } = new Dictionary<int, double>();
        public string[] Display { get; private set; } = { "", "" };

        public FPUResult CashierLogin(int cashierId, string cashierPassword)
        {
            lock (sync) { LoggedInCashier = cashierId; return FPUResult.Ok(cashierId.ToString()); }
        }

        public FPUResult OpenFiscalReceipt(int cashierId, int receiptType, string cashierPassword, string receiptDate, string receiptTime, int receiptNumber)
        {
            lock (sync)
            {
                if (open != null) return FPUResult.Error(91, "Acik belge var");
                open = new FPUReceipt { Number = ++lastReceipt, CashierId = cashierId, ReceiptType = receiptType };
                return FPUResult.Ok(open.Number.ToString());
            }
        }

        public FPUResult Registeringsale(string saleDescription, string consumptionTaxRate, string specialConsumptionTaxRate, string specialConsumptionTaxRate2,
            int departmentCode, int stockCode, int invoiceType, decimal salePrice, decimal discountLimit, decimal saleQuantity)
        {
            lock (sync)
            {
                if (open == null) return FPUResult.Error(2, "Acik belge yok");
                if (saleQuantity <= 0 || salePrice < 0) return FPUResult.Error(5, "Gecersiz tutar");
                open.Lines.Add(new FPUReceiptLine { Description = saleDescription, DepartmentCode = departmentCode, Price = salePrice, Quantity = saleQuantity });
                return FPUResult.Ok(open.Total.ToString(CultureInfo.InvariantCulture));
            }
        }

        public FPUResult PrintFreeFiscalText(string text)
        {
            lock (sync)
            {
                if (open == null) return FPUResult.Error(2, "Acik belge yok");
                open.Texts.Add(text);
                return FPUResult.Ok();
            }
        }

        public FPUResult Subtotal()
        {
            lock (sync)
            {
                if (open == null) return FPUResult.Error(2, "Acik belge yok");
                return FPUResult.Ok(open.Total.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>type "D" is a discount (a negative amount), anything else a surcharge.</summary>
        public FPUResult PreAndDiscount(string type, decimal amount)
        {
            lock (sync)
            {
                if (open == null) return FPUResult.Error(2, "Acik belge yok");
                open.Discount += amount;
                return FPUResult.Ok(open.Total.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>A payment of the given type (0 cash, 1 card, 2 meal ticket, ...).</summary>
        public FPUResult TotalCalculating(int paymentType, decimal amount)
        {
            lock (sync)
            {
                if (open == null) return FPUResult.Error(2, "Acik belge yok");
                decimal v;
                open.Payments[paymentType] = (open.Payments.TryGetValue(paymentType, out v) ? v : 0) + amount;
                return FPUResult.Ok(Math.Max(0, open.Total - open.Paid).ToString(CultureInfo.InvariantCulture));
            }
        }

        public FPUResult CloseFiscalReceipt()
        {
            lock (sync)
            {
                if (open == null) return FPUResult.Error(2, "Acik belge yok");
                if (open.Paid < open.Total) return FPUResult.Error(3, "Odeme tamamlanmadi");
                Journal.Add(open);
                var n = open.Number;
                open = null;
                return FPUResult.Ok(n.ToString());
            }
        }

        public FPUResult CancelFiscalReceipt()
        {
            lock (sync)
            {
                if (open == null) return FPUResult.Error(2, "Acik belge yok");
                open.Cancelled = true;
                Journal.Add(open);
                open = null;
                return FPUResult.Ok();
            }
        }

        /// <summary>Cancels whatever is open, paid or not.</summary>
        public FPUResult SpecilCancelFiscalReceipt() { return CancelFiscalReceipt(); }

        public List<FPUOperation> CheckOpenOperations()
        {
            lock (sync)
            {
                var list = new List<FPUOperation>();
                if (open != null) list.Add(new FPUOperation { Type = "FiscalReceipt", ReceiptNumber = open.Number });
                return list;
            }
        }

        public FPUResult Addrestaurantcheck(int checkNumber, double amount)
        {
            lock (sync) { RestaurantChecks[checkNumber] = amount; return FPUResult.Ok(checkNumber.ToString()); }
        }

        public FPUResult Deleterestaurantcheck(int checkNumber)
        {
            lock (sync)
            {
                if (!RestaurantChecks.Remove(checkNumber)) return FPUResult.Error(4, "Adisyon bulunamadi");
                return FPUResult.Ok();
            }
        }

        public FPUResult WriteToDisplay(string line1, string line2)
        {
            lock (sync) { Display = new[] { line1 ?? "", line2 ?? "" }; return FPUResult.Ok(); }
        }

        /// <summary>An expense slip (refund) with its amounts; kept as a closed receipt.</summary>
        public FPUResult ExpenseslipInfo(double slipType, double paymentType, double amount, double vatRate, double total,
            double a6, double a7, double a8, double a9, double a10)
        {
            lock (sync)
            {
                if (open != null) return FPUResult.Error(91, "Acik belge var");
                var r = new FPUReceipt { Number = ++lastReceipt, ReceiptType = (int)slipType };
                r.Lines.Add(new FPUReceiptLine { Description = "GIDER PUSULASI", Price = (decimal)total, Quantity = 1 });
                r.Payments[(int)paymentType] = (decimal)total;
                Journal.Add(r);
                return FPUResult.Ok(r.Number.ToString());
            }
        }
    }
}
