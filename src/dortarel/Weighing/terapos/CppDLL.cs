/*
 * Declares the interop surface for a networked scale: struct layouts for company info, products,
 * categories, taxes, sales records and users, plus P/Invoke entry points into a native library.
 * Outgoing data is staged into a package with the Add*ToZip calls, pushed to a scale address with
 * SendToScale and cleared with ClearSetFile. Incoming data arrives through the Get* calls, which
 * take a callback delegate and deliver either a pointer to an array of records or just a status
 * code. Every entry point uses the cdecl convention, and each struct layout must match its native
 * definition field for field.
 */
using System;
using System.Runtime.InteropServices;


namespace dortarel.Weighing.terapos
{ 
    /// <summary>
    /// Holds only nested types, delegate types and static extern declarations; it keeps no state,
    /// so whatever sits between an Add call and SendToScale lives inside the native library.
    /// </summary>
    public class CppDLL
    {
        //Belge Bilgileri Dosyası
        //Structure
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Company_Info
        {
            /// <summary>
            /// Sequential layout with Pack = 1 puts the nine fields in declaration order with no
            /// padding; each LPWStr field travels as a pointer to a null-terminated UTF-16 string,
            /// so the native struct must be nine wide-string pointers in this same order.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]//Şube No
            public string i1_shop_no;
            [MarshalAs(UnmanagedType.LPWStr)]//Şube Metni(Sinop,Kadıköy gibi)
            public string i2_branch_store;
            [MarshalAs(UnmanagedType.LPWStr)]//Terazi No
            public string i3_scale_no;
            [MarshalAs(UnmanagedType.LPWStr)]//Firma Adı
            public string i4_company_name;
            [MarshalAs(UnmanagedType.LPWStr)]//Firma Adresi
            public string i5_company_address;
            [MarshalAs(UnmanagedType.LPWStr)]//Firma Telefonu
            public string i6_compan_telephone;
            [MarshalAs(UnmanagedType.LPWStr)]//Website
            public string i7_website;
            [MarshalAs(UnmanagedType.LPWStr)]//Logo resminin dosya yolu
            public string i8_logo_image_path;
            [MarshalAs(UnmanagedType.LPWStr)]//Slogan
            public string i9_slogan;
        }

        //Ürünler
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Table_Product
        {
            /// <summary>
            /// Field order, types and Pack = 1 must match the native product record exactly,
            /// because CallBackGetProduct in TeraPosDll steps through a native array by
            /// Marshal.SizeOf of this struct; adding, removing or reordering a field shifts every
            /// element after the first.
            /// </summary>
            public int i1_num;
           [MarshalAs(UnmanagedType.LPWStr)]
            public string i2_code;
           [MarshalAs(UnmanagedType.LPWStr)]
            public string i3_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i4_name_spell;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i5_abbr;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i6_abbr_spell;
            public int i7_category;
            public float i8_discount;
            public int i9_unit;
            /// <summary>
            /// Prices are 32-bit floats on both sides; above 131072 the gap between neighbouring
            /// floats is 0.015625, so two prices one cent apart can become the same value.
            /// </summary>
            public float i10_price;
            public float i11_price_vip1;
            public float i12_price_vip2;
            public float i13_price_vip3;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i14_describe;
            public float i15_tare;
            public int i16_tax;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i17_image;
            /// <summary>
            /// These bools have no MarshalAs, so they use the default struct marshalling, a 4-byte
            /// Win32 BOOL; each of the four flags takes four bytes in the native layout.
            /// </summary>
            public bool i18_trace;
            public bool i19_fastkey;
            public bool i20_disabled;
            public bool i21_pcs_flag;
            public float i22_stock;
            public float i23_stock_low;
            public float i24_stock_top;
            public float i25_fcl_ratio;

        }
        
        //Category
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Table_Category
        {
            /// <summary>
            /// Used for sending with AddCategoryToZip and for receiving through
            /// DelegateGetCategory, so one layout serves both directions: an int followed by two
            /// wide-string pointers, with no padding.
            /// </summary>
            public int i1_num;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i2_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i3_describe;
        }

        //Tax
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Table_Tax
        {
            /// <summary>
            /// Also shared by AddTaxToZip and DelegateGetTax; the int, pointer, float order is part
            /// of the contract with native code.
            /// </summary>
            public int i1_tax_num;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i2_tax_name;
            public float i3_tax_value;
        }

        //Satışlar
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Table_Report
        {
            /// <summary>
            /// The sale record that CallBackGetReport in TeraPosDll reads back. Date and time
            /// arrive as separate wide strings rather than a date type, so turning them into a
            /// DateTime is left to managed code.
            /// </summary>
            public int i1_num;
            public int i2_product;
            public float i3_price;
            public float i4_weight;
            public int i5_price_unit;
            public float i6_total;
            public int i7_customer;
            public int i8_report_unit;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i9_trace;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i10_date;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i11_time;
            public int i12_vip_num;
            public float i13_report_tax;
            public int i14_list_num;
            public float i15_original_price;
            public int i16_pcs;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i17_pcs_unit;
            public int i18_tax;
            public float i19_subtotal;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i20_machine;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i21_report_user;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i22_status;
            public float i23_discount;
        }

        //User 
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Table_User
        {
            /// <summary>
            /// Same layout rules as the other tables: an int, two wide strings, an int, then two
            /// wide strings, packed with no gaps.
            /// </summary>
            public int i1_num;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i2_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i3_password;
            public int i4_permission;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i5_phone;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string i6_address;
        }


        //Terazinin bağlandıgı ip adresini gösterir
        public delegate void DelegateConnectedInfo(string connected_ip, string leave_ip);

        //Server baslat
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int StartServer(uint port);
        //Bağlantı için lazım
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetConnectedInfo(DelegateConnectedInfo WaitReceiveCallBack);



        //Zip dosyası olustur ve ona eklenecek olan datalar
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddFileToZip(string file_path);
        /// <summary>
        /// Each table sender takes a managed array marshalled as a C array plus an explicit count;
        /// the native side sees only the pointer and the count, so array_size must not exceed the
        /// array's length.
        /// </summary>
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddProductToZip([MarshalAs(UnmanagedType.LPArray)]Table_Product[] table_product, int array_size);
        /// <summary>
        /// Takes a directory rather than a single file; TeraPosDll checks that the directory exists
        /// before calling.
        /// </summary>
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddProductImageToZip(string image_file_Dir);
        /// <summary>
        /// Takes no arguments, so it acts only on the package held by the native library;
        /// TeraPosDll's wrappers treat a return of 0 as success.
        /// </summary>
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddDeleteAllProductToZip();
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddDeleteAllProductImageToZip()
        ;
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddCategoryToZip([MarshalAs(UnmanagedType.LPArray)]Table_Category[] table_category, int array_size);
        /// <summary>
        /// Unlike the other table senders this one has no count argument, so how many Company_Info
        /// elements are read is decided on the native side.
        /// </summary>
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddCompanyInfoToZip([MarshalAs(UnmanagedType.LPArray)]Company_Info[] company_info);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddTaxToZip([MarshalAs(UnmanagedType.LPArray)]Table_Tax[] table_tax, int array_size);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddUserToZip([MarshalAs(UnmanagedType.LPArray)]Table_User[] table_user, int array_size);
        /// <summary>
        /// Each of the four print-layout senders takes one path string and returns an int status,
        /// like the other Add calls.
        /// </summary>
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddLabelPrintFileToZip(string label_file_dir);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddReceiptPrintFileToZip(string report_file_Dir);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddReportPrintFileToZip(string receipt_file_Dir);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddReturnPrintFileToZip(string return_file_Dir);



        //Zip dosyasını teraziye gonderir
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int SendToScale(string scale_ip);

        //Zipi silmek icin
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ClearSetFile();

        //Yeni olustutulan zipi teraziden gelen dosyayı temizler
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int ClearGetFile();




        //Source Code
        //  Call Back : Geri gönderilecek kısım
        public delegate void DelegateGetScaleModel(string scale_model, int ret);
        /// <summary>
        /// Callbacks for tables receive a native pointer to the first record, the element count and
        /// a status code; TeraPosDll copies the records out with Marshal.PtrToStructure inside the
        /// callback and does not keep the pointer.
        /// </summary>
        public delegate void DelegateGetProduct(IntPtr table_product, int out_array_size, int ret);
        public delegate void DelegateGetReport(IntPtr table_report, int out_array_size, int ret);
        public delegate void DelegateGetTax(IntPtr table_tax, int out_array_size, int ret);
        public delegate void DelegateGetCategory(IntPtr table_category, int out_array_size, int ret);
        public delegate void DelegateGetUser(IntPtr table_user, int out_array_size, int ret);
        /// <summary>
        /// File callbacks carry only a status code, 0 meaning success in TeraPosDll's handlers; the
        /// path given to the matching Get*File call is the only other input.
        /// </summary>
        public delegate void DelegateGetProductFile(int ret);
        public delegate void DelegateGetReportFile(int ret);
        public delegate void DelegateGetTaxFile(int ret);
        public delegate void DelegateGetCategoryFile(int ret);
        public delegate void DelegateGetUserFile(int ret);
        public delegate void DelegateGetProductImageFile(int ret);
        public delegate void DelegateGetLabelPrintFile(int ret);
        public delegate void DelegateGetReceiptPrintFile(int ret);
        public delegate void DelegateGetReportPrintFile(int ret);
        public delegate void DelegateGetReturnPrintFile(int ret);

        //Gonderme Kısmı
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetScaleModel(DelegateGetScaleModel WaitReceiveCallBack, string scale_ip);
        /// <summary>
        /// Each Get call hands native code a delegate, for which the marshaller builds a function
        /// pointer; the caller must keep the delegate referenced until the callback has fired,
        /// which TeraPosDll does with static fields.
        /// </summary>
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetProduct(DelegateGetProduct WaitReceiveCallBack, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetReport(DelegateGetReport WaitReceiveCallBack, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetTax(DelegateGetTax WaitReceiveCallBack, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetCategory(DelegateGetCategory WaitReceiveCallBack, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetUser(DelegateGetUser WaitReceiveCallBack, string scale_ip);
        /// <summary>
        /// The save path comes before the scale address, and both are strings, so swapping the two
        /// arguments still compiles.
        /// </summary>
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetProductFile(DelegateGetProductFile WaitReceiveCallBack, string save_file_path, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetReportFile(DelegateGetReportFile WaitReceiveCallBack, string save_file_path, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetTaxFile(DelegateGetTaxFile WaitReceiveCallBack, string save_file_path, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetCategoryFile(DelegateGetCategoryFile WaitReceiveCallBack, string save_file_path, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetUserFile(DelegateGetUserFile WaitReceiveCallBack, string save_file_path, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetProductImageFile(DelegateGetProductImageFile WaitReceiveCallBack, string save_file_dir, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetLabelPrintFile(DelegateGetLabelPrintFile WaitReceiveCallBack, string save_file_dir, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetReceiptPrintFile(DelegateGetReceiptPrintFile WaitReceiveCallBack, string save_file_dir, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetReportPrintFile(DelegateGetReportPrintFile WaitReceiveCallBack, string save_file_dir, string scale_ip);
        [DllImport("TScale_X10.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetReturnPrintFile(DelegateGetReturnPrintFile WaitReceiveCallBack, string save_file_dir, string scale_ip);
        }
}
