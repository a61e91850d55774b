/*
 * Serves as the server-side data layer for several features: version rows, SQL Server
 * linked-server setup, e-adisyon records written into the vePosFatura database, register serials
 * stored in the Value table, and package-integration tokens. Every query passes its values
 * positionally to getDataSet, getSqlValue, getDataTable or executeSql, where the first extra
 * argument fills @par1, the second @par2, and so on. The e-adisyon path starts at
 * vePosEAdisyonKaydet. It calls vePosEAdisyonInsertBillHeads, which uses get_LastEAdisyon to
 * number a new header, and then vePosEAdisyonInsertBillDetails, which copies the bill lines and
 * recomputes the header totals from them.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;


namespace dortarel.server
{
    public partial class SqlData
    {

        public DataSet getServerVersiyonInfo()
        {
            // TOP 1 with a descending Versiyon sort returns only the newest version row.
            DataSet table = getDataSet(@"select TOP 1 * from VerInfo Order By Versiyon Desc", null);
            // With no version row yet, a default row is built, saved through saveDataSet and
            // returned, so callers always receive one table with exactly one row.
            if (table.Tables[0].Rows.Count == 0)
            {
                DataSet ds = new System.Data.DataSet();
                ds.Tables.Add(new DataTable("VerInfo"));
                ds.Tables[0].Columns.Add("Versiyon", typeof(string));
                ds.Tables[0].Columns.Add("_Content", typeof(string));
                ds.Tables[0].Columns.Add("_File", typeof(byte[]));
                ds.Tables[0].Columns.Add("Aktarildi", typeof(bool));
                ds.Tables[0].Columns.Add("IsSynced", typeof(bool));
                ds.Tables[0].Columns.Add("IsUpdated", typeof(bool));
                DataRow nr = ds.Tables[0].NewRow();
                // The integer 0 is stored into a string column, so Versiyon reads back as "0".
                nr["Versiyon"] = 0;
                nr["_Content"] = "Yeni versiyon";
                nr["_File"] = null;
                nr["Aktarildi"] = false;
                nr["IsSynced"] = false;
                nr["IsUpdated"] = false;
                ds.Tables[0].Rows.Add(nr);
                // The default row is persisted here, so the next call finds it in the table
                // instead of building it again.
                saveDataSet("VerInfo", ds);
                return ds;
            }
            return table;
        }

        public void setServerVersiyonInfo(DataSet versiyonInfo)
        {
            // Only the first row of the passed DataSet is read, and the three flag columns are
            // always inserted as 0 whatever the caller set.
            executeSql(@"INSERT INTO VerInfo
                        (Versiyon, _Content, _File, Aktarildi, IsUpdated, IsSynced) Values (@par1, @par2, @par3, 0,0,0)",
                        versiyonInfo.Tables[0].Rows[0]["Versiyon"], 
                        versiyonInfo.Tables[0].Rows[0]["_Content"], 
                        versiyonInfo.Tables[0].Rows[0]["_File"]);
        }

        public int getTrackingNumberHeaderId(string trackingNumber)
        {          
            var headeId = getSqlValue(@"select HeaderId from PhoneOrderHeader 
                where TrackingNumber=@par1", trackingNumber);
            // -1 is the fallback handed to DataService.getInt, used when no header carries this
            // tracking number.
            return DataService.getInt(headeId, -1);
        }
        #region eAdisyon
        private void DropLinkedServer(SqlConnection bCon, string linkedVega)
        {
            // The existence check against sysservers lets the drop run only when a linked server
            // with that name is registered; 'droplogins' also removes its login mappings.
            SqlCommand cmd = new SqlCommand(@"
                     if exists (select * from master.dbo.sysservers
                     where (srvname =@par1))                    
                    EXEC master.dbo.sp_dropserver @server=@par1, @droplogins='droplogins'", bCon);
            cmd.Parameters.AddWithValue("@par1", linkedVega);
            // Any failure of the drop is swallowed, so the caller cannot tell whether the old
            // definition is gone.
            try
            {
                var result = cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }
        public void createLinkedServer(SqlConnection bCon, string linkedVega, string sunucu, string kullanici, string parola)
        {
            string sqlString =
                @"EXEC sp_addlinkedserver 
                @server =@par1, 
                @srvproduct=N'MSSQL', 
                @provider=N'SQLNCLI', 
                @datasrc=@par2
            GO
            EXEC sp_addlinkedsrvlogin 
                @rmtsrvname=@par1,
                @useself=N'False',
                @locallogin=NULL,
                @rmtuser=@par2,
                @rmtpassword=@par3
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'collation compatible', @optvalue=N'false'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'data access', @optvalue=N'true'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'dist', @optvalue=N'false'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'pub', @optvalue=N'false'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'rpc', @optvalue=N'false'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'rpc out', @optvalue=N'false'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'sub', @optvalue=N'false'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'connect timeout', @optvalue=N'0'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'collation name', @optvalue=null
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'lazy schema validation', @optvalue=N'false'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'query timeout', @optvalue=N'0'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'use remote collation', @optvalue=N'true'
            GO
            EXEC master.dbo.sp_serveroption @server=@par1, @optname=N'remote proc transaction promotion', @optvalue=N'true'";

            // Dropping first lets this method recreate a linked server under an existing name
            // instead of failing on a duplicate.
            DropLinkedServer(bCon, linkedVega);

            // The SQL batch is split on "GO" plus the line end (CRLF or LF, as the source file
            // keeps it) because GO is a client batch separator, not T-SQL; sent as one command it
            // would fail.
            string[] sArr = { @"GO" + "\r\n", "GO\n" };
            // After the split, chunk 0 is sp_addlinkedserver, chunk 1 is sp_addlinkedsrvlogin, and
            // each later chunk is one sp_serveroption call. The parameter branches below rely on
            // that order.
            string[] aSqlCommands = sqlString.Split(sArr, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < aSqlCommands.Length; i++)
            {
                SqlCommand cmd = new SqlCommand(aSqlCommands[i], bCon);
                // The chunks bind @par2 differently: the first binds it to the data source
                // (sunucu), the second to the remote user (kullanici) plus @par3 as the password,
                // and all other chunks bind only @par1.
                if (i == 0)
                {
                    cmd.Parameters.AddWithValue("@par1", linkedVega);
                    cmd.Parameters.AddWithValue("@par2", sunucu);
                }
                else if (i == 1)
                {
                    cmd.Parameters.AddWithValue("@par1", linkedVega);
                    cmd.Parameters.AddWithValue("@par2", kullanici);
                    cmd.Parameters.AddWithValue("@par3", parola);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@par1", linkedVega);
                }
                // Each chunk runs on its own and its errors are ignored, so one failing option
                // does not stop the chunks after it.
                try
                {
                    var result = cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Creates or refreshes the vePosFatura BillHeads row for an order header and returns its
        /// Id, or 0 when the insert fails. An existing row, found through IND = pHeaderId, is
        /// updated from the Payment data; a missing one is inserted with a new document number and
        /// a new GUID.
        /// </summary>
        int vePosEAdisyonInsertBillHeads(int pHeaderId, string oKCSeriNo, string customerName="", string sETTN = "", string customerId="")
        {
            var billId = 0;
            var eEttn = "";


            // A header with no existing BillHeads row gives 0 here, which selects the insert
            // branch below.
            billId = getInt(getSqlValue(@"SELECT BH.Id FROM vePosFatura.[dbo].[BillHeads] BH
                                 where BH.IND = @par1", pHeaderId));
            // The payment total is the sum of five payment columns, and its text form goes into
            // YaziylaTutar in both the insert and the update.
            var tutar = getDecimal(getSqlValue(@"SELECT (P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit) FROM Payment P where P.HeaderId=@par1", pHeaderId));
            var yaziylaTutar = lordetra.Printing.MoneyToText.RepresentMoneyAsText(tutar);

            if (billId > 0)
            {
                DataTable dt;
                // A non-empty customerId joins Customer by Id and Caris by IND; otherwise Customer
                // is joined by name and Caris by tax number plus full name.
                if (!String.IsNullOrEmpty(customerId))
                {
                    // A 10-character tax number fills VKN and an 11-character one fills TCKN. Tax
                    // is derived at a flat rate: a total of 110 gives TaxToplam and KdvTutari 11,
                    // BrutTutar 100 and, with a discount of 5, AraToplam 95. The ETTN goes to the
                    // e-fatura column when Customer.EFaturaUser is 1 and to the e-arsiv column
                    // otherwise.
                    string sql_tablo = @"Select TOP 1 P.HeaderId, P.InvoiceNo, P.PaymentTime, Caris.CariId, P.BelgeNotu, Case LEN(TaxNumber) When 10 then TaxNumber else null end VKN, Case LEN(TaxNumber) When 11 then TaxNumber else null end TCKN,
                        Case LEN(TaxNumber) When 10 then C.FullName else C.CustomerName end FirmaAdi, C.Address1+ C.Address2 AdresPosta, null Ilce, null Il, C.EPosta, C.TaxOffice, BH.TableNumber, P.ReceivedByUserName,
                        (P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit) Tutar, 
                        (P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)*0.1 TaxToplam, (P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)*0.1 KdvTutari,
                        ((P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)/1.1) BrutTutar,((P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)/1.1)-P.Discount AraToplam, P.Discount,
                        Case ISNULL(C.EFaturaUser,0) When 1 then P.ETTN else null end AdisyonEFaturaETTN, Case ISNULL(C.EFaturaUser,0) When 0 then P.ETTN else null end AdisyonEArsivETTN, 
                        (Select Top 1 Min([Date]) _Date  from Bill where HeaderId = P.HeaderId group by HeaderId) AdisyonBaslangicTarihi
                        from Payment P
						Inner Join BillHeader BH on BH.Id = P.HeaderId
                        --Left Join Customer C on C.TaxNumber = P.IdentificationNo and C.CustomerName = P.CustomerName
                        Left Join Customer C on  C.Id = @par2 
                        left Join [vePosFatura].[dbo].Caris on Caris.IND = c.Id
                        --left Join [vePosFatura].[dbo].Caris on Caris.IND = C.Id
                        Where P.HeaderId = @par1";

                    dt = getDataTable(sql_tablo, null, pHeaderId, customerId);
                }
                else
                {
                    string sql_tablo = @"Select TOP 1 P.HeaderId, P.InvoiceNo, P.PaymentTime, Caris.CariId, P.BelgeNotu, Case LEN(TaxNumber) When 10 then TaxNumber else null end VKN, Case LEN(TaxNumber) When 11 then TaxNumber else null end TCKN,
                        Case LEN(TaxNumber) When 10 then C.FullName else C.CustomerName end FirmaAdi, C.Address1+ C.Address2 AdresPosta, null Ilce, null Il, C.EPosta, C.TaxOffice, BH.TableNumber, P.ReceivedByUserName,
                        (P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit) Tutar, 
                        (P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)*0.1 TaxToplam, (P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)*0.1 KdvTutari,
                        ((P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)/1.1) BrutTutar,((P.CashPayment+P.CreditPayment+P.TicketPayment+P.OnlinePayment+P.Debit)/1.1)-P.Discount AraToplam, P.Discount,
                        Case ISNULL(C.EFaturaUser,0) When 1 then P.ETTN else null end AdisyonEFaturaETTN, Case ISNULL(C.EFaturaUser,0) When 0 then P.ETTN else null end AdisyonEArsivETTN, 
                        (Select Top 1 Min([Date]) _Date  from Bill where HeaderId = P.HeaderId group by HeaderId) AdisyonBaslangicTarihi
                        from Payment P
						Inner Join BillHeader BH on BH.Id = P.HeaderId
                        --Left Join Customer C on C.TaxNumber = P.IdentificationNo and C.CustomerName = P.CustomerName
                        Left Join Customer C on  C.CustomerName = @par2 
                        left Join [vePosFatura].[dbo].Caris on Caris.VERGINO = C.TaxNumber and Caris.UNVAN = C.FullName
                        --left Join [vePosFatura].[dbo].Caris on Caris.IND = C.Id
                        Where P.HeaderId = @par1";

                    dt = getDataTable(sql_tablo, null, pHeaderId, customerName);
                }
                    
                // With no Payment row for this header, the existing Id is returned unchanged and
                // no update runs.
                if (dt.Rows.Count == 0)
                    return billId ;
 
                DataRow dr = dt.Rows[0];

                // The e-fatura flag is read again from Customer using the same key the join used
                // (Id or name). A missing customer counts as not an e-fatura user.
                var eFaturaUser = !String.IsNullOrEmpty(customerId)
                    ? getInt(getSqlValue(@"select TOP 1 Case ISNULL(EFaturaUser,0) When 1 then 1 else 0 end from Customer where Id = @par1", customerId)) == 1
                    : getInt(getSqlValue(@"select TOP 1 Case ISNULL(EFaturaUser,0) When 1 then 1 else 0 end from Customer where CustomerName = @par1", customerName)) == 1;
                // A caller-supplied ETTN takes precedence. Otherwise the e-fatura ETTN from the
                // query is used when present, then the e-arsiv one.
                if (sETTN!="")
                {
                    eEttn = sETTN;
                }
                else
                {
                    if (!string.IsNullOrEmpty(dr["AdisyonEFaturaETTN"].ToString()))
                        eEttn = dr["AdisyonEFaturaETTN"].ToString();
                    else
                        eEttn = dr["AdisyonEArsivETTN"].ToString();
                }

                // eFaturaUser decides which of the two ETTN columns receives eEttn while the other
                // is set to NULL. PaymentTime fills Tarih, AdisyonBitisTarihi and
                // AdisyonEfaturaEArsivTarihi.
                executeSql(
                    @"UPDATE vePosFatura.[dbo].[BillHeads] set [GibEvrakNo] = @par1, [Tarih]= @par2,CariId= @par3,Aciklama= @par4,VKN= @par5,TCKN= @par6,
                         FirmaAdi= @par7,AdresPosta= @par8,EMAIL= @par9,VergiDairesi= @par10,SaticiMasaNo= @par11,SaticiKullanici= @par12,
                         Tutar= @par13,TaxToplam= @par14,KdvTutari= @par15,BrutTutar= @par16,AraToplam= @par17,IskontoToplami= @par18,
                         YaziylaTutar= @par19,AdisyonBitisTarihi=@par20,AdisyonEFaturaETTN= @par21,AdisyonEArsivETTN= @par22,
                         AdisyonEfaturaEArsivTarihi= @par23, AdisyonBaslangicTarihi=@par24, AdisyonOKCSeriNo=@par25 where Id=@par26",
                dr["InvoiceNo"].ToString(),
                dr["PaymentTime"],
                dr["CariId"].ToString(),
                dr["BelgeNotu"].ToString(),
                dr["VKN"].ToString(),
                dr["TCKN"].ToString(),
                dr["FirmaAdi"].ToString(),
                dr["AdresPosta"].ToString(),
                dr["EPosta"].ToString(),
                dr["TaxOffice"].ToString(),
                dr["TableNumber"].ToString(),
                dr["ReceivedByUserName"].ToString(),
                dr["Tutar"],
                dr["TaxToplam"],
                dr["KdvTutari"],
                dr["BrutTutar"],
                dr["AraToplam"],
                dr["Discount"],
                yaziylaTutar,
                dr["PaymentTime"], eFaturaUser ? (object)eEttn : DBNull.Value, eFaturaUser ? DBNull.Value : (object)eEttn, dr["PaymentTime"], dr["AdisyonBaslangicTarihi"], oKCSeriNo, billId.ToString());
            }
            else
            {
                // When getEFaturaFirma returns rows, FirmaId and Donem come from its first row;
                // otherwise both stay 0.
                var dFirma = getEFaturaFirma(); 

                int iFirmaId = 0;
                int iDonem = 0;

                if (dFirma.Tables[0].Rows.Count > 0)
                {
                    var drFirma = dFirma.Tables[0].Rows[0];
                    iFirmaId = Convert.ToInt32(drFirma["FirmaId"]);
                    iDonem = Convert.ToInt32(drFirma["Donem"]);
                }

                Guid g = Guid.NewGuid();
                // The new document number is taken before the insert and written to Evrakno.
                var eAdiyonNo = get_LastEAdisyon(pHeaderId);

                try
                {
                    // The new row takes its values from BillHeader. A customer without a tax
                    // number gets the name 'Nihai Tüketici' and the fixed TCKN literal, and a
                    // missing Caris match falls back to the Caris row carrying that literal. The
                    // totals other than Tutar start at 0 and are filled later by
                    // vePosEAdisyonInsertBillDetails.
                    if (!String.IsNullOrEmpty(customerId))
                        billId = getInt(getSqlValue(
                    @"INSERT vePosFatura.[dbo].[BillHeads] 
                        (IND, Senaryo,CreditNoteTypeCode,Evrakno,GibEvrakNo,UUID,PB,Tarih, CariId, VKN,TCKN, FirmaAdi,
                         FirmaId,SaticiMasaNo,SaticiKullanici,Tutar, TaxToplam, KDVTutari, BrutTutar, AraToplam, IskontoToplami,                         
                         AdisyonBaslangicTarihi,AdisyonOKCSeriNo,
                         BillHTML,BillType,[STATUS],[SENTSTATUS],[Message],IPTAL,BelgeOzelKod1,BelgeOzelKod2,BelgeOzelKod3,BelgeOzelKod4,BelgeOzelKod5,BelgeOzelKod6,BelgeOzelKod7,BelgeOzelKod8,BelgeOzelKod9, YaziylaTutar)
                        
                        Select TOP 1 BH.Id HeaderId, 'EARSIVBELGE', 'ADISYON', @par2, null, @par3, 'TRY' PB, getdate(), ISNULL(Caris.CariId, (Select TOP 1 CariId from [vePosFatura].[dbo].Caris where VERGINO = '11111111111')),
                        Case LEN(ISNULL(TaxNumber,'')) When 10 then TaxNumber else null end VKN, Case LEN(ISNULL(TaxNumber,'')) When 11 then TaxNumber when 0 then '11111111111' else null end TCKN, Case LEN(ISNULL(TaxNumber,'')) when 0 then 'Nihai Tüketici' When 10 then C.FullName else ISNULL(C.CustomerName, 'Nihai Tüketici') end FirmaAdi,
                        @par4 FirmaId, BH.TableNumber, null ReceivedByUserName,@par5 Tutar,0,0,0,0,0,
                        getdate() , @par6 OKCSeriNo, 
                        Null, 2 BillType, -1, -1, null, 0, null, null, null, null, null, null, null, null, null, @par7
                        from BillHeader BH
                        Left Join Customer C on  C.Id = @par8 
                        left Join [vePosFatura].[dbo].Caris on Caris.IND = C.Id
						Where 						 
						BH.Id = @par1;SELECT @@IDENTITY",
                    pHeaderId, eAdiyonNo, g.ToString(), iFirmaId, tutar, oKCSeriNo, yaziylaTutar, customerId));
                    else
                        billId = getInt(getSqlValue(
                    @"INSERT vePosFatura.[dbo].[BillHeads] 
                        (IND, Senaryo,CreditNoteTypeCode,Evrakno,GibEvrakNo,UUID,PB,Tarih, CariId, VKN,TCKN, FirmaAdi,
                         FirmaId,SaticiMasaNo,SaticiKullanici,Tutar, TaxToplam, KDVTutari, BrutTutar, AraToplam, IskontoToplami,                         
                         AdisyonBaslangicTarihi,AdisyonOKCSeriNo,
                         BillHTML,BillType,[STATUS],[SENTSTATUS],[Message],IPTAL,BelgeOzelKod1,BelgeOzelKod2,BelgeOzelKod3,BelgeOzelKod4,BelgeOzelKod5,BelgeOzelKod6,BelgeOzelKod7,BelgeOzelKod8,BelgeOzelKod9, YaziylaTutar)
                        
                        Select TOP 1 BH.Id HeaderId, 'EARSIVBELGE', 'ADISYON', @par2, null, @par3, 'TRY' PB, getdate(), ISNULL(Caris.CariId, (Select TOP 1 CariId from [vePosFatura].[dbo].Caris where VERGINO = '11111111111')),
                        Case LEN(ISNULL(TaxNumber,'')) When 10 then TaxNumber else null end VKN, Case LEN(ISNULL(TaxNumber,'')) When 11 then TaxNumber when 0 then '11111111111' else null end TCKN, Case LEN(ISNULL(TaxNumber,'')) when 0 then 'Nihai Tüketici' When 10 then C.FullName else ISNULL(C.CustomerName, 'Nihai Tüketici') end FirmaAdi,
                        @par4 FirmaId, BH.TableNumber, null ReceivedByUserName,@par5 Tutar,0,0,0,0,0,
                        getdate() , @par6 OKCSeriNo, 
                        Null, 2 BillType, -1, -1, null, 0, null, null, null, null, null, null, null, null, null, @par7
                        from BillHeader BH
                        Left Join Customer C on  C.CustomerName = @par8 
                        left Join [vePosFatura].[dbo].Caris on Caris.VERGINO = C.TaxNumber and Caris.UNVAN = C.FullName
						Where 						 
						BH.Id = @par1;SELECT @@IDENTITY",
                    pHeaderId, eAdiyonNo, g.ToString(), iFirmaId, tutar, oKCSeriNo, yaziylaTutar, customerName));
                }
                catch
                {
                    // Any insert or conversion error is reported to the caller as 0, which
                    // vePosEAdisyonKaydet treats as failure.
                    billId = 0;
                }
            }
            return billId;
        }

        /// <summary>
        /// Copies the order's Bill lines into BillDetails under the given header Id, recomputes
        /// that header's totals from the details, and returns false on any error.
        /// </summary>
        bool vePosEAdisyonInsertBillDetails(int pHeaderId, int eAdisyonId)
        {
            try
            {
                // Each line's Tutar is the price without VAT times the quantity: price 110 at VAT
                // 10 and quantity 2 gives 200. With payments of 90 and a discount of 10, ISK1 is
                // 10, and GercekToplam is (100 - 10) × 2 = 180. A quantity below 0.01 is written
                // to Miktar as 1. Zero-priced, zero-quantity lines whose product name contains
                // 'Joker' are skipped. Lines whose Bill.Id is already present as IND are skipped,
                // so a second run does not duplicate them.
                executeSql(
                @"INSERT [vePosFatura].[dbo].[BillDetails]
                    (IND,Stokkodu,Malincinsi,Aciklama,Tutar,Iskonto,KDV,Miktar,BirimMiktar,BirimAdi
                    ,ISK1,ISK2,ISK3,ISK4,ISKTUTAR1,ISKTUTAR2,ISKTUTAR3,ISKTUTAR4,GercekToplam,ManufacturersItemIdentification
                    ,StokOzelKod1,StokOzelKod2,StokOzelKod3,StokOzelKod4,StokOzelKod5,StokOzelKod6,StokOzelKod7,StokOzelKod8,StokOzelKod9,StokOzelKod10,BillHeadId)
                    Select Bill.Id, Bill.ProductName, Bill.ProductName, null Aciklama, ROUND((Bill.Price/(1+(P.VatRate/100)))*Bill.Quantity,2) Toplam, 0, P.VatRate, CASE WHEN Bill.Quantity < 0.01 THEN 1 ELSE Bill.Quantity END, Bill.Quantity,N'Adet',  
                    ROUND(CASE WHEN (CashPayment+CreditPayment+TicketPayment+OnlinePayment+Debit+PT.Discount)=0 THEN 0 ELSE ((PT.Discount)/ (CashPayment+CreditPayment+TicketPayment+OnlinePayment+Debit+PT.Discount)*100) end,2) ISK1, 0, 0, 0, 
                    0, 0,0,0, cast(((((Bill.Price/(1+(P.VatRate/100)))-(Bill.Price/(1+(P.VatRate/100))* ISNULL(CASE WHEN (CashPayment+CreditPayment+TicketPayment+OnlinePayment+Debit+Discount)=0 
                    THEN 0 ELSE   (Discount/(CashPayment+CreditPayment+TicketPayment+OnlinePayment+Debit+Discount)) END,0))))*Bill.Quantity ) as decimal(18,2)) GercekToplam, null 
                    ,null, null, null, null,null, null, null, null, null,null, @par2
                    from Bill
                    left Join Payment PT On PT.HeaderId = Bill.HeaderId
                    left join Product P on P.Id = Bill.ProductId
                    Where Bill.HeaderId = @par1
                    and not (P.ProductName like '%Joker%' and Bill.Quantity = 0 and Bill.Price = 0)    
                    and not exists (Select Id from [vePosFatura].[dbo].[BillDetails] where IND = Bill.Id)"
                    ,pHeaderId, eAdisyonId);
                // BrutTutar and AraToplam both become the sum of the detail Tutar values, and
                // KDVTutari the sum of GercekToplam × KDV / 100. With the line above that is 200,
                // 200 and 18.
                executeSql(
                    @"update [vePosFatura].[dbo].[BillHeads]  set BrutTutar=(Select Sum(Tutar) from [vePosFatura].[dbo].[BillDetails]  where BillHeadId =@par1),
                            AraToplam=(Select Sum(Tutar) from [vePosFatura].[dbo].[BillDetails]  where BillHeadId =@par2),
                            KDVTutari = (Select Sum((GercekToplam)*KDV/100) from [vePosFatura].[dbo].[BillDetails]  where BillHeadId =@par3)
                            Where ID = @par4 "
                    , eAdisyonId, eAdisyonId, eAdisyonId, eAdisyonId);

                // This statement must run after the one above because it copies the freshly
                // computed KDVTutari into TaxToplam.
                executeSql(
                    @"update [vePosFatura].[dbo].[BillHeads]  set
                            TaxToplam = KDVTutari
                            Where ID = @par1 "
       , eAdisyonId);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool vePosEAdisyonKaydiVarMi(int pHeaderId)
        {
            // Counts every BillHeads row linked to the header, so any number above zero means a
            // record exists.
            var billId = getInt(getSqlValue(
                @"SELECT Count(BH.Id) FROM vePosFatura.[dbo].[BillHeads] BH
                                 where BH.IND = @par1", pHeaderId));

            return billId>0;
        }
 
        /// <summary>
        /// IND in BillDetails holds the Bill.Id that each detail was copied from, so this deletes
        /// the details of that single bill line.
        /// </summary>
        public bool vePosEAdisyonDeleteBillDetails(int pBillId)
        {
            try
            {
                executeSql(
                    @"Delete from [vePosFatura].[dbo].[BillDetails]  
                            Where IND = @par1 "
       , pBillId);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool vePosEAdisyonIptalBillHeads(int pHeaderId)
        {
            // Bill lines named 'KUVER' are not counted, so a header whose only remaining lines are
            // 'KUVER' still counts as empty.
            var hesaptaUrunKaldimi = getInt(getSqlValue(@"SELECT Count(Id) FROM Bill
                                 where HeaderId = @par1 and ProductName <>'KUVER'", pHeaderId));
            try
            {
                // IPTAL is set only when no countable line remains, and then on every BillHeads
                // row with this IND. A remaining line gives false without any write.
                if (hesaptaUrunKaldimi==0)
                {
                    executeSql(
                        @"update [vePosFatura].[dbo].[BillHeads]  set IPTAL = 1  
                            Where IND = @par1 "
    , pHeaderId);
                }
                else
                    return false;
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the BillHeads Id only when both steps succeed, and 0 otherwise. A details
        /// failure does not undo the header step that already ran. The total argument is not read
        /// here.
        /// </summary>
        public int vePosEAdisyonKaydet(int pHeaderId, decimal total, string oKCSeriNo, string customerName="", string sETTN = "", string customerId="")
        {
            var sonuc = false;
            var billId = vePosEAdisyonInsertBillHeads(pHeaderId, oKCSeriNo,customerName, sETTN, customerId);

            // Details are written only for a positive Id, so a failed header step leaves sonuc
            // false and the method returns 0.
            if (billId>0)
                sonuc = vePosEAdisyonInsertBillDetails(pHeaderId, billId);

            if (!sonuc)
                return 0;
            else
                return billId;
        }

        #endregion


        public DataSet getOKCList()
        {
            // Matches every row whose name starts with 'OKCList', which covers the 'OKCList_'
            // names that addOKC writes.
            return getDataSet(@"select * from [Value] where [name] like 'OKCList%'", null);
        }

        public void addOKC(string okc)
        {
            // The serial is stored twice: as the value and as the suffix of the name.
            executeSql("Insert Into [Value] ([name], [value]) values (@par1, @par2)", "OKCList_" + okc, okc);
        }

        public void deleteOKC(string okc)
        {
            // Both name and value must match, so only rows written in the addOKC form are removed.
            executeSql(@"delete from [Value] where [name]=@par1 and [value]=@par2", "OKCList_" + okc, okc);
        }

        public void deletePavoKasa(string serialNumber)
        {
            // Removes every 'Pavo_Kasa_' row holding this serial, however many there are.
            executeSql(@"delete from [Value] where [name] like 'Pavo_Kasa_%' and [value]=@par1", serialNumber);
        }

        public string get_LastEAdisyon(int pHeaderId)
        {            
            string startDT;

            string mainseri;
            // The series prefix comes from the local setting, with "EAD" as the default and "A"
            // used when the setting is empty.
            mainseri= lordetra.Data.DataService.getLocalSettings().getValue("Feature.EAdisyonSeri", "EAD");
            if (mainseri == "")
                mainseri = "A";

            // The search prefix is the series followed by the current four-digit year, for example
            // "EAD" plus the year.
            startDT = mainseri + DateTime.Now.Year;

            // Rows for this header are left out of the maximum, and ISNULL makes an empty result
            // come back as "0".
            string lastNo = getString(
                getSqlValue(@"
            select ISNULL(Max(Evrakno), 0) from vePosFatura.[dbo].[BillHeads]
            where IND <> @par1 and  Evrakno like @par2", pHeaderId, startDT + "%"));

            //Seri ve yıl no ile aynı boyutta olmadığı için eski kayıtlar aynı algoritma ile gelmemekte.
            //eski kayıtlar için sıradaki numarayı bulamıyordu.
            //en az 16 hane olacak şekilde boşlukları 0 olarak doldurduk.

            if(lastNo == "0")
            {
                // Pads the prefix with zeros to at least 16 characters. "EAD" plus a four-digit
                // year is 7 characters and gets nine zeros; "A" plus the year gets eleven.
                string boslukDuzelt = "";
                string son = startDT;
                while(son.Length < 16)
                {
                    boslukDuzelt += "0";
                    son = startDT + boslukDuzelt;
                }
                lastNo = son;
            }

            // The returned number is whatever OrderNoGenerator.increase produces from the highest
            // existing number or from the padded start value.
            return OrderNoGenerator.increase(lastNo);
        }

        public int getNihaiTuketiciId()
        {
            // Looks up customers by the fixed tax-number literal that the e-adisyon insert also
            // uses for customers without a tax number.
            DataSet ds = getDataSet(@"select Id from Customer where TaxNumber = @par1", null, "11111111111");
            if (ds.Tables[0].Rows.Count > 0)
            {
                // The first match wins, and the cast requires Id to be an int column. The method
                // returns 0 when no such customer exists.
                return (int)ds.Tables[0].Rows[0]["Id"];
            }
            else
            {
                return 0;
            }
        }

        public bool isCustomerWithTaxNumber(int id, string taxNumber)
        {
            DataSet ds;
            // An id of 0 checks the tax number against every customer. Any other id leaves that
            // customer out, so a record being edited does not match its own tax number.
            if (id == 0)
            {
                ds = getDataSet(@"select Id from Customer where TaxNumber = @par1", null, taxNumber);
            }
            else
            {
                ds = getDataSet(@"select Id from Customer where Id!=" + id + " and TaxNumber = @par1", null, taxNumber);
            }
            if (ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool isCustomerWithCustomerName(string customerName)
        {
            // Returns true when at least one customer has exactly this name, duplicates included.
            DataSet ds = getDataSet(@"select Id from Customer where CustomerName = @par1", null, customerName);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public DataSet getPuanPaymentOKC(int pHeaderId)
        {
            // The returned DataSet holds every PaymentOKC row for the header, possibly none.
            return getDataSet(
                "SELECT CashPayment, CreditPayment, TicketPayment, OnlinePayment,Discount,HeaderId, Debit, OnlineOdeme FROM PaymentOKC Where HeaderId =@par1"
                , null, pHeaderId);
        }


        public void puanKapat(int pHeaderId)
        {
            // All work is delegated to the PuanSefimOkc stored procedure, which receives only the
            // header id.
            executeSql(@"exec PuanSefimOkc @par1",pHeaderId);
        }


        #region Paket Master

        public DataSet getPavoList()
        {
            // Lists every Value row whose name starts with 'Pavo_Kasa_', the same rows
            // deletePavoKasa deletes from.
            return getDataSet(@"select * from [Value] where name like 'Pavo_Kasa_%'", null);
        }

        public DataSet getPaketEntegrasyonList(int pPaketType)
        {
            return getDataSet(@"select * from PaketEntegrasyon where paket_type=@par1", "PaketEntegrasyon", pPaketType);
        }

        public DataRow getPaketEntegrasyonInfo(string Id)
        {
            // Rows[0] on the next line throws when no row has this Id, so callers must pass an
            // existing Id.
            DataSet ds = getDataSet(@"select * from PaketEntegrasyon where Id=@par1", null, Id);
            return ds.Tables[0].Rows[0];
        }

        public void setPaketEntegrasyonGetirRestaurantSK(string gtRestaurantSK)
        {
            // Values bind by argument position, not by where the placeholders appear in the text:
            // the type fills @par1 and the key fills @par2. Every row of that package type gets
            // the new key, and clearing the token and its expiry makes expiry-checked token reads
            // return null until a new token is stored.
            executeSql(@"Update PaketEntegrasyon set gtRestaurantSK=@par2, gtTokenEndTime=null, gtToken=null  where paket_type=@par1", DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
        }

        public void setPaketEntegrasyonGetirToken(string gtRestaurantSK, string pToken)
        {
            // The expiry is one hour after the database server's clock and applies only to rows
            // whose key matches.
            executeSql(@"Update PaketEntegrasyon set gtToken=@par1, gtTokenEndTime= DateAdd(hour, 1, getdate()) where paket_type=@par2 and gtRestaurantSK=@par3", pToken, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
        }

        public int setPaketEntegrasyonGetirTokenV2(string gtRestaurantId, string gtRestaurantSK, string pToken)
        {
            // Stores the token together with gtRestaurantId, then reads back the first matching
            // Id. The result is 0 when no row has this key, in which case the update also changed
            // nothing.
            executeSql(@"Update PaketEntegrasyon set gtToken=@par1, gtTokenEndTime= DateAdd(hour, 1, getdate()), gtRestaurantId=@par2 where paket_type=@par3 and gtRestaurantSK=@par4", pToken, gtRestaurantId, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
            DataSet ds = getDataSet(@"select Id from PaketEntegrasyon where paket_type=@par1 and gtRestaurantSK=@par2", null, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return (int)ds.Tables[0].Rows[0]["Id"];
            }
            else
            {
                return 0;
            }
        }
        public int getGetirPaketEntegrasyonId(string gtRestaurantSK)
        {
            DataSet ds = null;
            ds = getDataSet(@"select Id from PaketEntegrasyon where paket_type=@par1 and gtRestaurantSK=@par2", null, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return (int)ds.Tables[0].Rows[0]["Id"];
            }
            else
            {
                return 0;
            }
        }
        public string getPaketEntegrasyonGetirToken(string gtRestaurantSK, bool bTarihKontrolEtme)
        {
            DataSet ds = null;
            // When bTarihKontrolEtme is true the expiry filter is left out and a stored token is
            // returned even after gtTokenEndTime has passed. When it is false, an expired or unset
            // time yields null.
            if (bTarihKontrolEtme)
                ds = getDataSet(@"select gtToken from PaketEntegrasyon where paket_type=@par1 and gtRestaurantSK=@par2", null, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
            else
                ds = getDataSet(@"select gtToken from PaketEntegrasyon where paket_type=@par1 and gtRestaurantSK=@par2 and gtTokenEndTime >= getdate()", null, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["gtToken"].ToString();
            }
            else
            {
                return null;
            }
        }

        public string getPaketEntegrasyonGetirTokenV2(string gtRestaurantSK, bool bTarihKontrolEtme)
        {
            DataSet ds = null;
            // Packs the row as "Id;gtRestaurantId;gtToken", for example "5;r1;t1". If
            // gtRestaurantId or gtToken is NULL, the concatenation is NULL under SQL Server's
            // default setting, and ToString on DBNull returns an empty string rather than null.
            if (bTarihKontrolEtme)
                ds = getDataSet(@"select Cast(Id as nvarchar)+';'+gtRestaurantId+';'+gtToken gtToken from PaketEntegrasyon where paket_type=@par1 and gtRestaurantSK=@par2", null, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
            else
                ds = getDataSet(@"select Cast(Id as nvarchar)+';'+gtRestaurantId+';'+gtToken gtToken from PaketEntegrasyon where paket_type=@par1 and gtRestaurantSK=@par2 and gtTokenEndTime >= getdate()", null, DataService.PAKET_TYPE_GETIR, gtRestaurantSK);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["gtToken"].ToString();
            }
            else
            {
                return null;
            }
        }

        #endregion


        /// <summary>
        /// Kullanıcıya tanımlı ürünleri getirir.
        /// </summary>
        /// <param name="userName">Kullanıcı Adı</param>
        /// <returns>Ürün Id, Adı</returns>
        public DataSet getUserProductName(string userName)
        {
            // Only users with at least one UserProducts row whose ProductId matches an existing
            // Product get rows back, because of the inner join.
            return getDataSet(
                @"select UP.ProductId, P.ProductName from UserProducts UP INNER JOIN Product P On P.Id = UP.ProductId Where UP.UserName=@par1"
                , null, userName);
        }
    }
}
