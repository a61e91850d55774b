using System.Windows.Forms;
using VF.DAL;
using SharedCode.ErrorReporter;
using VF.BLL;
using vr.Util;
using System.Net.Sockets;
using System.Timers;
using DevExpress.XtraEditors;
using System.IO.Ports;
using FastReport;
using vr.DataProvider;
using vri18n;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraBars;
using vr.POS.IOInterface;
using lordetra.Data;
using Newtonsoft.Json;
using VegaInposWrapper;
using POSBANK.CDPFirmwareController;


namespace dortarel.Weighing
{
    /// <summary>
    /// An empty class with no members in this file.
    /// </summary>
    class WeMachine
    {
    }
}
