/*
 * Returns product quantities for production. Either sold quantities in a date range are summed per
 * product name and id, or the whole catalog is listed with zero quantities. Both paths add the
 * same flags per product: HasBom, HasOptions, HasEqu, the equivalent product name, and the group,
 * which defaults to 'z' and drives the sort order. The options-as-product feature decides whether
 * selected options count as products of their own in both paths.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using dortarel;
using dortarel.server;
using lordetra.Model;
using lordetra.Data;
using Newtonsoft.Json;
using System.Windows.Forms;
namespace lordetra.Production {
	public class SalesBasedProductionList  {
        public SalesBasedProductionList() {

        }
        /// <summary>
        /// When listAllProduct is true, start and end are ignored and the zero-quantity catalog is
        /// returned.
        /// </summary>
        public DataSet getSummarySalesBetween(DateTime start,DateTime end,bool listAllProduct) {
            if (listAllProduct) {
                return getAllProducts();
            } else {
                // The query begins with a comma because it extends the CTEs from
                // BranchManager.getFullCTEs. pb keeps bill rows dated from @par1 to @par2
                // inclusive. base splits each row's comma-separated Options into trimmed entries.
                // An entry such as "2xSauce" parses to quantity 2 and name "Sauce". Entries
                // without a numeric prefix before 'x' count as quantity 1 with the whole text as
                // the name. Option rows are multiplied by the bill quantity, so bill quantity 3
                // gives Sauce 6, and they keep the parent line's ProductId.
                string query = BranchManager.getFullCTEs() + @",
pb as (select * from BillWithHeaderx bwh where bwh.Date>=@par1 AND bwh.Date <= @par2),

base as (
SELECT
	PaidBill.Date,
	PaidBill.Quantity,
	LTRIM(RTRIM(split.s)) AS Opt,
    PaidBill.ProductId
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
    base.ProductId as OptId,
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
	Opt as ProductName,
    OptId as ProductId
from
	base_with_optqty where 1=@par3
UNION ALL
SELECT
	Date,
	Quantity,
	ProductName,
    ProductId
FROM
	pb PaidBill
),

birlitkestislar as (

SELECT
	satislar.ProductName,
    satislar.ProductId,
	SUM(satislar.Quantity) AS Quantity
FROM
	satislar
GROUP BY satislar.ProductName,satislar.ProductId

)

SELECT
	satislar.ProductName,
	satislar.Quantity,
    satislar.ProductId,
	ISNULL(Product.HasBom,0) as HasBom,   
    ISNULL(Product.HasOptions,0) as HasOptions,    
     ISNULL(    
    (SELECT TOP 1  '1' FROM ProductEqu WHERE ProductEqu.ProductName=
		Product.ProductName),ISNULL(    
    (SELECT TOP 1  '1' FROM OptionsEqu WHERE OptionsEqu.ProductName=
		Product.ProductName),'0')) as HasEqu,
     ISNULL(    
    (SELECT TOP 1  EquProductName FROM ProductEqu WHERE ProductEqu.ProductName=
		Product.ProductName),ISNULL(    
    (SELECT TOP 1  EquProduct FROM OptionsEqu WHERE OptionsEqu.ProductName=
		Product.ProductName),'0')) as EquProductName,
    ISNULL(Product.ProductGroup,'z') ProductGroup
FROM
	birlitkestislar satislar
LEFT JOIN Product ON
	Product.ProductName = satislar.ProductName

ORDER BY ISNULL(Product.ProductGroup,'z')

";


                // start, end and the feature flag fill @par1, @par2 and @par3. With the flag at 0,
                // the "1=@par3" filter drops all option rows and only bill lines are summed.
                return DataService.get().getDataSet(
                    query,
                    null,
                    start,end, FeatureManager.getInstance().isOptionsAsProduct() ? 1 :0
                    
                    );
            }
        }
        /// <summary>
        /// Lists every product with quantity 0 and the same flag columns as the sales query. Each
        /// product is expanded into one row per Choice1/Choice2 combination, with the names joined
        /// by dots.
        /// </summary>
        private DataSet getAllProducts() {

            // The ESCAPE clause makes "\[" a literal bracket, so names containing the text "[R]"
            // are excluded.
            string productQuery = @"SELECT
	ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'') ProductName,Product.Id as ProductId,
	CAST(0.0 as decimal(28,2)) as Quantity,
	ISNULL(Product.HasBom,0) as HasBom,
    ISNULL(Product.HasOptions,0) as HasOptions,
    ISNULL(    
    (SELECT TOP 1  '1' FROM ProductEqu WHERE ProductEqu.ProductName=
		Product.ProductName),ISNULL(    
    (SELECT TOP 1  '1' FROM OptionsEqu WHERE OptionsEqu.ProductName=
		Product.ProductName),'0')) as HasEqu,
     ISNULL(    
    (SELECT TOP 1  EquProductName FROM ProductEqu WHERE ProductEqu.ProductName=
		Product.ProductName),ISNULL(    
    (SELECT TOP 1  EquProduct FROM OptionsEqu WHERE OptionsEqu.ProductName=
		Product.ProductName),'0')) as EquProductName,
    ISNULL(Product.ProductGroup,'z') ProductGroup
FROM Product
LEFT JOIN Choice1 ON
	Choice1.ProductId = Product.Id
LEFT JOIN Choice2 ON
	Choice2.ProductId = Product.Id AND
	Choice2.Choice1Id=Choice1.Id
WHERE  ProductName NOT LIKE '%\[R]%' ESCAPE '\'
ORDER BY ProductName + COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'')";


            // This variant also lists each Options row as a product. Its HasBom and HasOptions
            // come from Bom and BomOptions, and its group is empty. UNION drops duplicate rows
            // across both halves before the final sort by name.
            string allProductsIso = @"
SELECT
	ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'') ProductName,Product.Id as ProductId,
	CAST(0.0 as decimal(28,2)) as Quantity,
	ISNULL(Product.HasBom,0) as HasBom,
    ISNULL(Product.HasOptions,0) as HasOptions,
     ISNULL(    
    (SELECT TOP 1  '1' FROM ProductEqu WHERE ProductEqu.ProductName=
		Product.ProductName),ISNULL(    
    (SELECT TOP 1  '1' FROM OptionsEqu WHERE OptionsEqu.ProductName=
		Product.ProductName),'0')) as HasEqu,
     ISNULL(    
    (SELECT TOP 1  EquProductName FROM ProductEqu WHERE ProductEqu.ProductName=
		Product.ProductName),ISNULL(    
    (SELECT TOP 1  EquProduct FROM OptionsEqu WHERE OptionsEqu.ProductName=
		Product.ProductName),'0')) as EquProductName,
    ISNULL(Product.ProductGroup,'z') ProductGroup
FROM Product
LEFT JOIN Choice1 ON
	Choice1.ProductId = Product.Id
LEFT JOIN Choice2 ON
	Choice2.ProductId = Product.Id AND
	Choice2.Choice1Id=Choice1.Id
WHERE ProductName NOT LIKE '%\[R]%' ESCAPE '\'

UNION

SELECT
Name ProductName,ProductId,
	CAST(0.0 as decimal(28,2)) as Quantity,
	ISNULL(
	(SELECT TOP 1  '1' FROM Bom WHERE Bom.ProductName=Name),'0') as HasBom,
    ISNULL(
    (SELECT TOP 1  '1' FROM BomOptions WHERE BomOptions.ProductName=Name),'0') as HasOptions,
    '0' HasEqu,
    ' ' EquProductName,
    '' ProductGroup
FROM Options

ORDER BY ProductName
";

            SqlData sd = DataService.get();
            return sd.getDataSet(                
                FeatureManager.getInstance().isOptionsAsProduct() ?allProductsIso:productQuery                
                , null);

        }
    }
}
