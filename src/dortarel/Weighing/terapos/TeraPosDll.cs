/*
 * Wraps the native scale calls in CppDLL with logging. StartServer starts the listening side and
 * registers a connection callback that records the scale's IP. The Add and Delete methods stage
 * content into the native package, and SendToScale pushes it to a given IP and then calls
 * ClearSetFile. The Get methods request products, sales or files and report outcomes from
 * callbacks. Native return codes are kept in the shared ret field and turned into log lines, with
 * 0 taken as success. GetSalesFile remembers the target file name so its callback can pass it on
 * when the log object also implements ISaleConsumer.
 */
using System;
using System.Runtime.InteropServices;
using lordetra.Log;
using System.Windows.Forms;
using System.IO;


namespace dortarel.Weighing.terapos
{
    /// <summary>
    /// Mixes instance state (ippAdress, ret, downloadingToFileName) with static state (log and the
    /// delegate fields), so the static callbacks can use the log of the most recently constructed
    /// instance but no instance fields.
    /// </summary>
    public class TeraPosDll
    {

        /// <summary>
        /// Optional extra role for the log object: when the ILogOutput given to the constructor
        /// also implements this, CallBackGetReportFile calls onSale after a successful sales-file
        /// download.
        /// </summary>
        public interface ISaleConsumer
        {
            /// <summary>
            /// Receives the aFileName given to GetSalesFile, not a name reported by the native
            /// side.
            /// </summary>
            void onSale(string filename);
        }

        /// <summary>
        /// Same shape as CppDLL.DelegateConnectedInfo: connected IP first, then the IP that left.
        /// </summary>
        public delegate void InvokeDelegate(string connecetedIp, string leaveIp);

        /// <summary>
        /// Written by the connection callback and by StartServer's failure paths; on the success
        /// path StartServer returns whatever this holds at that moment, which is null unless the
        /// connection callback has already run.
        /// </summary>
        string ippAdress;
        /// <summary>
        /// Last native status code from any wrapper; each call overwrites it, so it is not tied to
        /// one operation.
        /// </summary>
        int ret;
        /// <summary>
        /// Static so the static callbacks can log; each constructor call replaces it for every
        /// instance.
        /// </summary>
        private static ILogOutput log;

        /// <summary>
        /// Returned by every public string method except StartServer; nothing in this class assigns
        /// it after initialisation, so those methods return "ok" whatever the native code reports,
        /// and outcomes show only in the log.
        /// </summary>
        private string result = "ok";

        public TeraPosDll(ILogOutput l)
        {
            log = l;
        }


        //SERVERIN BASLATILMASI
        //Bu method server başlatmak için

        public string StartServer(uint PortNumber)
        {
            UInt32 _PortNumber = PortNumber;

            try
            {
                // A return of 0 means the server started; any other value takes the failure branch
                // and clears the address.
                ret = CppDLL.StartServer(_PortNumber);

                if (ret == 0)
                {
                    log.log("Server start edildi.");
                    // The delegate goes into a static field before being handed over, so it stays
                    // reachable for as long as native code may call it; a local variable could be
                    // reclaimed by the garbage collector.
                    delegateConnectedInfo = new CppDLL.DelegateConnectedInfo(WaitCallBackGetConnectedInfo);
                    // Registers the connection callback only after a successful start;
                    // WaitCallBackGetConnectedInfo then fills ippAdress when a scale connects.
                    CppDLL.GetConnectedInfo(delegateConnectedInfo);
                }
                else
                {
                    log.log("Server start edilemedi.");
                    // An empty string marks failure, as distinct from null, the value before any
                    // connection has been reported.
                    ippAdress = "";
                }
            }
            catch (Exception ex)
            {
                // Catches interop failures such as DllNotFoundException when the native library
                // cannot be loaded; they are logged and an empty string is returned.
                log.log(ex.Message + "\r\n" + ex.StackTrace);
                ippAdress = "";
            }
            return ippAdress;
        }



        //ILK OLARAK SERVER BASLATILIP BAGLANTI AYARLANIR. DAHA SONRA
        //BU METHODDAN GEREKLI BILGILER ALINARAK DEVAM EDILIR

        //***********************STEP 1**************************STEP 1***********************STEP 1*****************STEP 1******
        static CppDLL.DelegateConnectedInfo delegateConnectedInfo;

        //Ip adresin geri gönderildiği kısım

        public void WaitCallBackGetConnectedInfo(string connecetedIp, string leaveIp)
        {

            // Only the connected IP is kept; leaveIp is not used.
            ippAdress = connecetedIp;
            log.log("Basarili bir sekilde baglanti kurulan ip Adresi: " + ippAdress.ToString());
        }

        //ZIP ICINE DATA NASIL YUKLENIR?
        //Bu methodlar zip dosyası icine dosya ve datalar ekler

        
        //***********************STEP 2**************************STEP 2***********************STEP 2*****************STEP 2******


        public string DeleteAllProductImageToZip()
        {

            // 0 is logged as success and anything else as failure, but the method returns result
            // either way.
            ret = CppDLL.AddDeleteAllProductImageToZip();
            if (ret == 0)
            {
                
                log.log("AddDeleteAllProductImageToZip çalıştı.");
            }
            else
            {
                
                log.log("AddDeleteAllProductImageToZip çalışmadı.");
            }


            return result;
        }

        public string DeleteAllProductToZip()
        {
            ret = CppDLL.AddDeleteAllProductToZip();
            if (ret == 0)
            {
                
                log.log("DeleteAllProductToZip çalıştı.");
            }
            else
            {
                
                log.log("DeleteAllProductToZip çalışmadı.");
            }
            return result;
        }


        
        //***********************STEP 3**************************STEP 3***********************STEP 3*****************STEP 3******

        // ZIP OLUSTURDUKTAN SONRA TERAZIYE BU METHOD ILE GONDERILIR

        // Zip dosyasını terazeye gonderir
        public string SendToScale(string ipAdress)
        {

            // ClearSetFile runs right after the send and before ret is checked, so it runs whether
            // or not the send succeeded.
            ret = CppDLL.SendToScale(ipAdress);

            CppDLL.ClearSetFile();

            if (ret == 0)
            {
                
                log.log("SendToScale çalıştı. IP:" + ipAdress);
            }
            else
            {
                log.log("SendToScale çalışmadı. IP:" + ipAdress + " Hata kodu:"+ret);
            }

            return result;
        }

        

        //Yeni olusturulan zip icerisine ürün datalarının eklendigi method
        public string AddFileToZip(string aFileName)
        {
           
           
            // Existence is checked in managed code first, so a missing file never reaches the
            // native call and ret keeps its previous value.
            if (File.Exists(aFileName))
            {
                ret = CppDLL.AddFileToZip(aFileName);
                

                // Only -1 and 0 are logged; any other return code produces no log line.
                if (ret == -1)
                {
                    log.log("" + aFileName + " eklenemedi.");
                }
                if (ret == 0)
                {
                    log.log("" + aFileName + " eklendi.");
                }
            }
            else
                log.log("" + aFileName + " bulunamadı.");

            return result;

        }



        public string AddProductImageToZip(string aDirectory)
        {

            // Directory.Exists guards the native call the same way File.Exists does in
            // AddFileToZip.
            if (Directory.Exists(aDirectory))
            {
                ret = CppDLL.AddProductImageToZip(aDirectory);
                
                if (ret == 0)
                {
                    
                    log.log("AddProductImageToZip çalıştı.");
                }
                else
                {
                    
                    log.log("AddProductImageToZip çalışmadı.");
                }
            }
            else
                log.log("" + aDirectory + " bulunamadı.");


            return result;
        }


        //EĞER BU METHODLAR KULLANILMAK ISTENIRSE ÖNCE YUKARIDAKI METHODLAR YANI ZIP
        //OLUSTURMAK VE TERAZIYE DATA GONDERMEK GEREKLI

        //GEREKLI DATALAR ALINIR
        //Source
        static CppDLL.DelegateGetProduct delegateProduct;

        
        //***********************STEP 4***1***********************STEP 4***1***********************STEP 4***1*********************STEP 4***1******

        // 1.  ÜRÜNLERI TERAZIDEN ALMAK ICIN KULLANILAN METHOD

        public string GetProduct(string ipAdress)
        {

            try
            {
                delegateProduct = new CppDLL.DelegateGetProduct(CallBackGetProduct);
                CppDLL.GetProduct(delegateProduct, ipAdress);
                // This line means only that the native call returned without throwing; the product
                // data itself comes through CallBackGetProduct.
                log.log("GetProduct çalıştı.");
                


            }
            catch (Exception ex)
            {
                log.log("GetProduct çalışmadı: " + ex.ToString());

            }

            return result;
        }

        /// <summary>
        /// Static callback that receives a pointer to out_array_size consecutive native product
        /// records and copies each one into a managed array.
        /// </summary>
        public static void CallBackGetProduct(IntPtr table_product, int out_array_size, int ret)
        {

            // A negative out_array_size makes this allocation throw OverflowException; 0 gives an
            // empty array and the loop below does nothing.
            CppDLL.Table_Product[] pCProduct = new CppDLL.Table_Product[out_array_size];
            // Marshal.SizeOf gives the unmanaged size of one record, which is also the stride
            // between elements: 100 bytes in a 32-bit process and 128 in a 64-bit one, because
            // each of the seven string fields is a pointer.
            int size = Marshal.SizeOf(typeof(CppDLL.Table_Product));
            int num = 0;
            string i2_code = "";
            string i3_name = "";

            for (int i = 0; i < out_array_size; i++)
            {
                // The pointer moves forward before every read after the first, so element i is
                // read at base + i × size; with 128-byte records, element 2 starts 256 bytes in.
                if (i > 0)
                {
                    table_product += size;
                }
                // PtrToStructure builds managed strings from the native ones, so the copied
                // records do not depend on the native buffer afterwards.
                pCProduct[i] = (CppDLL.Table_Product)Marshal.PtrToStructure(table_product, typeof(CppDLL.Table_Product));
                // The use of the struct
                num = pCProduct[i].i1_num;
                i2_code = pCProduct[i].i2_code;
                i3_name = pCProduct[i].i3_name;

            }



            // The records are read before ret is checked, so a non-zero ret that comes with a
            // count still has its buffer walked.
            if (ret == 0)
            {
                // The loop overwrites num, i2_code and i3_name on each pass, so only the last
                // record is logged; with zero records the line shows 0,,.
                string newData = num.ToString() + "," + i2_code + "," + i3_name;
                log.log("Alınan data: " + newData + "\r\n");
                
            }
            else
            {
                log.log("Ürünler alınamadı.");
               
            }

        }

        //***********************STEP 4***4***********************STEP 4***4***********************STEP 4***4*********************STEP 4***4******
        //4 -SATIŞ VERILERI

        static CppDLL.DelegateGetReport delegateReport;

        public string GetSales(string ipAdress)
        {
            try
            {
                // Same static-delegate pattern as GetProduct, using the report callback.
                delegateReport = new CppDLL.DelegateGetReport(CallBackGetReport);
                CppDLL.GetReport(delegateReport, ipAdress);
                log.log("GetSales çalıştı.");
            }
            catch (Exception ex)
            {
                log.log("GetSales çalışmadı: " + ex.ToString());
            }

            return result;
        }

        public static void CallBackGetReport(IntPtr table_report, int out_array_size, int ret)
        {

            CppDLL.Table_Report[] pCReport = new CppDLL.Table_Report[out_array_size];
            // One Table_Report is 92 bytes in a 32-bit process and 120 in a 64-bit one: sixteen
            // 4-byte numbers plus seven string pointers.
            int size = Marshal.SizeOf(typeof(CppDLL.Table_Report));
            int num = 0;
            int i2_product = 0;
            float i3_price = 0.0F;

            for (int i = 0; i < out_array_size; i++)
            {
                if (i > 0)
                {
                    table_report += size;
                }
                pCReport[i] = (CppDLL.Table_Report)Marshal.PtrToStructure(table_report, typeof(CppDLL.Table_Report));
                num = pCReport[i].i1_num;
                i2_product = pCReport[i].i2_product;
                i3_price = pCReport[i].i3_price;
            }

            if (ret == 0)
            {
                // As in the product callback, only the last record's number, product and price are
                // logged; with no records the line reads 0,0,0.
                string newData = num.ToString() + "," + i2_product.ToString() + "," + i3_price.ToString();
                log.log("Alınan data: " + newData + "\r\n");
            }
            else
            {
                log.log("Satışlar alınamadı.");
            }

        }

        //***********************STEP 4***6***********************STEP 4***6***********************STEP 4***6*********************STEP 4***6******

        static CppDLL.DelegateGetProductFile delegateProductFile;

        
        // 6.1  Terazideren urun ftp dosyasini indirmek için kullanılır
        public string GetProductFile(string aFileName, string ipAdress)
        {

            try
            {
                delegateProductFile = new CppDLL.DelegateGetProductFile(CallBackGetProductFile);
                CppDLL.GetProductFile(delegateProductFile, aFileName, ipAdress);
                log.log("GetProductFile çalıştı");
                
            }
            catch (Exception ex)
            {
                log.log("GetProductFile çalışmadı: " + ex.ToString());
            }

            return result;
        }



        /// <summary>
        /// Reports only success or failure; unlike the sales-file callback, it passes nothing on to
        /// a consumer.
        /// </summary>
        public static void CallBackGetProductFile(int ret)
        {

            if (ret == 0)
            {
                log.log("Ürün dosyası alındı.");

                
            }
            else
            {
                log.log("Ürün dosyası alınamadı.");

                
            }

        }


        /// <summary>
        /// Set by GetSalesFile before the native call and read by CallBackGetReportFile, an
        /// instance method, so the callback sees the name stored on the same object that started
        /// the download.
        /// </summary>
        private string downloadingToFileName = null;




        //6.2     Terazideki devredilme dosyasını indirmek için
        public string GetSalesFile(string aFileName, string ipAdress)
        {

            try
            {
                downloadingToFileName = aFileName;
                // Unlike the other callbacks, this delegate wraps an instance method, so the
                // static field also keeps this TeraPosDll instance alive while the download is
                // pending.
                delegateReportFile = new CppDLL.DelegateGetReportFile(CallBackGetReportFile);
                CppDLL.GetReportFile(delegateReportFile, aFileName, ipAdress);

            }
            catch (Exception ex)
            {
                log.log("GetSalesFile çalışmadı: " + ex.ToString());
            }

            return result;
        }

        static CppDLL.DelegateGetReportFile delegateReportFile;

        public void CallBackGetReportFile(int ret)
        {

            if (ret == 0)
            {
                // The type test makes ISaleConsumer optional: a plain ILogOutput gets only the log
                // line, and the sale hand-off is skipped.
                if (log is ISaleConsumer)
                {
                    ISaleConsumer logisasleconsumer = (ISaleConsumer)log;
                    // onSale runs before the success line is logged, so an exception thrown by the
                    // consumer stops that log entry from being written.
                    logisasleconsumer.onSale(downloadingToFileName);
                }

                log.log("Satış dosyası alındı.");

               
            }
            else
            {
                log.log("Satış dosyası alınamadı.");

               
            }

        }
        
    }
}
