/*
 * Starts one SefimServer per test class on the loopback address, using the database that
 * DataService holds, and collects its monitor events in a list guarded by a lock. The fixture
 * waits up to five seconds for the "Dinliyor." event and stops the server on dispose. ServerTests
 * talk to the server both through SocketConnectionHelper and with TCP frames sent the way a
 * handheld sends them, then check the results in the database directly; each test puts the
 * counters back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using dortarel.server;
using dortarel.server.Json;
using lordetra.Data;
using lordetra.Data.SocketData;
using lordetra.Model;
using lordetra.View;
using Newtonsoft.Json;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// SefimServer on 127.0.0.1 (ports 50001 and 81, as the code fixes them), for all tests of the class.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The list is also the lock object for both Monitor.printLog and EventList.
        /// </summary>
        public readonly List<ServerMonitorEvent> Events = new List<ServerMonitorEvent>();
        public readonly SefimServer Server;

        public ServerFixture()
        {
            Server = new SefimServer(DataService.get(), IPAddress.Loopback, new Monitor(Events));
            Server.start();
            // At most 50 waits of 100 ms; if the event never comes, the tests go on anyway.
            for (int i = 0; i < 50 && !EventList().Any(e => e.Message == "Dinliyor."); i++)
                System.Threading.Thread.Sleep(100);
        }

        /// <summary>A copy of the events, taken under the monitor's lock.</summary>
        public List<ServerMonitorEvent> EventList()
        {
            // A copy, so callers can search it without holding the lock while server threads add
            // events.
            lock (Events) return Events.ToList();
        }

        public void Dispose()
        {
            Server.stop();
        }

        private class Monitor : IServerMonitor
        {
            private readonly List<ServerMonitorEvent> events;
            public Monitor(List<ServerMonitorEvent> events) { this.events = events; }
            /// <summary>
            /// Server threads may log at the same time, so each add takes the list's lock.
            /// </summary>
            public void printLog(ServerMonitorEvent e) { lock (events) events.Add(e); }
            public void setMaxProgress(int p) { }
            public void setProgress(int p) { }
        }
    }

    [Collection("database")]
    public class ServerTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly DatabaseFixture fx;
        private readonly ServerFixture server;
        private readonly string[] counters = PrintingTests.readCounters();

        public ServerTests(DatabaseFixture fx, ServerFixture server)
        {
            this.fx = fx;
            this.server = server;
        }

        public void Dispose()
        {
            PrintingTests.restoreCounters(counters);
        }

        /// <summary>The user answers "no" to the retry question.</summary>
        private class NoRetry : IDataOperationErrorView
        {
            /// <summary>
            /// Answering no makes a failed call throw a SefException instead of retrying.
            /// </summary>
            public bool queryRetry(string header, string details) { return false; }
            public void printLog(string header, string log) { }
            public void HideWindow() { }
            public void endProc() { }
            public void beginProc() { }
            public void View(bool visible) { }
            public void SetModel(BaseModel model) { }
        }

        /// <summary>A frame as a handheld sends it: "JSON", the UTF-8 request, the end-of-data bytes.</summary>
        private static string json(string request)
        {
            // The reply body is a JSON string literal; deserializing gives the plain text.
            return JsonConvert.DeserializeObject<string>(raw(request));
        }

        /// <summary>The reply's JSON as it comes.</summary>
        private static string raw(string request)
        {
            // Writes one frame and reads until the buffer ends with the end-of-data flag or the
            // server closes the connection.
            using (TcpClient client = new TcpClient("127.0.0.1", SocketConnectionHelper.SERVER_PORT))
            {
                NetworkStream stream = client.GetStream();
                byte[] frame = SocketUtil.addEOF(Encoding.UTF8.GetBytes("JSON" + request));
                stream.Write(frame, 0, frame.Length);
                MemoryStream answer = new MemoryStream();
                byte[] buffer = new byte[65536];
                while (!SocketUtil.hasEndOfDataFlag(answer.ToArray(), (int)answer.Length))
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    answer.Write(buffer, 0, n);
                }
                // The flag bytes at the end are dropped before the UTF-8 decoding.
                return Encoding.UTF8.GetString(answer.ToArray(), 0, (int)answer.Length - SocketUtil.END_OF_DATA_FLAG.Length);
            }
        }

        [Fact]
        public void RemoteCallReturnsTheDataSetAndAServerFailureComesBackAsSefException()
        {
            SocketConnectionHelper client = new SocketConnectionHelper("127.0.0.1");
            client.errorView = new NoRetry();

            // The server's getTableGroups reply is a DataSet whose table groups include Salon.
            DataSet groups = (DataSet)client.sendRequest("getTableGroups");
            Assert.Contains(groups.Tables[0].Rows.Cast<DataRow>(), r => "Salon".Equals(r["Name"]));

            // A bad query run on the server comes back as a SefException whose message names the
            // method and the table.
            SefException e = Assert.Throws<SefException>(() => client.sendRequest("executeSql", "select * from NoSuchTable", new object[0]));
            Assert.Contains("HATA:executeSql", e.Message);
            Assert.Contains("NoSuchTable", e.Message);

            List<ServerMonitorEvent> events = server.EventList();
            // Both the connection and the call are logged, with the client's address and port.
            Assert.Contains(events, ev => ev.Message != null && ev.Message.StartsWith("Yeni istemci bağlandı: 127.0.0.1"));
            Assert.Contains(events, ev => ev.MethodName == "getTableGroups" && ev.ClientName.StartsWith("127.0.0.1:"));
        }

        /// <summary>The order lines as the handheld builds them: Order's columns in a JsonTable; quantity Lahmacun at 60.</summary>
        private string lines(string table, decimal quantity)
        {
            // Adds Lahmacun at 60 on its first use; later calls reuse that row.
            int productId = DataService.getInt(fx.Db.getSqlValue("select Id from Product where ProductName='Lahmacun'"), 0);
            if (productId == 0)
                productId = DataService.getInt(fx.Db.getSqlValue("insert into Product (ProductName, ProductGroup, Price, VatRate) values ('Lahmacun', 'Ana Yemek', 60, 8); select @@IDENTITY"), 0);

            Order order = new Order();
            DataRow line = order.getData().Tables[0].NewRow();
            line["Date"] = DateTime.Now;
            line["UserName"] = "Admin";
            line["TableNumber"] = table;
            line["ProductName"] = "Lahmacun";
            line["ProductId"] = productId;
            line["Choice1Id"] = -1;
            line["Choice2Id"] = -1;
            line["Options"] = "";
            line["Price"] = 60m;
            line["Quantity"] = quantity;
            line["Comment"] = "";
            line["OrderState"] = Order.ORDER_STATE_NORMAL;
            line["Ikram"] = false;
            line["Zayi"] = false;
            order.getData().Tables[0].Rows.Add(line);
            return JsonConvert.SerializeObject(JsonTable.fromDataSet(order.getData()));
        }

        [Fact]
        public void HandheldOrderIsSavedQueuedForTheKitchenAndClosedByCashPayment()
        {
            // 3 × 60 = 180, the amount the cash close must report.
            string p1 = lines("S1", 3m);
            // p6 carries a new Guid as the order's key and p4 the handheld name "EL1" that ends up
            // on the print job; an empty reply means the save worked.
            string reply = json("{\"methodName\":\"saveOrder4\",\"p1\":" + p1 + ",\"p2\":\"1234\",\"p3\":\"Admin\",\"p4\":\"EL1\",\"p6\":\"" + Guid.NewGuid() + "\"}");
            Assert.Equal("", reply);

            DataTable bill = fx.Db.getPendingBill("S1").Tables[0];
            DataRow saved = Assert.Single(bill.Rows.Cast<DataRow>());
            Assert.Equal(3m, DataService.getDecimal(saved["Quantity"]));
            DataTable jobs = fx.Db.getDataSet("select * from PrintJob where JobType=1 and OrderHeaderId=@par1", null, saved["OrderId"]).Tables[0];
            // One type-1 job for the order, carrying the handheld's name as ComputerName.
            Assert.Equal("EL1", Assert.Single(jobs.Rows.Cast<DataRow>())["ComputerName"]);

            reply = json("{\"methodName\":\"closeBill\",\"p1\":\"S1\",\"p2\":\"1234\",\"p3\":\"CASH\",\"p4\":\"\"}");
            Assert.Equal(DataService.Format(180m) + " Nakit tahsil edildi.", reply);
            // Paying in cash closes the bill, so nothing is pending on S1.
            Assert.Empty(fx.Db.getPendingBill("S1").Tables[0].Rows);
            Assert.Equal(180m, DataService.getDecimal(fx.Db.getSqlValue("select CashPayment from Payment where HeaderId=@par1", saved["HeaderId"])));
        }

        [Fact]
        public void OrdersWithoutAKeyAreEachSavedAndOneLineIsStarted()
        {
            // With no p6 key, two identical saves each add a line.
            for (int i = 0; i < 2; i++)
                Assert.Equal("", json("{\"methodName\":\"saveOrder4\",\"p1\":" + lines("S2", 1m) + ",\"p2\":\"1234\",\"p3\":\"Admin\",\"p4\":\"EL1\"}"));
            DataRow[] saved = fx.Db.getPendingBill("S2").Tables[0].Select();
            Assert.Equal(2, saved.Length);
            // startOrder answers the bare JSON value true, so it is read with raw instead of json.
            Assert.Equal("true", raw("{\"methodName\":\"startOrder\",\"p1\":\"" + saved[0]["Id"] + "\",\"p2\":\"1234\",\"p3\":\"EL1\"}"));
        }

        [Fact]
        public void ProductListLeavesOutHiddenGroupsAndANewCustomerKeepsItsAddress()
        {
            // The tag keeps the names of this run unique within the shared database.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            fx.Db.executeSql("insert into Product (ProductName, ProductGroup, Price) values (@par1, '$Gizli', 5)", "Gizli" + tag);
            // Clearing the SqlData product list and marking the products cache dirty makes the
            // next reads see the new row.
            fx.Db.killProducts();
            CacheManager.setDirty("products");
            Assert.Contains(fx.Db.getProductsAll().Tables[0].Rows.Cast<DataRow>(), r => ("Gizli" + tag).Equals(r["ProductName"]));
            // getProductsAll includes the product, but the handheld's getProducts reply leaves out
            // the '$' group.
            Assert.DoesNotContain("Gizli" + tag, raw("{\"methodName\":\"getProducts\"}"));

            json("{\"methodName\":\"createCustomer\",\"p1\":\"Cari" + tag + "\",\"p2\":\"5550000\",\"p3\":\"Ad Soyad\",\"p4\":\"K" + tag + "\",\"p5\":\"Çarşı Cad. 5\"}");
            // p5 of createCustomer is stored as Address1.
            Assert.Equal("Çarşı Cad. 5", fx.Db.getSqlValue("select Address1 from Customer where CustomerName=@par1", "Cari" + tag));
        }

        [Fact]
        public void InstallerDownloadWithoutTheInstallerIsAnswered404()
        {
            // The test needs the installer to be absent from the Mobile folder.
            Assert.False(File.Exists(DataService.getAppDir() + "Mobile/Sefim.apk"));
            using (TcpClient client = new TcpClient("127.0.0.1", SocketConnectionHelper.SIMPLE_HTTP_SERVER_ANDROIDCLIENTINSTALLER))
            {
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("GET / HTTP/1.0\r\n\r\n");
                stream.Write(request, 0, request.Length);
                // ReadToEnd reads until the server closes the connection; the status line must be
                // 404.
                Assert.StartsWith("HTTP/1.0 404", new StreamReader(stream).ReadToEnd());
            }
        }
    }
}
