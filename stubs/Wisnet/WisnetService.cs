// Stand-in for Wisnet.WisnetService, the client of a Wi-Fi voucher web service (a hotspot gives
// a customer Internet access for the hours of a bill). Plain stand-in: no web call; it answers
// from its input. setCompanyToken keeps the company group, token and address; VoucherSave makes
// the voucher code from the bill id and period (null when no token was set, as a refused call),
// and keeps the vouchers made in memory.
using System;
using System.Collections.Generic;

namespace Wisnet
{
    public class WisnetVoucher
    {
        public string Code { get; set; }
        public int BillId { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string Group { get; set; }
    }

    public static class WisnetService
    {
        static string group = "", token = "", url = "";
        public static List<WisnetVoucher> Vouchers { get; } = new List<WisnetVoucher>();

        public static void setCompanyToken(string companyGroup, string companyToken, string serviceUrl)
        {
            group = companyGroup ?? "";
            token = companyToken ?? "";
            url = serviceUrl ?? "";
        }

        /// <summary>A voucher valid from start to end (texts "yyyy/MM/dd HH:mm") for the bill.</summary>
        public static string VoucherSave(int billId, string start, string end)
        {
            if (string.IsNullOrEmpty(token)) return null;
            uint h = 2166136261;
            foreach (var c in group + "|" + billId + "|" + start + "|" + end) { h ^= c; h *= 16777619; }
            var code = (h % 1000000).ToString("D6");
            lock (Vouchers) Vouchers.Add(new WisnetVoucher { Code = code, BillId = billId, Start = start, End = end, Group = group });
            return code;
        }
    }
}
