using System.Windows.Forms;
using System.Net.Sockets;
using System.Timers;
using DevExpress.XtraEditors;
using System.IO.Ports;
using FastReport;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraBars;
using lordetra.Data;
using Newtonsoft.Json;
using VegaInposWrapper;


namespace dortarel.Weighing
{
    /// <summary>
    /// An empty class with no members in this file.
    /// </summary>
    class WeMachine
    {
    }
}
