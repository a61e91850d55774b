/*
 * Reads weights from a scale over a serial port or a TCP connection, and keeps the latest one as
 * text in TeraziAgirlik; serial readings also update the priced total in KgFiyat. Init reads the
 * registry settings and opens the configured port, or connects to the configured address on port
 * 1001. It sends tare commands when automatic tare is on and starts the readers: the serial
 * DataReceived handler (a polling thread under Mono) with a ten-second poll timer for some models,
 * or a network read loop driven by a five-second timer. The model number from the registry chooses
 * which commands go out and how each reply is cut down to a weight. All state is static and shared
 * between the caller's thread, timer threads and the serial event thread. A session ends with
 * Tamam, which turns the weight into miktar, or with Iptal; both close the network connection and
 * reset the displayed weight.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using DevExpress.XtraEditors;
using System.IO.Ports;
using System.Globalization;
using DevExpress.XtraBars;
using lordetra.Data;
using System.Net.NetworkInformation;

namespace dortarel.Weighing
{
    public static class WeighingHelper
    {
        /// <summary>
        /// Set by Init when neither a port nor network use is configured, by Iptal, and by Tamam
        /// for a zero or negative quantity; cleared by Init when a serial port is configured and by
        /// Tamam otherwise.
        /// </summary>
        public static bool iptal = false;
        static string scUyari = "Uyarı";
        static string scPortSecilmemis = "Ayarlardan Terazi portu seçilmemiş...";
        static string tmp = "";
        static string IPgelen = "";
        /// <summary>
        /// Read once when the class is first used, so Init and DaraAl keep connecting to that
        /// address even if the registry changes later.
        /// </summary>
        static string ip = RegistrySettings.getIPAdres();
             
        static string TeraziDefault = "0,000";

        /// <summary>
        /// Five-second timer whose tick runs the blocking TCP read loop; Init creates it disabled,
        /// and the tick's finally turns it on.
        /// </summary>
        static System.Timers.Timer tmrCASIP;
        /// <summary>
        /// Ten-second timer whose tick sends a poll request over sr1; Init enables it only for
        /// models 1, 2, 3, 4 and 13.
        /// </summary>
        static System.Timers.Timer tmrCASPD;
        /// <summary>
        /// Tamam and Iptal swap this to null before closing it, which both ends the read loop and
        /// keeps the timer from restarting.
        /// </summary>
        static System.Net.Sockets.TcpClient tClient;
        static System.Net.Sockets.NetworkStream nStream;
        static System.IO.StreamReader sReader;     

        static TcpClient daraClient;
        static NetworkStream daraStream;

        public static decimal SatisFiyati { get; set; }        

        /// <summary>
        /// Init sets it to 0, and Tamam fills it from the weight only while it is still zero or
        /// less, so a value set beforehand by a caller is kept.
        /// </summary>
        public static decimal miktar { get; set; }

        private static SerialPort sr1;

        public static DialogResult DialogSonuc { get; private set; }
        /// <summary>
        /// Serial models 12 and 13 keep the scale's dot, and other serial models get a comma;
        /// network readings keep the separator the scale sent, except model 7, which follows the
        /// current culture.
        /// </summary>
        public static string TeraziAgirlik { get; set; }

        public static decimal KgFiyat { get; private set; }

        public static bool TeraziAktif { get { return sr1 != null && sr1.IsOpen; } }

        public static bool closeSerialPortFlag = false;

        static string gelen;
        /// <summary>
        /// Last model 10 weight without a 'W'; used when the newest line is too short to hold a
        /// weight, and reset to "0" by Tamam.
        /// </summary>
        static string oncekigelen;
        /// <summary>
        /// Set false on the first model 10 data and never reset in this class, so the tare and zero
        /// sequence goes out once per process.
        /// </summary>
        static bool first = true;
        static int teraziModeli;
        static bool debugMode = false;

        /// <summary>
        /// Must run before the other methods, since it creates sr1 and both timers they use. A
        /// missing configuration only warns and sets Cancel; the rest of Init still runs.
        /// </summary>
        public static void Init()
        {            
            TeraziAgirlik = TeraziDefault;
            KgFiyat = 0;
            // A port that Iptal left open until its next data is closed before the new one opens.
            if (sr1 != null)
                CloseSerialPort();
            // A fresh port per session; monoDataReceived compares instances, so this replacement
            // ends the previous polling thread.
            sr1 = new SerialPort("COM1", 9600, Parity.None);

            if (RegistrySettings.getPortName() == "" && RegistrySettings.getIPAdresiKullan() == 0)
            {
                MessageBox.Show(scPortSecilmemis, scUyari,
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);

                iptal = true;
                DialogSonuc = DialogResult.Cancel;
            }
            miktar = 0;

            if ("1".Equals(DataService.getLocalSettings().getValue("WeMacDebug", "0")))
                debugMode = true;

            if (tmrCASIP != null)
            {
                tmrCASIP.Dispose();
                tmrCASPD.Dispose();
            }
            tmrCASIP = new System.Timers.Timer(5000);
            tmrCASPD = new System.Timers.Timer(10000);
            tmrCASIP.Elapsed += new ElapsedEventHandler(tmrCASIP_Tick);
            tmrCASPD.Elapsed += new ElapsedEventHandler(tmr_Tick);
            teraziModeli = RegistrySettings.getTerazi();

            // A failed connect only shows a message; with tClient null, the first read loop throws
            // at once, is caught quietly and the timer is not restarted.
            if (RegistrySettings.getIPAdresiKullan() == 1)
            {
                try
                {
                    tClient = new System.Net.Sockets.TcpClient(ip, 1001);
                }
                catch (Exception)
                {
                    MessageBox.Show("Terazi ile bağlantı sağlanamadı...", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            if (RegistrySettings.getIPAdresiKullan() == 0 && RegistrySettings.getPortName() != "")
            {


                if (!sr1.IsOpen)
                {
                    sr1.PortName = RegistrySettings.getPortName();

                    if (teraziModeli == 1)
                    {
                        sr1.Parity = Parity.None;
                        sr1.DataBits = 8;
                    }

                    // Enabled before Open, so the poll timer runs even if Open fails; tmr_Tick
                    // then writes nothing while the port is closed.
                    if ((teraziModeli == 1) || (teraziModeli == 2) || (teraziModeli == 3) || (teraziModeli == 4) || (teraziModeli == 13))
                    {
                        tmrCASPD.Enabled = true;
                    }

                    closeSerialPortFlag = false;

                    try
                    {
                        sr1.Open();

                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Terazi ile bağlantı sağlanamadı...", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }

                if (sr1.IsOpen == true)
                {
                    if (RegistrySettings.getOtomatikDara() == 1)
                    {
                        //enable ise model calissin
                        if ((teraziModeli == 0) || (teraziModeli == 6) || (teraziModeli == 5) || (teraziModeli == 3))
                        {
                            // Ten tare commands; for model 0 each is followed by a ten-second
                            // sleep, so Init blocks its caller for about 100 seconds.
                            for (int i = 0; i < 10; i++)
                            {
                                sr1.Write("T");
                                // Mettler Toledo özel durum...
                                if (teraziModeli == 0)
                                    System.Threading.Thread.Sleep(10000);
                            }
                        }
                        if (teraziModeli == 13)
                        {
                            sr1.Write(new byte[] { 0x3c, 0x54, 0x4b, 0x3e, 0x9 }, 0, 5);
                        }
                    }
                }

                iptal = false;
                closeSerialPortFlag = false;
                // Attached even when Open failed; a closed port raises no DataReceived events.
                sr1.DataReceived += new SerialDataReceivedEventHandler(sr1_DataReceived);
                // Mono never raises SerialPort.DataReceived: there a thread hands the port's data
                // to the handler while the port is open.
                if (Type.GetType("Mono.Runtime") != null)
                    new System.Threading.Thread(monoDataReceived) { IsBackground = true }.Start(sr1);
            }

            if (RegistrySettings.getIPAdresiKullan() == 1)
            {
                if (RegistrySettings.getOtomatikDara() == 1)
                {
                    DaraAl();
                }
                // The first network read runs on a thread of its own, as the timer's reads do, so
                // Init returns to the caller.
                new System.Threading.Thread(() => tmrCASIP_Tick(null, null)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Turns on tmrCASIP, the five-second network read timer; the Disable counterpart below
        /// turns it off.
        /// </summary>
        public static void EnableCasPDTimer()
        {
            tmrCASIP.Enabled = true;
        }

        /// <summary>
        /// Turns on tmrCASPD, the ten-second serial poll timer; the Disable counterpart below turns
        /// it off.
        /// </summary>
        public static void EnableCasIPTimer()
        {
            tmrCASPD.Enabled = true;
        }

        public static void DisableCasPDTimer()
        {
            tmrCASIP.Enabled = false;
        }

        public static void DisableCasIPTimer()
        {
            tmrCASPD.Enabled = false;
        }

        /// <summary>
        /// Sends the model's tare command over sr1; models without a case here get nothing. The
        /// writes throw on a closed port, and model 0 blocks for about 100 seconds, as in Init.
        /// </summary>
        public static void DaraAlSeriPort()
        {
            if ((teraziModeli == 0) || (teraziModeli == 6) || (teraziModeli == 5) || (teraziModeli == 3))
            {
                for (int i = 0; i < 10; i++)
                {
                    sr1.Write("T");
                    // Mettler Toledo özel durum...
                    if (teraziModeli == 0)
                        System.Threading.Thread.Sleep(10000);
                }
            }
            if (teraziModeli == 9)
            {
                sr1.Write("KEY17");
                sr1.Write(new byte[] { 0xAF, 0xD, 0xA }, 0, 3);
            }
            if (teraziModeli == 10)
            {
                sr1.Write(new char[] { '\r', '\n', 'Y', 'T', 'A', 'R', 'E' }, 0, 7);
                sr1.Write(new char[] { '0', '0', '.', '0', '0', '0' }, 0, 6);
                sr1.Write(new char[] { '\r', '\n' }, 0, 2);
                sr1.Write(new char[] { 'T', 'A', 'R', 'E', '\r', '\n' }, 0, 6);
            }
            if (teraziModeli == 13)
            {
                sr1.Write(new byte[] { 0x3c, 0x54, 0x4b, 0x3e, 0x9 }, 0, 5);
            }
        }

        public static void DaraAl()
        {
            try
            {
                daraClient = new System.Net.Sockets.TcpClient(ip, 1001);
            }
            catch (Exception)
            {
                MessageBox.Show("Terazi ile bağlantı sağlanamadı...", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            try
            {
                if (daraClient.Connected == true)
                {
                    daraStream = daraClient.GetStream();

                    byte[] message = Encoding.ASCII.GetBytes("T");
                    daraStream.Write(message, 0, message.Length);
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("Hata: " + err.Message);
            }

            if (daraClient != null)
                daraClient.Close();
            daraClient = null;

        }

        private static void log(string text, ListView listView1 = null)
        {
            if (listView1 == null || !listView1.Visible) return;
            listView1.Items.Add(text);
            listView1.EnsureVisible(listView1.Items.Count - 1);
        }
        /// <summary>
        /// Loops until Init replaces sr1 or the port closes, checking every 50 ms for unread bytes
        /// and then calling the handler with null event arguments, which the handler doesn't read.
        /// </summary>
        private static void monoDataReceived(object port)
        {
            SerialPort sp = (SerialPort)port;
            try
            {
                while (sp == sr1 && sp.IsOpen)
                {
                    if (sp.BytesToRead > 0)
                        sr1_DataReceived(sp, null);
                    else
                        System.Threading.Thread.Sleep(50);
                }
            }
            catch (Exception)
            {
                // The port was closed between the check and the read.
            }
        }

        /// <summary>
        /// Reads what the port holds, cuts it down to a weight by model, stores it in TeraziAgirlik
        /// and reprices. Any exception while parsing ends in the first catch, with the exception
        /// text in gelen, while TeraziAgirlik and KgFiyat keep their last values.
        /// </summary>
        private static void sr1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int say;
            string prgelen = gelen;

            try
            {

                //Wait a while to terazi be able to complete data...
                System.Threading.Thread.Sleep(200);
                gelen = sr1.ReadExisting();

                // Iptal's deferred close: the data just read is dropped and the port is closed on
                // this thread.
                if (closeSerialPortFlag)
                {
                    sr1.Close();
                    return;
                }

                if (String.IsNullOrEmpty(gelen.Trim()))
                {
                    return;
                }

                if (teraziModeli == 0)
                {
                    // With no 'N', say is 0 and the cut starts at the beginning. Example: "GN
                    // 1,250 kg\r\n" gives say 2, the comma becomes a dot, and Substring(2, 7) is "
                    // 1.250", stored as "  1,250". Data too short for the cut passes through
                    // unchanged.
                    say = gelen.IndexOf('N') + 1;
                    if (gelen.Length > say + 7)
                    {
                        gelen = gelen.Replace(',', '.');
                        gelen = gelen.Substring(say, 7);
                        gelen = gelen.Replace('\r', '|');
                    }
                }

                if (teraziModeli == 5)
                {
                    // Example: "S  0.500kg" has its S at 0, so say is 1 and the weight is "
                    // 0.500"; data shorter than eight characters throws and is dropped.
                    if ((gelen.StartsWith("S") || gelen.StartsWith("U")) && gelen.Contains("kg"))
                    {
                        say = gelen.IndexOf('S') + 1;
                        if (say == 0)
                            say = gelen.IndexOf('U') + 1;

                        if (say > 0 && gelen.IndexOf('k') > 0)
                        {
                            gelen = gelen.Substring(say, 7);
                            gelen = gelen.Replace('\r', '|');
                        }
                    }
                }

                if (teraziModeli == 6)
                {
                    // Takes the six characters just before the first 'g'; a missing 'g', or one
                    // fewer than six characters from the start, makes Substring throw and the
                    // reading is dropped.
                    say = gelen.IndexOf("g");
                    gelen = gelen.Replace(",", ".");
                    gelen = gelen.Substring(say - 6, 6);
                }

                if (teraziModeli == 9)
                {
                    // Eight characters after the first '+', trimmed; afterwards any 'd', 'C', 'I'
                    // or 'B' in the text, cut or not, turns the reading into "0".
                    if (gelen.Contains("+") && gelen.Contains("kg"))
                    {
                        say = gelen.IndexOf("+") + 1;
                        gelen = gelen.Substring(say, 8);
                        gelen = gelen.Trim();
                    }

                    if (gelen.Contains("d") || gelen.Contains("C") || gelen.Contains("I") || gelen.Contains("B"))
                        gelen = "0";
                }

                if (teraziModeli == 3)
                {
                    gelen = gelen.Substring(0, 6);


                }
                else if ((teraziModeli == 4) || (teraziModeli == 13))
                {
                    log("gelen data: {0}" + gelen, null);
                    // A missing "kg" (-1), or one within the first seven characters, returns
                    // without an update. Example: "AB,CD,  1.250kg" has "kg" at 13, so
                    // Substring(6, 7) trimmed is "1.250", which model 13 keeps and model 4 turns
                    // into "1,250".
                    var indexStr = gelen.IndexOf("kg");
                    if (indexStr < 7)
                        return;

                    gelen = gelen.Substring(indexStr - 7, 7).Trim();

                }
                else if ((teraziModeli == 1) || (teraziModeli == 2))
                {
                    gelen = gelen.Substring(0, 6);

                }

                if (teraziModeli == 10)
                {
                    try
                    {
                        if (first == true)
                        {
                            first = false;
                            wintecDara();
                            wintecSifirla();
                        }

                        // Line breaks become '[' and trailing ones are trimmed, so the last
                        // element is the last line. Example: "x\r\nABCDS01.250\r\n" ends in
                        // "ABCDS01.250"; Substring(5, 6) gives "01.250".
                        string[] datasplit = gelen.Replace("\r\n", "[").TrimEnd("[".ToCharArray()).Split(Convert.ToChar("["));
                        gelen = datasplit[datasplit.Length - 1];
                        string terazidurum;
                        // A last line shorter than five characters throws here, and the outer
                        // catch makes "hata" the shown weight.
                        terazidurum = gelen.Substring(4, 1);
                        try
                        {
                            gelen = gelen.Substring(5, 6);
                            // A reading with 'W' is still shown but not remembered; a line of five
                            // to ten characters falls back to the remembered one.
                            if (!gelen.Contains("W") == true)
                            {
                                oncekigelen = gelen;
                            }
                        }
                        catch (Exception)
                        {
                            gelen = oncekigelen;
                        }
                    }
                    catch (Exception)
                    {
                        gelen = "hata";
                    }
                }

                if (teraziModeli == 11)
                {
                    // Data shorter than 14 characters throws and is dropped; a short value ending
                    // in 'k' is cut to five characters.
                    gelen = gelen.Substring(8, 6).Trim();
                    if (gelen.Contains("k")) gelen = gelen.Substring(0, 5);
                }

                if (teraziModeli == 12 || teraziModeli == 13)
                {
                    gelen = gelen.Replace(",", ".");
                }

            }
            catch (Exception xx)
            {
                gelen = xx.Message;
                return;
            }

            try
            {
                if (((teraziModeli == 12) || (teraziModeli == 13)))
                    TeraziAgirlik = gelen;
                else
                    TeraziAgirlik = gelen.Replace('.', ',');
            }
            catch (Exception)
            {
                TeraziAgirlik = TeraziDefault;
            }
            // The network loop doesn't call this, so network readings leave KgFiyat unchanged.
            SetKgToplamTutar();
        }

        private static void wintecSifirla()
        {
            enter();
            sr1.Write("ZERO");
            enter();
        }

        private static void enter()
        {
            sr1.Write('\r'.ToString());
            sr1.Write('\n'.ToString());
        }

        private static void wintecDara()
        {
            enter();
            sr1.Write("YTARE00.0000");
            enter();
            sr1.Write("TARE00.0000");
            enter();
        }

        /// <summary>
        /// With no price, or a weight that doesn't parse, KgFiyat keeps its previous value.
        /// Example: "1,250" at 40 gives 50.000, times 100 is 5000, so KgFiyat is 50.00.
        /// </summary>
        public static void SetKgToplamTutar()
        {
            decimal rslt = 0;

            if (SatisFiyati > 0)
            {
                decimal res;
                // Parsed with tr-TR so the comma is the decimal separator; a dotted weight such as
                // "1.235" from models 12 and 13 or over TCP is read with its dot as the comma.
                if (decimal.TryParse(TeraziAgirlik.Replace('.', ','), System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("tr-TR"), out res))
                {
                    // Math.Round without a mode rounds halves to even: 0,125 kg at price 1 gives
                    // 12.5 cents, rounded to 12, so KgFiyat is 0.12; the next line then has
                    // nothing left to round.
                    rslt = Math.Round(res * SatisFiyati * 100) / 100;
                    rslt = decimal.Round(rslt, 2, MidpointRounding.AwayFromZero);
                    KgFiyat = rslt;
                }
            }

        }

        private static void SetTextKgFiyat(decimal val, SpinEdit txTKgFiyat)
        {
            txTKgFiyat.Value = val;
        }


        /// <summary>
        /// Sends 'W' for model 2 and '$' for models 1, 3, 4 and 13, with the timer off so ticks
        /// can't overlap. After Tamam closes the port, ticks write nothing, but the timer runs
        /// until the next Init disposes it.
        /// </summary>
        static void tmr_Tick(object sender, EventArgs e)
        {
            tmrCASPD.Enabled = false;

            if (sr1.IsOpen == true)
            {
                if (teraziModeli == 2)
                {
                    sr1.Write("W");
                }
                if ((teraziModeli == 1) || (teraziModeli == 3) || (teraziModeli == 4) || (teraziModeli == 13))
                {
                    sr1.Write("$");
                    log("yazdik $", null);
                }
            }
            tmrCASPD.Enabled = true;
        }


        /// <summary>
        /// Throws if called before the first Init, while sr1 is null. A port already closed, such
        /// as by Iptal's deferred path, is left with its handler attached.
        /// </summary>
        public static void CloseSerialPort()
        {
            if (sr1.IsOpen == true)
            {
                sr1.DataReceived -= new SerialDataReceivedEventHandler(sr1_DataReceived);
                sr1.DiscardOutBuffer();
                sr1.DiscardInBuffer();
                sr1.Close();
            }
        }

        /// <summary>
        /// The tick disables its own timer and re-enables it in finally, so an elapsed event can't
        /// start a second read loop while one is running; after Tamam or Iptal, which clear
        /// tClient, it stays off.
        /// </summary>
        private static void tmrCASIP_Tick(object sender, EventArgs e)
        {
            tmrCASIP.Enabled = false;
            try
            {
                getIPGelen();
            }
            finally
            {
                // When a loop ends with the client still held, such as after the scale dropped the
                // connection, the loop runs again five seconds later on the same client.
                if (tClient != null)
                    tmrCASIP.Enabled = true;
            }
        }

        /// <summary>
        /// This loops while the scale is connected, or until an exception is raised, such as a null
        /// or closed tClient after Tamam or Iptal; the inner empty catch ends the loop quietly.
        /// </summary>
        private static void getIPGelen()
        {
            try
            {
                tmp = "";
                IPgelen = "";
                try
                {
                    int say = 0;

                    while (tClient.Connected)
                    {
                        if (tClient.Connected == true)
                        {
                            nStream = tClient.GetStream();
                            sReader = new System.IO.StreamReader(nStream);

                            // Model 7 makes one Read of up to ReceiveBufferSize bytes; unused
                            // bytes in the buffer decode as NUL characters after the reply.
                            if (teraziModeli == 7)
                            {
                                byte[] message = Encoding.ASCII.GetBytes("W&\r");
                                nStream.Write(message, 0, message.Length);
                                System.Threading.Thread.Sleep(100);

                                if (nStream.CanRead)
                                {
                                    byte[] messSifre = new byte[tClient.ReceiveBufferSize];
                                    nStream.Read(messSifre, 0, tClient.ReceiveBufferSize);
                                    IPgelen = Encoding.UTF8.GetString(messSifre);
                                    // A reply without "\r\n", or without "KG" below, makes
                                    // Substring throw, which ends the loop quietly until the next
                                    // tick.
                                    IPgelen = IPgelen.Substring(0, IPgelen.IndexOf("\r\n"));
                                    // Only exactly seven characters before "KG" are accepted.
                                    // Example: "+01.250KG" gives Substring(1, 8) "01.250KG";
                                    // removing "KG" leaves "01.250", shown as "01,250" under a
                                    // comma culture.
                                    say = IPgelen.Substring(0, IPgelen.IndexOf("KG")).Length;
                                    if (say == 7)
                                    {
                                        string Sgelen = IPgelen.Substring(1, IPgelen.IndexOf("KG") + 1);
                                        Sgelen = Sgelen.Replace("KG", "").Trim();
                                        IPgelen = Sgelen;
                                        if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
                                        {
                                            IPgelen = IPgelen.Replace(".", ",");

                                        }

                                        System.Windows.Forms.Application.DoEvents();
                                        TeraziAgirlik = IPgelen;
                                    }
                                    // A rejected line is still whole and longer than say, so it is
                                    // cleared; an accepted weight is shorter and kept.
                                    if (IPgelen.Length > say)
                                    {
                                        IPgelen = "";
                                    }
                                }
                            }
                            else if (teraziModeli == 1)
                            {
                                // The reply up to its first carriage return is shown unchanged
                                // when it has more than five characters and a '.' or ','. Example:
                                // "  1.250\r" gives "  1.250". Otherwise, TeraziAgirlik is
                                // untouched.
                                byte[] message = Encoding.ASCII.GetBytes("$");
                                nStream.Write(message, 0, message.Length);
                                System.Threading.Thread.Sleep(100);

                                if (nStream.CanRead)
                                {
                                    byte[] messSifre = new byte[tClient.ReceiveBufferSize];
                                    nStream.Read(messSifre, 0, tClient.ReceiveBufferSize);
                                    IPgelen = Encoding.UTF8.GetString(messSifre);
                                    if (IPgelen.Contains("\r"))
                                    {
                                        if (IPgelen.IndexOf("\r") > 2)
                                        {
                                            IPgelen = IPgelen.Substring(0, IPgelen.IndexOf("\r"));
                                            if (IPgelen.Length > 5)
                                            {
                                                if (IPgelen.Contains(".") || IPgelen.Contains(","))
                                                {
                                                    System.Windows.Forms.Application.DoEvents();
                                                    TeraziAgirlik = IPgelen;
                                                }
                                            }
                                        }
                                        else
                                            IPgelen = "0";


                                    }
                                    else
                                        IPgelen = "0";
                                }

                            }
                            else
                            {
                                // Other models collect every line buffered since the last pass and
                                // take the seven characters after the first one whenever an 'S' or
                                // 'U' appears anywhere in them. A new reader's Peek waits for data,
                                // so -1 here means the scale closed the connection.
                                if (sReader.Peek() < 0)
                                    break;
                                tmp = "";
                                while (sReader.Peek() >= 0)
                                {
                                    // ReadLine drops the line breaks, so buffered lines run
                                    // together; fewer than eight characters in total make the cut
                                    // below throw and end the loop.
                                    tmp = tmp + sReader.ReadLine();
                                }

                                // Example: "S  1.250kg" gives "  1.250", kept with its dot.
                                if (tmp.Contains("S"))
                                {
                                    IPgelen = tmp.Substring(1, 7);
                                    TeraziAgirlik = IPgelen;
                                }

                                if (tmp.Contains("U"))
                                {
                                    IPgelen = tmp.Substring(1, 7);
                                    TeraziAgirlik = IPgelen;
                                }

                                System.Windows.Forms.Application.DoEvents();

                            }

                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private static void sr1_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the serial port in serial mode, or the network connection in network mode, before
        /// deciding the result; tmrCASPD is left running.
        /// </summary>
        public static void Tamam()
        {
            if (RegistrySettings.getIPAdresiKullan() == 0)
            {
                sr1.DataReceived -= new SerialDataReceivedEventHandler(sr1_DataReceived);
                System.Threading.Thread.Sleep(300);
                sr1.Close();
            }
            
            // Model 13 keeps a dot and is read with it; the other models are converted with a
            // comma, so their result depends on the current culture's decimal separator.
            if (teraziModeli == 13)
                miktar = miktar > 0 ? miktar : Convert.ToDecimal(TeraziAgirlik.Replace(',', '.'), CultureInfo.InvariantCulture);
            else
                miktar = miktar > 0 ? miktar : Convert.ToDecimal(TeraziAgirlik.Replace('.', ','));

            // Convert throws on text that isn't a number, such as "hata" from model 10 or "1,250k"
            // from model 9, and then Tamam exits before iptal, tClient and DialogSonuc are
            // touched. For models other than 13, "1.250" becomes "1,250", read as 1.250 under a
            // comma culture but as 1250 where the comma groups thousands.
            iptal = false;
            // A zero or negative quantity cancels through iptal, while DialogSonuc is still set to
            // OK below.
            if (miktar == 0 || miktar < 0)
            {
                iptal = true;
            }


            if (RegistrySettings.getIPAdresiKullan() == 1)
            {
                tmrCASIP.Enabled = false;
                // tClient is null when Init could not connect to the scale. It is cleared before the
                // close ends the read loop, so the loop's finally finds it null.
                TcpClient client = Interlocked.Exchange(ref tClient, null);
                if (client != null)
                    client.Close();
            }

            DialogSonuc = DialogResult.OK;
            
            // Resets the display for the next session; miktar keeps the result.
            TeraziAgirlik = TeraziDefault;
            KgFiyat = 0;
            oncekigelen = "0";
        }

        /// <summary>
        /// The serial port stays open until the next DataReceived event sees closeSerialPortFlag, or
        /// the next Init closes it.
        /// </summary>
        public static void Iptal()
        {            
            closeSerialPortFlag = true;
            // DialogSonuc and miktar are left as they were.
            iptal = true;
            
            if (RegistrySettings.getIPAdresiKullan() == 1)
            {
                tmrCASIP.Enabled = false;
                // tClient is null when Init could not connect to the scale. It is cleared before the
                // close ends the read loop, so the loop's finally finds it null.
                TcpClient client = Interlocked.Exchange(ref tClient, null);
                if (client != null)
                    client.Close();
            }
                        
            TeraziAgirlik = TeraziDefault;
            KgFiyat = 0;
        }
    }
}
