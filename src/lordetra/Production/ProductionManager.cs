/*
 * Turns paid bills into material consumption, costs and stock figures by building SQL over the
 * bill sources, Bom, MaterialTransaction and Production. Each query is limited to the single
 * branch and department that BranchManager returns. The sales queries share one chain: bills in
 * the period, Options split into counted parts that join as extra products when the
 * options-as-product feature is on, totals per product, and Bom to spread those totals over
 * materials. insertIntoFinalMaterialUse writes unpriced consumption rows,
 * updateFifoCostsForMaterialUsage prices outgoing rows first-in-first-out, and
 * insertProductionResults averages those prices into Production, so the costs depend on which of
 * these has run. The writers delete the day's rows first, so a rerun replaces them.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using lordetra.Data;
using lordetra.Model;
using dortarel;

namespace lordetra.Production {
    public class ProductionManager {

        /// <summary>
        /// Returns one row per material with two figures for the same period, branch and
        /// department. Quantity is the amount the period's sales need through Bom. AppliedQuantity
        /// is the consumption already booked as TransactionType 0. Materials of products that did
        /// not sell are absent. A material with no booked consumption shows AppliedQuantity 0
        /// through the LEFT JOIN.
        /// </summary>
        public static DataSet getRequirementListForSalesSql(DateTime salesStart,DateTime salesEnd)
        {

            // Options is split on commas and each part is trimmed. If the text before the first
            // 'x' is numeric, it is the count and the rest is the product name; otherwise the
            // count is 1 and the whole part is the name. Example: Quantity 3 with Options
            // '2xCheese, Sauce' yields 6 Cheese and 3 Sauce, while 'Box' stays whole because 'Bo'
            // is not numeric. Option rows enter only when @par3 is 1; the bill's own ProductName
            // rows always do.
            var sql = BranchManager.getFullCTEs() +
                @",
pb as (select * from BillWithHeaderx bwx where bwx.Date>=@par1 AND bwx.Date <=@par2),

base as (
SELECT
	PaidBill.Date,
	PaidBill.Quantity,
	LTRIM(RTRIM(split.s)) AS Opt
FROM
	pb PaidBill
CROSS APPLY
	dbo.SplitString(',',PaidBill.Options)  as split
WHERE
	ISNULL(PaidBill.Options,'')<>''
),

base_with_optqty as (
SELECT
	base.Date,
	base.Quantity,
	CASE
		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN
		SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)
	ELSE
		'1'
	END AS OptQty,

	CASE
		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN
		SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)
	ELSE
		base.Opt
	END AS Opt
FROM
	base),

satislar as (
SELECT
	Date,
	Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,
	Opt as ProductName
from
	base_with_optqty where 1=@par3
UNION ALL
SELECT
	Date,
	Quantity,
	ProductName
FROM
	pb PaidBill
),

birlitkestislar as (

SELECT
	satislar.ProductName,
	SUM(satislar.Quantity) AS Quantity
FROM
	satislar
GROUP BY satislar.ProductName

),

buguneaittuketim as (
SELECT
	MaterialName,
	sum(Quantity) Quantity
FROM MaterialTransaction
WHERE Branch=@par4 and Department=@par5 and TransactionType=0 AND Date>=@par1 AND Date<=@par2
GROUP BY MaterialName
),

toplam_tuketim AS(
SELECT
	bOM.MaterialName,
	SUM(satislar.Quantity * Bom.Quantity) Quantity
FROM
	birlitkestislar satislar
JOIN Bom ON Bom.ProductName = satislar.ProductName
GROUP BY Bom.MaterialName
)

SELECT
	toplam_tuketim.MaterialName,
	toplam_tuketim.Quantity,
	isnull(buguneaittuketim.Quantity,0) AppliedQuantity
FROM
	toplam_tuketim 
LEFT JOIN buguneaittuketim on
	buguneaittuketim.MaterialName = toplam_tuketim.MaterialName";

            // Arguments follow the @par1..@par5 order: period start, period end, the
            // options-as-product flag as 1 or 0, branch, department.
            return DataService.get().getDataSet(sql, null, salesStart, salesEnd,FeatureManager.getInstance().isOptionsAsProduct()?1:0,BranchManager.getSingleBranch(),BranchManager.getSingleDeparment());

        }

        /// <summary>
        /// Returns one day's Production rows for the current branch and department, skipping any
        /// product whose name contains the literal text [R].
        /// </summary>
        public static object getProductionResult(DateTime workingDate) {

            // The start keeps workingDate's time of day, while the end is 23:59:59 of its calendar
            // day, so rows stamped after that second fall outside.
            DateTime s = workingDate;
            DateTime e = workingDate.Date.Add(new TimeSpan(23, 59, 59));

            // The backslash is declared as ESCAPE so that '[' in the LIKE pattern is matched
            // literally instead of opening a character class.
            object getRes = DataService.get().getDataTableDirectly("select * from Production where\r\n" +
                                    " ProductName NOT LIKE '%\\[R]%' ESCAPE '\\' And\r\n" +
                                    "Date >= @par1 and\r\n" +
                                    "Date <= @par2 and\r\n" +
                                    "Branch = @par3 and\r\n" +
                                    "Department = @par4", s, e, BranchManager.getSingleBranch(), BranchManager.getSingleDeparment());
            
            return getRes;

        }

        /// <summary>
        /// Rebuilds one day's Production rows. Each sold product gets its quantity sold and a unit
        /// Price equal to its material cost divided by that quantity, stamped with branch,
        /// department and workingDate.
        /// </summary>
        public static void insertProductionResults(DateTime workingDate)
        {
       
            // mtr is the quantity-weighted average price of the day's TransactionType 0 rows per
            // material; for example, 4 units at 2 and 6 at 3 give 26/10 = 2.6. matcost multiplies
            // the sold quantity by the Bom quantity and that average. A material with no average
            // adds NULL, which SUM ignores. Example: 10 sold at a material cost of 25 gives Price
            // 2.5. The option parsing matches getRequirementListForSalesSql.
            string sql = BranchManager.getFullCTEs()+",\r\n" +
                "pb as (select * from BillWithHeaderx bwx where bwx.Date>=@par1 AND bwx.Date <= @par2),\r\n"+
                "mtr as (\r\n" +
                "SELECT \r\n" +
                "	MaterialName, \r\n" +
                "	sum(Quantity * Price) / SUM(Quantity) avgprice\r\n" +
                "FROM MaterialTransaction \r\n" +
                "WHERE \r\n" +
                "	TransactionType = 0 AND \r\n" +
                "	Date >= @par1 AND \r\n" +
                "	Date <= @par2 AND\r\n" +
                "    Branch = @par3 AND\r\n" +
                "    Department = @par4\r\n" +
                "GROUP BY MaterialName),\r\n" +

                "base as (\r\n" +
                "SELECT\r\n" +
                "	PaidBill.Date,\r\n" +
                "	PaidBill.Quantity,\r\n" +
                "	LTRIM(RTRIM(split.s)) AS Opt\r\n" +
                "FROM\r\n" +
                "	pb PaidBill\r\n" +
                "CROSS APPLY\r\n" +
                "	dbo.SplitString(',',PaidBill.Options)  as split\r\n" +
                "WHERE\r\n" +
                "	ISNULL(PaidBill.Options,'')<>''\r\n" +
                "),\r\n" +

                "base_with_optqty as (\r\n" +
                "SELECT\r\n" +
                "	base.Date,\r\n" +
                "	base.Quantity,\r\n" +
                "	CASE\r\n" +
                "		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN\r\n" +
                "		SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)\r\n" +
                "	ELSE\r\n" +
                "		'1'\r\n" +
                "	END AS OptQty,\r\n" +

                "	CASE\r\n" +
                "		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN\r\n" +
                "		SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)\r\n" +
                "	ELSE\r\n" +
                "		base.Opt\r\n" +
                "	END AS Opt\r\n" +
                "FROM\r\n" +
                "	base),\r\n" +

                "satislar as (\r\n" +
                "SELECT\r\n" +
                "	Date,\r\n" +
                "	Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,\r\n" +
                "	Opt as ProductName\r\n" +
                "from\r\n" +
                "	base_with_optqty where 1=@par5\r\n" +
                "UNION ALL\r\n" +
                "SELECT\r\n" +
                "	Date,\r\n" +
                "	Quantity,\r\n" +
                "	ProductName\r\n" +
                "FROM\r\n" +
                "	pb PaidBill\r\n" +
                "),\r\n" +

                "toplamsatislar as (\r\n" +

                "SELECT\r\n" +
                "	satislar.ProductName,\r\n" +
                "	SUM(satislar.Quantity) AS Quantity\r\n" +
                "FROM\r\n" +
                "	satislar\r\n" +
                "GROUP BY satislar.ProductName\r\n" +

                "),\r\n" +

                "matcost as (\r\n" +
                "SELECT \r\n" +
                "	toplamsatislar.ProductName,\r\n" +
                "	SUM(Bom.Quantity * toplamsatislar.Quantity * mtr.avgprice) MaterialCost\r\n" +
                "FROM toplamsatislar \r\n" +
                "JOIN Bom oN Bom.ProductName = toplamsatislar.ProductName\r\n" +
                "left JOIN mtr ON mtr.MaterialName = Bom.MaterialName\r\n" +
                "group by toplamsatislar.ProductName\r\n" +
                ")\r\n" +

                "INSERT INTO Production (ProductName,Quantity,Price,Branch,Department,Date)\r\n" +

                "SELECT \r\n" +
                "	matcost.ProductName,\r\n" +
                "	toplamsatislar.Quantity,\r\n" +
                "    MaterialCost/toplamsatislar.Quantity Price,\r\n" +
                "    @par3,\r\n" +
                "    @par4,\r\n" +
                "    @par1\r\n" +
                "FROM matcost\r\n" +
                "JOIN toplamsatislar on toplamsatislar.ProductName = matcost.ProductName";

            DateTime s = workingDate;
            DateTime e = workingDate.Date.Add(new TimeSpan(23, 59, 59));

            // Deleting the day's rows for this branch and department first lets a rerun replace
            // the results instead of adding duplicates.
            DataService.get().executeSql("delete from Production \r\n"+
                "where \r\n"+
                "Date >=@par1 and \r\n"+
                "Date <=@par2 and\r\n"+
                "Branch=@par3 and\r\n"+
                "Department=@par4",s,e,BranchManager.getSingleBranch(), BranchManager.getSingleDeparment());

            // Here @par3 and @par4 are branch and department and @par5 is the options flag, an
            // order different from the other sales queries in this class.
            DataService.get().executeSql(sql,s,e,BranchManager.getSingleBranch(), BranchManager.getSingleDeparment(),FeatureManager.getInstance().isOptionsAsProduct() ? 1 : 0);

        }

        /// <summary>
        /// Recomputes the unit cost of every outgoing MaterialTransaction row (any type other than
        /// 1) for the current branch and department, across all dates. The cost is the weighted
        /// price of the incoming rows that row consumes in first-in-first-out order.
        /// </summary>
        public static void updateFifoCostsForMaterialUsage()
        {

            // har orders each material's rows by Date, with incoming rows (type 1) before outgoing
            // ones on the same Date, then by Id, so stock received on a day can cover that day's
            // use. Incoming rows priced under 0.001 are dropped and count as no stock. yuruyenalis
            // adds each receipt's running incoming total. yuruyensatis pairs every outgoing row
            // with each earlier receipt, where bu_satis_oncesi_envanter is that running total
            // minus all earlier outgoing quantity. The final filter keeps receipts not yet used up
            // whose earlier stock cannot cover the whole outgoing quantity.
            string sql = @"
 WITH 

har AS (
	SELECT
		Id IND,
		MaterialName AS stok,
		--ROW_NUMBER() OVER(ORDER BY Date,Id ASC) AS tarih, --aşağıdakı kod eklendi
		ROW_NUMBER() OVER(ORDER BY Date, CASE WHEN TransactionType=1 THEN 0 ELSE 1 END, Id ASC) as tarih,
        CASE WHEN TransactionType=1 THEN Quantity ELSE 0.0 END as giren,
		CASE WHEN TransactionType=1 THEN 0.0 ELSE Quantity END as cikan,
		Price AS fiyat,
		0 as iade
	FROM MaterialTransaction
	WHERE (not (TransactionType = 1 AND ISNULL(price,0.0) < 0.001)) and Branch=@par1 and Department=@par2
),

 yuruyenalis AS (
	SELECT   
		S.stok,
		S.tarih,
		S.giren miktar,
		CASE WHEN iade = 1 THEN (
		 /*==== iade gelenin fiyatini onceki ilk giristen al ======*/
		SELECT TOP 1
			fiyat 
		FROM    har AS S2
		WHERE   
			S.stok = S2.stok AND 
			S2.giren <> 0  AND 
			S2.tarih < S.tarih
		ORDER BY tarih DESC)
		ELSE 
			S.fiyat
		END fiyat,
		A.yuruyen_giris
	FROM har AS S
	
	CROSS APPLY (
    SELECT
		SUM(giren) yuruyen_giris
	FROM har S1
	WHERE     
		S.stok = S1.stok AND 
		S1.tarih <= s.tarih AND 
		S1.giren<>0 ) A

WHERE
	S.giren<>0),

yuruyensatis AS (
SELECT
	IND,
	C.stok,
	C.tarih,
	C.cikan miktar,
	alislar.tarih alis_tarihi,
	alislar.miktar alis_miktari,
	alislar.fiyat alis_fiyati,
	alislar.yuruyen_giris + ISNULL(bu_satis_oncesi_toplam_cikis, 0) bu_satis_oncesi_envanter
FROM har C

/*====== Bu satistan onceki toplam satisi bulalim======*/
CROSS APPLY ( 
    SELECT    
		SUM(0 - cikan) bu_satis_oncesi_toplam_cikis
	FROM  har AS S1 
    WHERE 
		S1.cikan >0  AND 
		S1.stok = C.stok AND 
		S1.tarih < C.tarih
) B

/*======= Bu satistan onceki tum girisleri bulalim ====*/
CROSS APPLY ( 
    SELECT    
		miktar,         
		fiyat,         
		yuruyen_giris,
		tarih
	FROM yuruyenalis AS S
	WHERE 
		S.stok = C.stok AND 
		S.tarih < C.tarih 
) alislar
                
WHERE    C.cikan>0
),

satislar_karsilik_alislarla_birlikte as (


SELECT  
	IND,
	tarih,
	stok,
	miktar satis_miktari,
	alis_fiyati,
	alis_tarihi,
	bu_satis_oncesi_envanter,
	alis_miktari,
	CASE WHEN bu_satis_oncesi_envanter <= miktar THEN 
		CASE WHEN bu_satis_oncesi_envanter <= alis_miktari THEN bu_satis_oncesi_envanter ELSE alis_miktari END
	ELSE 
		CASE WHEN bu_satis_oncesi_envanter > miktar THEN
						CASE 
							WHEN bu_satis_oncesi_envanter - alis_miktari >= miktar THEN 0.0
                            WHEN bu_satis_oncesi_envanter <= alis_miktari THEN miktar
							ELSE miktar - ( bu_satis_oncesi_envanter - alis_miktari )
						END
		END
	END
	alistan_kullanilan_miktar,
	CASE WHEN bu_satis_oncesi_envanter <= miktar
                      THEN CASE WHEN bu_satis_oncesi_envanter <= alis_miktari
                                THEN bu_satis_oncesi_envanter
                                ELSE alis_miktari
                           END
                      ELSE CASE WHEN bu_satis_oncesi_envanter > miktar
                                THEN CASE WHEN bu_satis_oncesi_envanter
                                               - alis_miktari >= miktar
                                          THEN CONVERT(INT, 0)
                                          WHEN bu_satis_oncesi_envanter <= alis_miktari
                                          THEN miktar
                                          ELSE miktar
                                               - ( bu_satis_oncesi_envanter
                                                   - alis_miktari )
                                     END
                           END
                 END
	satilan_miktar
     FROM    yuruyensatis

)

UPDATE MaterialTransaction SET Price = birim_maliyet FROM

(
SELECT  
	IND,
	--tarih,
	--stok,
	--sum(alis_fiyati * alistan_kullanilan_miktar) maliyet,
	--sum(satilan_miktar) satilan,
	sum(alis_fiyati * alistan_kullanilan_miktar) / sum(satilan_miktar) birim_maliyet
FROM satislar_karsilik_alislarla_birlikte


WHERE
	bu_satis_oncesi_envanter > 0 AND --elde en azindan bir tane urun olacak ki satis maliyetini etkilesin
	bu_satis_oncesi_envanter - alis_miktari <= satis_miktari --alislari bu satisi kurtaracak kadar olacak sekilde filitrele.

GROUP BY 
	IND,tarih,stok
) v


where v.IND = MaterialTransaction.Id ;

";

            // Worked example: receipts of 10 at 2 then 10 at 3 (running totals 10 and 20), 5
            // already used, 8 used now. First receipt: 10-5=5 left, all 5 used. Second receipt:
            // 20-5=15 left, 8-(15-10)=3 used. Unit cost is (5*2+3*3)/(5+3) = 2.375. A third
            // receipt with running total 30 has 25-10=15 > 8 and is filtered out. Outgoing rows
            // with no earlier receipt are not updated. @par1 and @par2 are branch and department.
            DataService.get().executeSql(sql, 
                BranchManager.getSingleBranch(),
            BranchManager.getSingleDeparment());
        }

        /// <summary>
        /// Replaces the day's consumption rows. Each material's quantity needed by that day's sales
        /// through Bom is inserted into MaterialTransaction as TransactionType 0, dated workingDate
        /// and with no Price, which updateFifoCostsForMaterialUsage can later fill.
        /// </summary>
        public static void insertIntoFinalMaterialUse(DateTime workingDate)
        {

            // Uses the same sales and Bom chain as getRequirementListForSalesSql, with the options
            // flag at @par3 and branch and department at @par4 and @par5.
            string sql = BranchManager.getFullCTEs() + ",\r\n" +

                "pb as (select * from BillWithHeaderx bwx where bwx.Date>=@par1 AND bwx.Date <= @par2),\r\n"+

                "base as (\r\n"+
                "SELECT\r\n"+
                "	PaidBill.Date,\r\n"+
                "	PaidBill.Quantity,\r\n"+
                "	LTRIM(RTRIM(split.s)) AS Opt\r\n"+
                "FROM\r\n"+
                "	pb PaidBill\r\n"+
                "CROSS APPLY\r\n"+
                "	dbo.SplitString(',',PaidBill.Options)  as split\r\n"+
                "WHERE\r\n"+
                "	ISNULL(PaidBill.Options,'')<>''\r\n"+
                "),\r\n"+

                "base_with_optqty as (\r\n"+
                "SELECT\r\n"+
                "	base.Date,\r\n"+
                "	base.Quantity,\r\n"+
                "	CASE\r\n"+
                "		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN\r\n"+
                "		SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)\r\n"+
                "	ELSE\r\n"+
                "		'1'\r\n"+
                "	END AS OptQty,\r\n"+

                "	CASE\r\n"+
                "		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN\r\n"+
                "		SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)\r\n"+
                "	ELSE\r\n"+
                "		base.Opt\r\n"+
                "	END AS Opt\r\n"+
                "FROM\r\n"+
                "	base),\r\n"+

                "satislar as (\r\n"+
                "SELECT\r\n"+
                "	Date,\r\n"+
                "	Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,\r\n"+
                "	Opt as ProductName\r\n"+
                "from\r\n"+
                "	base_with_optqty where 1 = @par3\r\n"+
                "UNION ALL\r\n"+
                "SELECT\r\n"+
                "	Date,\r\n"+
                "	Quantity,\r\n"+
                "	ProductName\r\n"+
                "FROM\r\n"+
                "	pb PaidBill\r\n"+
                "),\r\n"+

                "birlitkestislar as (\r\n"+

                "SELECT\r\n"+
                "	satislar.ProductName,\r\n"+
                "	SUM(satislar.Quantity) AS Quantity\r\n"+
                "FROM\r\n"+
                "	satislar\r\n"+
                "GROUP BY satislar.ProductName\r\n"+

                "),\r\n"+

                "tuketim as (\r\n" +
                "SELECT\r\n" +
                "	bOM.MaterialName,\r\n"+
                "	SUM(satislar.Quantity * Bom.Quantity) Quantity\r\n" +
                "FROM\r\n" +
                "	birlitkestislar satislar\r\n" +
                "JOIN Bom ON Bom.ProductName = satislar.ProductName\r\n" +

                "GROUP BY Bom.MaterialName)\r\n" +


                "insert into MaterialTransaction (TransactionType,Branch,Department,MaterialName,Quantity, Date) \r\n"+
                "SELECT 0,@par4,@par5,MaterialName,Quantity,@par1 FROM tuketim";

            DateTime s = workingDate;
            DateTime e = workingDate.Date.Add(new TimeSpan(23, 59, 59));

            // Existing rows of the Production transaction type for this day, branch and department
            // are removed first, so reruns do not double the consumption.
            DataService.get().deleteMaterialTransactions(s, Convert.ToInt32(MaterialModel.MaterialTransactionTypes.Production), BranchManager.getSingleBranch(), BranchManager.getSingleDeparment());
            DataService.get().executeSql(sql, s,e,FeatureManager.getInstance().isOptionsAsProduct() ? 1 : 0,BranchManager.getSingleBranch(),BranchManager.getSingleDeparment());

        }

        /// <summary>
        /// Returns a per-material stock check for one day, taking bills by PaymentTime. Production
        /// is consumption from sales through Bom; Losses (type 2) and Procurements (type 1) come
        /// from that day's transactions. PreviousInventory covers all rows before the start, and
        /// Inventory is previous plus procurements minus losses minus production, e.g. 20 + 10 - 2
        /// - 12 = 16. Only materials used by a product sold in the period appear.
        /// </summary>
        public static DataTable getFinalMaterialUseConfirmation(DateTime workingDate)
        {

            // PrevInv subtracts types 0 and 2 and adds every other type. Losses, Procurement and
            // PrevInv each hold one row per material, repeated on every joined Bom row, so MAX
            // reads that value once while SUM adds up consumption across products.
            string sql = BranchManager.getFullCTEs() + ",\r\n" +

                "pb as (select * from PaidBillx PaidBill where PaidBill.PaymentTime >= @par1 AND PaidBill.PaymentTime <= @par2),\r\n" +
                "mtr as (select * from MaterialTransaction where Branch=@par4 and Department=@par5 and Date >= @par1 AND Date <= @par2),\r\n"+

                "base as (\r\n" +
                "SELECT\r\n" +
                "	PaidBill.PaymentTime,\r\n" +
                "	PaidBill.Quantity,\r\n" +
                "	LTRIM(RTRIM(split.s)) AS Opt\r\n" +
                "FROM\r\n" +
                "	pb PaidBill\r\n" +
                "CROSS APPLY\r\n" +
                "	dbo.SplitString(',',PaidBill.Options)  as split\r\n" +
                "WHERE\r\n" +
                "	ISNULL(PaidBill.Options,'')<>''\r\n" +
                "),\r\n" +

                "base_with_optqty as (\r\n" +
                "SELECT\r\n" +
                "	base.PaymentTime,\r\n" +
                "	base.Quantity,\r\n" +
                "	CASE\r\n" +
                "		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN\r\n" +
                "		SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)\r\n" +
                "	ELSE\r\n" +
                "		'1'\r\n" +
                "	END AS OptQty,\r\n" +

                "	CASE\r\n" +
                "		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN\r\n" +
                "		SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)\r\n" +
                "	ELSE\r\n" +
                "		base.Opt\r\n" +
                "	END AS Opt\r\n" +
                "FROM\r\n" +
                "	base),\r\n" +

                "satislar as (\r\n" +
                "SELECT\r\n" +
                "	PaymentTime,\r\n" +
                "	Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,\r\n" +
                "	Opt as ProductName\r\n" +
                "from\r\n" +
                "	base_with_optqty where 1=@par3\r\n" +
                "UNION ALL\r\n" +
                "SELECT\r\n" +
                "	PaymentTime,\r\n" +
                "	Quantity,\r\n" +
                "	ProductName\r\n" +
                "FROM\r\n" +
                "	pb PaidBill\r\n" +
                "),\r\n" +

                "birlitkestislar as (\r\n" +

                "SELECT\r\n" +
                "	satislar.ProductName,\r\n" +
                "	SUM(satislar.Quantity) AS Quantity\r\n" +
                "FROM\r\n" +
                "	satislar\r\n" +
                "GROUP BY satislar.ProductName\r\n" +

                "),\r\n" +

                "Procurement as (\r\n" +
                "SELECT\r\n" +
                "	MaterialName,\r\n" +
                "	sum(Quantity) Quantity\r\n" +
                "FROM mtr\r\n" +
                "WHERE TransactionType=1\r\n" +
                "GROUP BY MaterialName\r\n" +
                "),\r\n" +

                "Losses as (\r\n" +
                "SELECT\r\n" +
                "	MaterialName,\r\n" +
                "	sum(Quantity) Quantity\r\n" +
                "FROM mtr\r\n" +
                "WHERE TransactionType=2\r\n" +
                "GROUP BY MaterialName\r\n" +
                "),\r\n" +

                "PrevInv as (\r\n" +
                "SELECT\r\n" +
                "	MaterialName,\r\n" +
                "	sum(case when TransactionType = 0 or TransactionType = 2 then Quantity * -1 else Quantity END) Quantity\r\n" +
                "FROM MaterialTransaction\r\n" +
                "WHERE Branch=@par4 and Department=@par5 and Date < @par1 \r\n" +
                "GROUP BY MaterialName\r\n" +
                ")\r\n" +

                "SELECT\r\n" +
                "	bOM.MaterialName,\r\n" +
                "	SUM(satislar.Quantity * Bom.Quantity) Production,\r\n" +
                "	isnull(MAX(Losses.Quantity),0) Losses,\r\n" +
                "	isnull(MAX(Procurement.Quantity),0) Procurements,\r\n" +
                "	isnull(MAX(PrevInv.Quantity),0) PreviousInventory,\r\n" +
                "	isnull(MAX(PrevInv.Quantity),0) + isnull(MAX(Procurement.Quantity),0) - isnull(MAX(Losses.Quantity),0) - SUM(satislar.Quantity * Bom.Quantity) Inventory\r\n" +
                "FROM\r\n" +
                "	birlitkestislar satislar\r\n" +
                "JOIN Bom ON Bom.ProductName = satislar.ProductName\r\n" +
                "LEFT JOIN Losses on\r\n" +
                "	Losses.MaterialName = bom.MaterialName\r\n" +
                "LEFT JOIN Procurement on\r\n" +
                "	Procurement.MaterialName = bom.MaterialName\r\n" +
                "LEFT JOIN PrevInv on\r\n" +
                "	PrevInv.MaterialName = bOM.MaterialName\r\n" +

                "GROUP BY Bom.MaterialName";


            DateTime s = workingDate;
            DateTime e = workingDate.Date.Add(new TimeSpan(23, 59, 59));


            // Parameters in order: start, end, options flag, branch, department.
            return DataService.get().getDataTableDirectly(sql, s, e,FeatureManager.getInstance().isOptionsAsProduct() ? 1 : 0,BranchManager.getSingleBranch(),BranchManager.getSingleDeparment());


        }

        /// <summary>
        /// Books the given requirement, procurement and loss data as material transactions for
        /// dateTime through MaterialModel, skipping any argument that is null.
        /// </summary>
        public void processSales(DataSet productionReqirements, Procurements p, Losses l, DateTime dateTime) {
            

            if (productionReqirements != null)
            {

                // Production transactions already stored for dateTime.Date are deleted first, so
                // the requirements replace them.
                DataService.get().deleteMaterialTransactions(dateTime.Date, Convert.ToInt32(MaterialModel.MaterialTransactionTypes.Production),dortarel.BranchManager.getSingleBranch(), BranchManager.getSingleDeparment());
                // SetAdded works only on rows in the Unchanged state, so AcceptChanges first
                // commits pending edits and drops rows marked Deleted. Every remaining row of the
                // first table is then marked Added, so the whole table is handed over as new rows.
                productionReqirements.AcceptChanges();
                foreach (DataRow r in productionReqirements.Tables[0].Rows) {
                    r.SetAdded();
                }

                MaterialModel.getInstance().transaction(productionReqirements,
                MaterialModel.MaterialTransactionTypes.Production, dateTime);
            }

            // Procurements and losses are passed straight through, with no prior deletion and no
            // row-state changes.
            if (p!=null)
            MaterialModel.getInstance().transaction(p, MaterialModel.MaterialTransactionTypes.Procurement, dateTime);

            if(l!=null)
            MaterialModel.getInstance().transaction(l, MaterialModel.MaterialTransactionTypes.Losses, dateTime);
        }

    }
}
