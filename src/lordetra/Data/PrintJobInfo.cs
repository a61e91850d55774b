using System;

namespace lordetra.Data
{
    /// <summary>
    /// One row of the PrintJob queue. It also travels through BinarySerializer, so it has a
    /// parameterless constructor and settable properties.
    /// </summary>
    public class PrintJobInfo
    {
        public PrintJobInfo()
        {
        }

        public PrintJobInfo(int jobType, int billHeaderId, int orderHeaderId, int billId, string userName)
            : this(jobType, billHeaderId, orderHeaderId, billId, userName, Environment.MachineName)
        {
        }

        /// <summary>
        /// alias names the computer whose printers print the job.
        /// </summary>
        public PrintJobInfo(int jobType, int billHeaderId, int orderHeaderId, int billId, string userName, string alias)
        {
            JobType = jobType;
            BillHeaderId = billHeaderId;
            OrderHeaderId = orderHeaderId;
            BillId = billId;
            UserName = userName;
            ComputerName = alias;
        }

        public int JobType { get; set; }
        public int BillHeaderId { get; set; }
        public int OrderHeaderId { get; set; }
        public int BillId { get; set; }
        public string UserName { get; set; }
        public decimal Discount { get; set; }
        public string ComputerName { get; set; }
        public string Data { get; set; }
    }
}
