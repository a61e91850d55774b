/*
 * Turns the production output headers for one branch and date range into a single VegaBelgeWrapper
 * header with stock lines, then records each source id in the integration table.
 * SendOutputProduction expands each item through its recipe rows and, when the item has options,
 * through option recipes. The options are matched either against a platform order Json, chosen by
 * tracking-number prefix, or against the item's own '|'-separated option text. Recipe rows with a
 * negative quantity are set aside and passed with the same header to SendInputProductionBomOptions
 * after the wrapper saves, and the whole run holds myLock.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using lordetra.Data;
using dortarel;
using Vega.Belge.Wrapper;
using System.Windows.Forms;
using lordetra.Production.Utility;
using System.Data;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Returns one message for each integration record written. The list is empty when no
        /// header falls in range, when no line reaches the wrapper, or when a step throws before
        /// any insert, because the catch below swallows the exception. bCon and dbName go to every
        /// header, id, date and phone-order query, and dbName also goes to InsertIntegrationData.
        /// endTimeOfDay is only passed on to SendInputProductionBomOptions. hataMsjVer only chooses
        /// between a message box and the log file on failure.
        /// </summary>
        private List<string> SendOutputProduction(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay, bool hataMsjVer)
        {
            String donem = "D" + branchItem.Donem.IND.ToString().PadLeft(4, '0');
            // All of the work runs under myLock, including the wrapper's lifetime, the integration
            // inserts and the return. Two calls that take the same lock object therefore never
            // build documents at once. The lock is released on return, or when an exception leaves
            // the block, because lock expands to try/finally.
            lock (myLock)
            {
                // These are passed to InsertIntegrationData as the table and key column names
                // under which each source id is recorded. The saved result and URETIMCIKIS are
                // passed with them.
                String entityTapeTable = "ProductionOutput";
                String primaryKey = "Id";
                List<String> returnList = new List<String>();
                // This flag turns true whenever a line goes to the wrapper through SatirEkle.
                // After the loop it decides whether BelgeKaydet, the integration inserts and the
                // hand-off of the set-aside lines run at all. Lines that only go into the options
                // list never set it, so a run whose recipe rows are all negative saves nothing and
                // forwards nothing.
                Boolean stokKoduEx = false;
                // This list collects lines built from recipe-option rows whose Quantity is
                // negative; none of them is passed to this wrapper. Every Add below is followed by
                // an increment of optioncount, so the counter always equals the list's Count. The
                // counter is the only test made before the list is forwarded.
                List<VegaBelgeHareket> options = new List<VegaBelgeHareket>();
                Int32 optioncount = 0;
                // One wrapper serves the whole run: the header and every line from every item go
                // into it. It is disposed when the using block ends, after BelgeKaydet and the
                // forwarding call have run. Its connection string and prefixes come from the
                // conStr field and the user settings, not from bCon.
                using (VegaBelgeWrapper vbw = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                {

                    // The headers are filtered again in memory by calendar date only. For example,
                    // with endDate at 10 March 14:00, a header dated 10 March 23:59 is kept,
                    // because both sides are cut to midnight, while one dated 11 March 00:00 is
                    // dropped. The list is materialized so that it can be counted, looped over and
                    // read again after the loop.
                    List<EntProductionOutput> productitem = GetProductionOutputHeaderList(bCon, startDate, endDate, branchItem, dbName).Where(x => x.Date.Date <= endDate.Date).ToList();

                    // With no headers, BelgeEkle is never called, nothing is saved and the empty
                    // list is returned.
                    if (productitem.Count() > 0)
                    {
                        // One try covers building, saving and the integration inserts. A parse
                        // failure, a missing column, an index out of range or a Json error
                        // anywhere ends the whole run in the catch. If that happens inside the
                        // item loop, BelgeKaydet is never reached, so no line of the run is saved.
                        try
                        {
                            // A single header is built for the whole run. It is dated by startDate
                            // rather than by any item, CariNo is 0, and the branch's store is used
                            // as both DepoNo and HareketDeposu. The branch and case names go into
                            // the first two special codes. Each line carries its own item's date
                            // in Tarih.
                            VegaBelgeBaslik baslik = new VegaBelgeBaslik();
                            baslik.CariNo = 0;
                            {
                                baslik.BelgeAlSat = VegaBelgeHareketTipi.Cikis;
                                baslik.Izahat = URETIMCIKIS;
                                baslik.DepoNo = branchItem.Store.IND;
                                baslik.Tarih = startDate.Date;
                                {
                                    baslik.OzelKod1 = branchItem.Branch.SUBEADI; baslik.OzelKod2 = branchItem.Case.KASAADI;
                                    baslik.BelgeAlSat = VegaBelgeHareketTipi.Cikis;
                                    baslik.KdvDahil = 0; baslik.HareketDeposu = branchItem.Store.IND;
                                    baslik.OzelKod5 = "SEFIM";
                                };
                            }
                            // The header is registered before the item loop, so every SatirEkle
                            // below comes after it. The same baslik object is passed later to
                            // SendInputProductionBomOptions together with the set-aside lines.
                            vbw.BelgeEkle(baslik);
                            stokKoduEx = false;
                            // Each item is expanded in two stages: first its own recipe, then its
                            // options. The item object serves as scratch space, so its Quantity,
                            // MaterialName, StokId, StokKodu, BirimEX and ProductName are
                            // overwritten while it is processed and keep the last values written.
                            foreach (EntProductionOutput item in productitem)
                            {

                                // The option names and counts are reset only here, once per item.
                                // Within one item they carry over from one platform option to the
                                // next unless overwritten. The recipe-option filters below read
                                // whatever values they hold at that moment.
                                string options1 = "";
                                string options2 = "";
                                string options3 = "";
                                int secenek1no = 0;
                                int secenek2no = 0;
                                int secenek3no = 0;
                                // productName keeps the name as recorded on the header. Platform
                                // order products are matched against this value, while
                                // item.ProductName may be replaced just below by the equivalent
                                // product's name.
                                String productName = item.ProductName;
                                // Both lookups use the recorded name. ds holds the option
                                // mappings, rows that carry an Options name, an EquProduct and a
                                // Miktar. Its first table is read later without a null check, so
                                // the lookup must return a DataSet with at least one table.
                                EquProduct equProduct = sefim.getEquProductByName(item.ProductName);
                                DataSet ds = sefim.getOptionEqu(item.ProductName);
                                DataSet dsMalzemeIlave = null;
                                // The original item quantity is saved here because item.Quantity
                                // is overwritten with each recipe row's computed amount. Every
                                // later amount is computed from this saved value and never from
                                // the overwritten field, so rows do not compound.
                                Decimal quantity = item.Quantity;
                                Decimal carpan = 1;
                                // An equivalent product supplies the multiplier and replaces the
                                // name used by every recipe and recipe-option lookup that follows
                                // for this item. For example, an equivalent with Multiplier 2
                                // doubles each line built from the item's own recipe.
                                if (equProduct != null)
                                {
                                    carpan = equProduct.Multiplier;
                                    item.ProductName = equProduct.EquProductName;
                                }
                                // A multiplier of zero, whether it came from the equivalent or was
                                // never changed, is treated as 1, so the recipe lines keep their
                                // amounts. A negative multiplier is kept as it is.
                                if (carpan == 0)
                                    carpan = 1;
                                // The item's own recipe is read by the name that may have been
                                // replaced. A null result or an empty first table adds no lines;
                                // otherwise each row becomes one line.
                                dsMalzemeIlave = sefim.getBomCikis(item.ProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                if (dsMalzemeIlave != null && dsMalzemeIlave.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow drm in dsMalzemeIlave.Tables[0].Rows)
                                    {

                                        // A row's Quantity is per unit of product. For example, 3
                                        // items with a row Quantity of 0.2 give item.Quantity 0.6,
                                        // and with a multiplier of 2 the line's Miktar becomes
                                        // 1.2. Decimal.Parse and int.Parse use the current
                                        // culture, so the stored values must match its number
                                        // format.
                                        item.Quantity = quantity * Decimal.Parse(drm["Quantity"].ToString());
                                        item.MaterialName = drm["MaterialName"].ToString();
                                        item.StokId = int.Parse(drm["StokId"].ToString());
                                        item.StokKodu = (drm["MaterialKod"].ToString());
                                        item.BirimEX = int.Parse(drm["StokBirimId"].ToString());

                                        if (!String.IsNullOrEmpty(item.MaterialName))
                                        {
                                            // SaveOrGetProductMaliyet returns a ';'-separated
                                            // string, and only its third field is used, as the
                                            // line's Fiyat. A result with fewer than three fields,
                                            // or a third field that is not a number, throws and
                                            // ends the run in the catch.
                                            String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                            String[] theProductList = theProduct.Split(';');

                                            if (!String.IsNullOrEmpty(item.MaterialName))
                                            {
                                                VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                {
                                                    hareket.StokNo = item.StokId;
                                                    hareket.BirimNo = item.BirimEX;
                                                    hareket.DepoNo = branchItem.Store.IND;
                                                    // The item multiplier applies only to lines from the
                                                    // item's own recipe. For example, item.Quantity 0.6
                                                    // with carpan 2 gives a Miktar of 1.2.
                                                    hareket.Miktar = Convert.ToDecimal(item.Quantity) * carpan;
                                                    // BirimMiktar comes from the recipe row's CARPAN
                                                    // column. It is separate from the carpan variable
                                                    // that scales Miktar.
                                                    hareket.BirimMiktar = Convert.ToDecimal(drm["CARPAN"].ToString());
                                                    hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                    hareket.Tarih = item.Date;
                                                    hareket.MalinCinsi = item.MaterialName;
                                                    hareket.StokKodu = item.StokKodu;
                                                    hareket.BirimNo = item.BirimEX;
                                                };
                                                // After the line is passed on, the flag enables
                                                // saving and MaterialName is cleared. The next row
                                                // sets MaterialName again before it is read.
                                                vbw.SatirEkle(hareket);
                                                stokKoduEx = true;
                                                item.MaterialName = "";
                                            }
                                        }
                                    }
                                }
                                // This name stays empty unless an option name is found in ds. In
                                // the text-option path, an empty value after the lookup sends that
                                // option to its own recipe instead.
                                String equProductName = "";
                                if (!String.IsNullOrEmpty(item.Options))
                                {
                                    // The split pieces are used only when no single phone-order
                                    // row is found. The platform branches read their option names
                                    // from the order Json instead.
                                    String[] optionslist = item.Options.Split('|');
                                    // The phone order is looked up by the header id. Exactly one
                                    // row selects the Json path; no row, several rows or a null
                                    // table fall back to parsing the option text.
                                    DataTable theInput = GetPhoneOrderJson(bCon, item.HeaderId);
                                    if (theInput != null && theInput.Rows.Count == 1)
                                    {
                                        // The tracking number picks the Json shape. IndexOf above
                                        // -1 means that the prefix appears anywhere in the value,
                                        // and the tests run in order, so the first prefix found
                                        // wins. A value containing none of the three prefixes is
                                        // read with the YemeksepetiOrder types.
                                        if (theInput.Rows[0]["TrackingNumber"].ToString().IndexOf("ty_") > -1)
                                        {
                                            TrendyolOrder.Package pac = Newtonsoft.Json.JsonConvert.DeserializeObject<TrendyolOrder.Package>(theInput.Rows[0]["Json"].ToString());
                                            foreach (TrendyolOrder.Product product in pac.lines)
                                            {

                                            }
                                        }
                                        else
                                            if (theInput.Rows[0]["TrackingNumber"].ToString().IndexOf("gt_") > -1)
                                        {
                                            // The Getir Json wraps the order in foodOrder. A null
                                            // wrapper, product list or option-category list throws
                                            // when it is dereferenced or looped over, and ends the
                                            // run in the catch.
                                            GetirOrder.FoodOrder pac1 = Newtonsoft.Json.JsonConvert.DeserializeObject<GetirOrder.FoodOrder>(theInput.Rows[0]["Json"].ToString());
                                            GetirOrder._GetirOrder pac = pac1.foodOrder;
                                            foreach (GetirOrder.Product product in pac.products)
                                            {
                                                // Only platform products whose Turkish name equals
                                                // the item's product name as recorded are used.
                                                if (product.name.tr == productName)
                                                {
                                                    // Every option category of a matching product is
                                                    // walked. sno and chief start at zero for each
                                                    // category, so the first option of every category is
                                                    // treated as the menu.
                                                    foreach (GetirOrder.OptionCategory optCat in product.optionCategories)
                                                    {
                                                        // Categories with no options are skipped, and
                                                        // nothing is added for them.
                                                        if (optCat.options.Count > 0)
                                                        {
                                                            Int32 sno = 0;
                                                            Int32 chief = 0;
                                                            foreach (GetirOrder.Option option in optCat.options)
                                                            {
                                                                // Only the first option of a category takes this
                                                                // branch, because sno becomes 1 straight away. Every
                                                                // later option in the same category takes the else
                                                                // branch.
                                                                if (sno == 0)//Menu
                                                                {
                                                                    options1 = option.name.tr;
                                                                    sno++;
                                                                    // When the menu option has nested categories, the
                                                                    // first option of its first nested category becomes
                                                                    // options2. That nested category must hold at least
                                                                    // one option, or the index throws and the run ends
                                                                    // in the catch.
                                                                    if (option.optionCategories != null && option.optionCategories.Count > 0)//sos vs varsa
                                                                    {
                                                                        if (chief == 0)
                                                                        {
                                                                            options2 = option.optionCategories[0].options[0].name.tr;
                                                                            chief++;
                                                                        }
                                                                        else
                                                                        {
                                                                            options3 = option.optionCategories[0].options[1].name.tr;
                                                                            chief++;
                                                                        }
                                                                        //Menu'un bom ilavesi tamam
                                                                        if (ds.Tables[0].Rows.Count != 0)
                                                                        {
                                                                            // The mapping is consulted only when ds has rows;
                                                                            // otherwise nothing is added for this option. Single
                                                                            // quotes are doubled because DataTable.Select takes
                                                                            // a quoted string literal, so a menu named Chef's
                                                                            // becomes 'Chef''s' in the filter. Only the first
                                                                            // matching row is used.
                                                                            equProductName = "";
                                                                            //Menü var mı kontrol et
                                                                            DataRow[] drowOptions = ds.Tables[0].Select("Options='" + options1.Replace("'", "''") + "'");
                                                                            if (drowOptions.Length != 0)
                                                                            {
                                                                                equProductName = drowOptions[0]["EquProduct"].ToString();
                                                                                // The mapping's Miktar replaces the multiplier for
                                                                                // the lines built from this mapped product, and
                                                                                // multiplying by 1 leaves it unchanged. For example,
                                                                                // Miktar 2, 3 items and a row Quantity of 0.5 give a
                                                                                // Miktar of 3.
                                                                                carpan = Decimal.Parse(drowOptions[0]["Miktar"].ToString()) * 1;
                                                                                // When the mapped product has its own recipe, its
                                                                                // rows become lines in the same way as the item's
                                                                                // recipe. The recipe-option lookup runs only when
                                                                                // that recipe is empty or null.
                                                                                dsMalzemeIlave = sefim.getBomCikis(equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                                if (dsMalzemeIlave != null && dsMalzemeIlave.Tables[0].Rows.Count > 0)
                                                                                {
                                                                                    foreach (DataRow drm in dsMalzemeIlave.Tables[0].Rows)
                                                                                    {
                                                                                        item.Quantity = quantity * Decimal.Parse(drm["Quantity"].ToString());
                                                                                        item.MaterialName = drm["MaterialName"].ToString();
                                                                                        item.StokId = int.Parse(drm["StokId"].ToString());
                                                                                        item.StokKodu = (drm["MaterialKod"].ToString());
                                                                                        item.BirimEX = int.Parse(drm["StokBirimId"].ToString());

                                                                                        if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                        {
                                                                                            String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                            String[] theProductList = theProduct.Split(';');

                                                                                            if (!String.IsNullOrEmpty(equProductName))
                                                                                            {
                                                                                                VegaBelgeHareket hareket1 = new VegaBelgeHareket();
                                                                                                {
                                                                                                    hareket1.StokNo = item.StokId;
                                                                                                    hareket1.BirimNo = item.BirimEX;
                                                                                                    hareket1.DepoNo = branchItem.Store.IND;
                                                                                                    hareket1.Miktar = Convert.ToDecimal(item.Quantity) * carpan * 1;
                                                                                                    hareket1.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                                    hareket1.BirimMiktar = Decimal.Parse(drm["CARPAN"].ToString());
                                                                                                    hareket1.Tarih = item.Date;
                                                                                                    hareket1.MalinCinsi = item.MaterialName;
                                                                                                    hareket1.StokKodu = item.StokKodu;
                                                                                                    hareket1.BirimNo = item.BirimEX;
                                                                                                };
                                                                                                vbw.SatirEkle(hareket1);
                                                                                                stokKoduEx = true;
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else //olmadıysa
                                                                                {
                                                                                    // When the mapped product has no recipe, the recipe
                                                                                    // options stored for the item's product and the
                                                                                    // mapped name are read. They are narrowed by the
                                                                                    // chosen names: by all three when options1, options2
                                                                                    // and options3 are non-blank, and by the first two
                                                                                    // when only options3 is blank.
                                                                                    DataSet dsceekle = sefim.getBomOptionsCikis(item.ProductName, equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                                    // drownBom stays null when options1 or options2 is
                                                                                    // blank, and then no line is built for this option.
                                                                                    DataRow[] drownBom = null;
                                                                                    //var
                                                                                    if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)) && (!string.IsNullOrWhiteSpace(options3)))
                                                                                        drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "' and OptionsName2='" + options3.Replace("'", "''") + "'");
                                                                                    else
                                                                                        if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)))
                                                                                        drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "'");
                                                                                    if (drownBom != null && drownBom.Length != 0)
                                                                                    {
                                                                                        foreach (DataRow dr in drownBom)
                                                                                        {
                                                                                            // The sign of a recipe-option row decides where its
                                                                                            // line goes. A negative Quantity is turned positive
                                                                                            // and set aside for SendInputProductionBomOptions,
                                                                                            // while zero or a positive value goes into this
                                                                                            // wrapper.
                                                                                            if (Decimal.Parse(dr["Quantity"].ToString()) < 0)
                                                                                            {
                                                                                                Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                                // For example, 4 items and a row Quantity of -0.25
                                                                                                // give item.Quantity 1, so the set-aside line
                                                                                                // carries a positive amount.
                                                                                                item.Quantity = (-1) * (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                                {
                                                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                                    String[] theProductList = theProduct.Split(';');

                                                                                                    if (!String.IsNullOrEmpty(equProductName))
                                                                                                    {
                                                                                                        VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                                        {
                                                                                                            hareket.StokNo = item.StokId;
                                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                                            hareket.DepoNo = branchItem.Store.IND;
                                                                                                            hareket.Miktar = Convert.ToDecimal(item.Quantity);
                                                                                                            hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                                            hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                                            hareket.Tarih = item.Date;
                                                                                                            hareket.MalinCinsi = item.MaterialName;
                                                                                                            hareket.StokKodu = item.StokKodu;
                                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                                        };
                                                                                                        // Set-aside lines do not set stokKoduEx. They are
                                                                                                        // forwarded only if some other line reaches the
                                                                                                        // wrapper.
                                                                                                        options.Add(hareket);
                                                                                                        optioncount++;
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                                // A non-negative row is scaled by the saved quantity
                                                                                                // only, without the mapping's multiplier. For
                                                                                                // example, 2 items and a row Quantity of 0.3 give a
                                                                                                // Miktar of 0.6.
                                                                                                item.Quantity = (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                                {
                                                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                                    String[] theProductList = theProduct.Split(';');

                                                                                                    if (!String.IsNullOrEmpty(equProductName))
                                                                                                    {
                                                                                                        VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                                        {
                                                                                                            hareket.StokNo = item.StokId;
                                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                                            hareket.DepoNo = branchItem.Store.IND;
                                                                                                            hareket.Miktar = Convert.ToDecimal(item.Quantity) * 1;
                                                                                                            hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                                            hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                                            hareket.Tarih = item.Date;
                                                                                                            hareket.MalinCinsi = item.MaterialName;
                                                                                                            hareket.StokKodu = item.StokKodu;
                                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                                        };
                                                                                                        vbw.SatirEkle(hareket);
                                                                                                        stokKoduEx = true;
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }

                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Every option after the first in a category clears
                                                                    // the nested names. Its mapping lookup uses
                                                                    // option.name.tr rather than options1.
                                                                    options2 = "";
                                                                    options3 = "";
                                                                    //Menu'un bom ilavesi tamam
                                                                    if (ds.Tables[0].Rows.Count != 0)
                                                                    {
                                                                        equProductName = "";
                                                                        //Menü var mı kontrol et
                                                                        DataRow[] drowOptions = ds.Tables[0].Select("Options='" + option.name.tr.Replace("'", "''") + "'");
                                                                        if (drowOptions.Length != 0)
                                                                        {
                                                                            equProductName = drowOptions[0]["EquProduct"].ToString();
                                                                            // As in the menu branch, the matched Miktar replaces
                                                                            // the multiplier for the lines built from this
                                                                            // option's mapped recipe. For example, Miktar 0.5
                                                                            // and a recipe total of 2 give a Miktar of 1.
                                                                            carpan = Decimal.Parse(drowOptions[0]["Miktar"].ToString()) * 1;
                                                                            dsMalzemeIlave = sefim.getBomCikis(equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                            if (dsMalzemeIlave != null && dsMalzemeIlave.Tables[0].Rows.Count > 0)
                                                                            {
                                                                                foreach (DataRow drm in dsMalzemeIlave.Tables[0].Rows)
                                                                                {
                                                                                    item.Quantity = quantity * Decimal.Parse(drm["Quantity"].ToString());
                                                                                    item.MaterialName = drm["MaterialName"].ToString();
                                                                                    item.StokId = int.Parse(drm["StokId"].ToString());
                                                                                    item.StokKodu = (drm["MaterialKod"].ToString());
                                                                                    item.BirimEX = int.Parse(drm["StokBirimId"].ToString());

                                                                                    if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                    {
                                                                                        String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                        String[] theProductList = theProduct.Split(';');

                                                                                        if (!String.IsNullOrEmpty(equProductName))
                                                                                        {
                                                                                            VegaBelgeHareket hareket1 = new VegaBelgeHareket();
                                                                                            {
                                                                                                hareket1.StokNo = item.StokId;
                                                                                                hareket1.BirimNo = item.BirimEX;
                                                                                                hareket1.DepoNo = branchItem.Store.IND;
                                                                                                hareket1.Miktar = Convert.ToDecimal(item.Quantity) * carpan * 1;
                                                                                                hareket1.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                                hareket1.BirimMiktar = Decimal.Parse(drm["CARPAN"].ToString());
                                                                                                hareket1.Tarih = item.Date;
                                                                                                hareket1.MalinCinsi = item.MaterialName;
                                                                                                hareket1.StokKodu = item.StokKodu;
                                                                                                hareket1.BirimNo = item.BirimEX;
                                                                                            };
                                                                                            vbw.SatirEkle(hareket1);
                                                                                            stokKoduEx = true;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            else //olmadıysa
                                                                            {
                                                                                // When this mapped product has no recipe, the recipe
                                                                                // options are read and filtered by the names held at
                                                                                // this point. The filters use the same blank-name
                                                                                // rules as in the menu branch.
                                                                                DataSet dsceekle = sefim.getBomOptionsCikis(item.ProductName, equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                                DataRow[] drownBom = null;
                                                                                //var
                                                                                if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)) && (!string.IsNullOrWhiteSpace(options3)))
                                                                                    drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "' and OptionsName2='" + options3.Replace("'", "''") + "'");
                                                                                else
                                                                                    if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)))
                                                                                    drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "'");
                                                                                if (drownBom != null && drownBom.Length != 0)
                                                                                {
                                                                                    foreach (DataRow dr in drownBom)
                                                                                    {
                                                                                        // Negative rows again become positive set-aside
                                                                                        // lines, and non-negative rows become lines for this
                                                                                        // wrapper. Neither kind uses the mapping's
                                                                                        // multiplier.
                                                                                        if (Decimal.Parse(dr["Quantity"].ToString()) < 0)
                                                                                        {
                                                                                            Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                            item.Quantity = (-1) * (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                            item.MaterialName = dr["MaterialName"].ToString();
                                                                                            item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                            item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                            item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                            if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                            {
                                                                                                String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                                String[] theProductList = theProduct.Split(';');

                                                                                                if (!String.IsNullOrEmpty(equProductName))
                                                                                                {
                                                                                                    VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                                    {
                                                                                                        hareket.StokNo = item.StokId;
                                                                                                        hareket.BirimNo = item.BirimEX;
                                                                                                        hareket.DepoNo = branchItem.Store.IND;
                                                                                                        hareket.Miktar = Convert.ToDecimal(item.Quantity) * 1;
                                                                                                        hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                                        hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                                        hareket.Tarih = item.Date;
                                                                                                        hareket.MalinCinsi = item.MaterialName;
                                                                                                        hareket.StokKodu = item.StokKodu;
                                                                                                        hareket.BirimNo = item.BirimEX;
                                                                                                    };
                                                                                                    options.Add(hareket);
                                                                                                    optioncount++;
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                            item.Quantity = (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                            item.MaterialName = dr["MaterialName"].ToString();
                                                                                            item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                            item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                            item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                            if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                            {
                                                                                                String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                                String[] theProductList = theProduct.Split(';');

                                                                                                if (!String.IsNullOrEmpty(equProductName))
                                                                                                {
                                                                                                    VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                                    {
                                                                                                        hareket.StokNo = item.StokId;
                                                                                                        hareket.BirimNo = item.BirimEX;
                                                                                                        hareket.DepoNo = branchItem.Store.IND;
                                                                                                        hareket.Miktar = Convert.ToDecimal(item.Quantity) * 1;
                                                                                                        hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                                        hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                                        hareket.Tarih = item.Date;
                                                                                                        hareket.MalinCinsi = item.MaterialName;
                                                                                                        hareket.StokKodu = item.StokKodu;
                                                                                                        hareket.BirimNo = item.BirimEX;
                                                                                                    };
                                                                                                    vbw.SatirEkle(hareket);
                                                                                                    stokKoduEx = true;
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }




                                        }
                                        else if (theInput.Rows[0]["TrackingNumber"].ToString().IndexOf("my_") > -1)
                                        {
                                            // The Migros Json lists products together with their
                                            // options. A product is used only when its name equals
                                            // the recorded name.
                                            MigrosOrder.PendingOrderDetailsDTO pac = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrosOrder.PendingOrderDetailsDTO>(theInput.Rows[0]["Json"].ToString());
                                            foreach (MigrosOrder.Product product in pac.products)
                                            {
                                                if (product.name == productName)
                                                {
                                                    foreach (MigrosOrder.Option option in product.options)
                                                    {
                                                        // Only options of type PRODUCT that are not excluded
                                                        // and have at least one sub option set the names and
                                                        // counts. The first sub option supplies options2 and
                                                        // secenek2no, the second supplies options3 and
                                                        // secenek3no, and any further ones are ignored.
                                                        if (option.optionType == "PRODUCT" && option.excluded == false && option.subOptions.Count > 0)
                                                        {
                                                            options1 = option.itemNames;
                                                            secenek1no = option.quantity;
                                                            Int32 sno = 0;
                                                            foreach (MigrosOrder.SubOption suboption in option.subOptions)
                                                            {
                                                                if (sno == 0)//Menu
                                                                {
                                                                    options2 = suboption.itemNames;
                                                                    secenek2no = suboption.quantity;
                                                                    sno++;
                                                                }
                                                                else
                                                                    if (sno == 1)//Menu
                                                                {
                                                                    options3 = suboption.itemNames;
                                                                    secenek3no = suboption.quantity;
                                                                    sno++;
                                                                }
                                                                else
                                                                {

                                                                }
                                                            }
                                                        }

                                                        //Menu'un bom ilavesi tamam
                                                        if (ds.Tables[0].Rows.Count != 0 && option.optionType == "PRODUCT" && option.excluded == false && option.subOptions.Count > 0)
                                                        {
                                                            // The same three conditions are tested again, so the
                                                            // mapping lookup runs only for options that have
                                                            // just set options1. Any other option adds nothing.
                                                            equProductName = "";
                                                            //Menü var mı kontrol et
                                                            DataRow[] drowOptions = ds.Tables[0].Select("Options='" + options1.Replace("'", "''") + "'");
                                                            if (drowOptions.Length != 0)
                                                            {
                                                                equProductName = drowOptions[0]["EquProduct"].ToString();
                                                                // secenek1no and option.quantity both hold the
                                                                // ordered option count. carpan holds only the menu
                                                                // row's Miktar, and the line below multiplies by
                                                                // option.quantity once. For example, Miktar 1, count 2
                                                                // and recipe total 0.5 give 0.5 * 1 * 2 = 1.
                                                                carpan = Decimal.Parse(drowOptions[0]["Miktar"].ToString()) * 1;
                                                                dsMalzemeIlave = sefim.getBomCikis(equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                if (dsMalzemeIlave != null && dsMalzemeIlave.Tables[0].Rows.Count > 0)
                                                                {
                                                                    foreach (DataRow drm in dsMalzemeIlave.Tables[0].Rows)
                                                                    {
                                                                        item.Quantity = quantity * Decimal.Parse(drm["Quantity"].ToString());
                                                                        item.MaterialName = drm["MaterialName"].ToString();
                                                                        item.StokId = int.Parse(drm["StokId"].ToString());
                                                                        item.StokKodu = (drm["MaterialKod"].ToString());
                                                                        item.BirimEX = int.Parse(drm["StokBirimId"].ToString());

                                                                        if (!String.IsNullOrEmpty(item.MaterialName))
                                                                        {
                                                                            String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                            String[] theProductList = theProduct.Split(';');

                                                                            if (!String.IsNullOrEmpty(equProductName))
                                                                            {
                                                                                VegaBelgeHareket hareket1 = new VegaBelgeHareket();
                                                                                {
                                                                                    hareket1.StokNo = item.StokId;
                                                                                    hareket1.BirimNo = item.BirimEX;
                                                                                    hareket1.DepoNo = branchItem.Store.IND;
                                                                                    hareket1.Miktar = Convert.ToDecimal(item.Quantity) * carpan * option.quantity;
                                                                                    hareket1.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                    hareket1.BirimMiktar = Decimal.Parse(drm["CARPAN"].ToString());
                                                                                    hareket1.Tarih = item.Date;
                                                                                    hareket1.MalinCinsi = item.MaterialName;
                                                                                    hareket1.StokKodu = item.StokKodu;
                                                                                    hareket1.BirimNo = item.BirimEX;
                                                                                };
                                                                                vbw.SatirEkle(hareket1);
                                                                                stokKoduEx = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else //olmadıysa
                                                                {
                                                                    // When the mapped product has no recipe, the recipe
                                                                    // options are read and filtered by the names held at
                                                                    // this point, which come from this option and its
                                                                    // first two sub options.
                                                                    DataSet dsceekle = sefim.getBomOptionsCikis(item.ProductName, equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                    DataRow[] drownBom = null;
                                                                    //var
                                                                    if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)) && (!string.IsNullOrWhiteSpace(options3)))
                                                                        drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "' and OptionsName2='" + options3.Replace("'", "''") + "'");
                                                                    else
                                                                        if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)))
                                                                        drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "'");
                                                                    if (drownBom != null && drownBom.Length != 0)
                                                                    {
                                                                        foreach (DataRow dr in drownBom)
                                                                        {
                                                                            if (Decimal.Parse(dr["Quantity"].ToString()) < 0)
                                                                            {
                                                                                Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                item.Quantity = (-1) * (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                {
                                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                    String[] theProductList = theProduct.Split(';');

                                                                                    if (!String.IsNullOrEmpty(equProductName))
                                                                                    {
                                                                                        VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                        {
                                                                                            hareket.StokNo = item.StokId;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                            hareket.DepoNo = branchItem.Store.IND;
                                                                                            // Here Miktar is scaled by secenek1no. The enclosing
                                                                                            // test guarantees that it was set from this option's
                                                                                            // quantity. For example, a negative row that gives
                                                                                            // item.Quantity 0.5, with 2 ordered, yields a Miktar
                                                                                            // of 1.
                                                                                            hareket.Miktar = Convert.ToDecimal(item.Quantity) * secenek1no;
                                                                                            hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                            hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                            hareket.Tarih = item.Date;
                                                                                            hareket.MalinCinsi = item.MaterialName;
                                                                                            hareket.StokKodu = item.StokKodu;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                        };
                                                                                        options.Add(hareket);
                                                                                        optioncount++;
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                item.Quantity = (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                {
                                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                    String[] theProductList = theProduct.Split(';');

                                                                                    if (!String.IsNullOrEmpty(equProductName))
                                                                                    {
                                                                                        VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                        {
                                                                                            hareket.StokNo = item.StokId;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                            hareket.DepoNo = branchItem.Store.IND;
                                                                                            // The non-negative case uses the same option count,
                                                                                            // so both kinds of recipe-option row scale by it,
                                                                                            // and neither uses the mapping's multiplier.
                                                                                            hareket.Miktar = Convert.ToDecimal(item.Quantity) * secenek1no;
                                                                                            hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                            hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                            hareket.Tarih = item.Date;
                                                                                            hareket.MalinCinsi = item.MaterialName;
                                                                                            hareket.StokKodu = item.StokKodu;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                        };
                                                                                        vbw.SatirEkle(hareket);
                                                                                        stokKoduEx = true;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        else//YemekSepeti
                                        {
                                            // Any tracking number without the three earlier
                                            // prefixes lands here and is read with the
                                            // YemeksepetiOrder types. A null product, topping or
                                            // children list throws when it is looped over and ends
                                            // the run in the catch.
                                            YemeksepetiOrder.Order pac = Newtonsoft.Json.JsonConvert.DeserializeObject<YemeksepetiOrder.Order>(theInput.Rows[0]["Json"].ToString());
                                            foreach (YemeksepetiOrder.Product product in pac.products)
                                            {
                                                if (product.name == productName)
                                                {
                                                    foreach (YemeksepetiOrder.SelectedTopping option in product.selectedToppings)
                                                    {
                                                        // Only toppings of type PRODUCT set the names and
                                                        // counts, taking options2 and options3 from their
                                                        // first two children. Other toppings leave the
                                                        // values from earlier toppings of the same item in
                                                        // place.
                                                        if (option.type == "PRODUCT")
                                                        {
                                                            options1 = option.name;
                                                            secenek1no = option.quantity;
                                                            Int32 sno = 0;
                                                            foreach (YemeksepetiOrder.Children suboption in option.children)
                                                            {
                                                                if (sno == 0)//Menu
                                                                {
                                                                    options2 = suboption.name;
                                                                    secenek2no = suboption.quantity;
                                                                    sno++;
                                                                }
                                                                else
                                                                    if (sno == 1)//Menu
                                                                {
                                                                    options3 = suboption.name;
                                                                    secenek3no = suboption.quantity;
                                                                    sno++;
                                                                }
                                                                else
                                                                {

                                                                }
                                                            }
                                                        }

                                                        //Menu'un bom ilavesi tamam
                                                        if (ds.Tables[0].Rows.Count != 0)
                                                        {
                                                            // Unlike the Migros branch, the mapping lookup runs
                                                            // for every topping whatever its type. It filters by
                                                            // the topping's own name rather than by options1.
                                                            equProductName = "";
                                                            //Menü var mı kontrol et
                                                            DataRow[] drowOptions = ds.Tables[0].Select("Options='" + option.name.Replace("'", "''") + "'");
                                                            if (drowOptions.Length != 0)
                                                            {
                                                                equProductName = drowOptions[0]["EquProduct"].ToString();
                                                                // As with Migros, carpan holds only the menu row's
                                                                // Miktar and the topping quantity is applied once on
                                                                // the line below.
                                                                carpan = Decimal.Parse(drowOptions[0]["Miktar"].ToString()) * 1;
                                                                dsMalzemeIlave = sefim.getBomCikis(equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                if (dsMalzemeIlave != null && dsMalzemeIlave.Tables[0].Rows.Count > 0)
                                                                {
                                                                    foreach (DataRow drm in dsMalzemeIlave.Tables[0].Rows)
                                                                    {
                                                                        item.Quantity = quantity * Decimal.Parse(drm["Quantity"].ToString());
                                                                        item.MaterialName = drm["MaterialName"].ToString();
                                                                        item.StokId = int.Parse(drm["StokId"].ToString());
                                                                        item.StokKodu = (drm["MaterialKod"].ToString());
                                                                        item.BirimEX = int.Parse(drm["StokBirimId"].ToString());

                                                                        if (!String.IsNullOrEmpty(item.MaterialName))
                                                                        {
                                                                            String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                            String[] theProductList = theProduct.Split(';');

                                                                            if (!String.IsNullOrEmpty(equProductName))
                                                                            {
                                                                                VegaBelgeHareket hareket1 = new VegaBelgeHareket();
                                                                                {
                                                                                    hareket1.StokNo = item.StokId;
                                                                                    hareket1.BirimNo = item.BirimEX;
                                                                                    hareket1.DepoNo = branchItem.Store.IND;
                                                                                    // For example, Miktar 1, a topping quantity of 2 and
                                                                                    // a recipe total of 0.5 give 0.5 * 1 * 2 = 1.
                                                                                    hareket1.Miktar = Convert.ToDecimal(item.Quantity) * carpan * option.quantity;
                                                                                    hareket1.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                    hareket1.BirimMiktar = Decimal.Parse(drm["CARPAN"].ToString());
                                                                                    hareket1.Tarih = item.Date;
                                                                                    hareket1.MalinCinsi = item.MaterialName;
                                                                                    hareket1.StokKodu = item.StokKodu;
                                                                                    hareket1.BirimNo = item.BirimEX;
                                                                                };
                                                                                vbw.SatirEkle(hareket1);
                                                                                stokKoduEx = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else //olmadıysa
                                                                {
                                                                    // When the mapped product has no recipe, the recipe
                                                                    // options are filtered by the names held at this
                                                                    // point. For a topping that is not PRODUCT, these
                                                                    // may come from an earlier topping of the same item.
                                                                    DataSet dsceekle = sefim.getBomOptionsCikis(item.ProductName, equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                                    DataRow[] drownBom = null;
                                                                    //var
                                                                    if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)) && (!string.IsNullOrWhiteSpace(options3)))
                                                                        drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "' and OptionsName2='" + options3.Replace("'", "''") + "'");
                                                                    else
                                                                        if ((!String.IsNullOrWhiteSpace(options1)) && (!string.IsNullOrWhiteSpace(options2)))
                                                                        drownBom = dsceekle.Tables[0].Select("Menu='" + options1.Replace("'", "''") + "' and OptionsName ='" + options2.Replace("'", "''") + "'");
                                                                    if (drownBom != null && drownBom.Length != 0)
                                                                    {
                                                                        foreach (DataRow dr in drownBom)
                                                                        {
                                                                            if (Decimal.Parse(dr["Quantity"].ToString()) < 0)
                                                                            {
                                                                                Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                item.Quantity = (-1) * (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                {
                                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                    String[] theProductList = theProduct.Split(';');

                                                                                    if (!String.IsNullOrEmpty(equProductName))
                                                                                    {
                                                                                        VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                        {
                                                                                            hareket.StokNo = item.StokId;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                            hareket.DepoNo = branchItem.Store.IND;
                                                                                            // The negative case scales by secenek1no. It equals
                                                                                            // this topping's quantity when the topping's type is
                                                                                            // PRODUCT; for any other type it still holds the
                                                                                            // last PRODUCT topping's quantity for this item, or
                                                                                            // 0 if there was none.
                                                                                            hareket.Miktar = Convert.ToDecimal(item.Quantity) * secenek1no;
                                                                                            hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                            hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                            hareket.Tarih = item.Date;
                                                                                            hareket.MalinCinsi = item.MaterialName;
                                                                                            hareket.StokKodu = item.StokKodu;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                        };
                                                                                        options.Add(hareket);
                                                                                        optioncount++;
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                                item.Quantity = (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                                {
                                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                                    String[] theProductList = theProduct.Split(';');

                                                                                    if (!String.IsNullOrEmpty(equProductName))
                                                                                    {
                                                                                        VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                                        {
                                                                                            hareket.StokNo = item.StokId;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                            hareket.DepoNo = branchItem.Store.IND;
                                                                                            // The non-negative case scales by the topping's own
                                                                                            // quantity instead of secenek1no.
                                                                                            hareket.Miktar = Convert.ToDecimal(item.Quantity) * option.quantity;
                                                                                            hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                            hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                            hareket.Tarih = item.Date;
                                                                                            hareket.MalinCinsi = item.MaterialName;
                                                                                            hareket.StokKodu = item.StokKodu;
                                                                                            hareket.BirimNo = item.BirimEX;
                                                                                        };
                                                                                        vbw.SatirEkle(hareket);
                                                                                        stokKoduEx = true;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a single phone-order row, each '|' piece of the
                                        // option text is parsed as an optional count, an x or X,
                                        // and a name.
                                        foreach (String option in optionslist)
                                        {
                                            String optionsfinal1 = option.Trim();
                                            String miktar = "";
                                            // A lower-case x is searched for first, and an
                                            // upper-case X only when none is found. For example,
                                            // "2xSos" gives carp 1, miktar "2" and the name "Sos".
                                            // The characters after the x are kept as they are, so
                                            // a space after it stays in the name.
                                            Int32 carp = optionsfinal1.IndexOf("x");
                                            if (carp == -1)
                                                carp = optionsfinal1.IndexOf("X");
                                            Int32 length = optionsfinal1.Count();
                                            if (carp > -1)
                                            {
                                                miktar = optionsfinal1.Substring(0, carp);
                                                try
                                                {
                                                    // Only whether the parse succeeds matters here; a
                                                    // prefix that is not an integer means the x belongs
                                                    // to the name. For example, in "Extra Sos" x is
                                                    // found at index 1, "E" fails to parse, and the
                                                    // count falls back to 1 with the whole trimmed text
                                                    // as the name. A leading x leaves an empty prefix,
                                                    // which also fails and falls back.
                                                    int sayi = Int32.Parse(miktar);
                                                    optionsfinal1 = optionsfinal1.Substring(carp + 1, length - (carp + 1));
                                                }
                                                catch (Exception)
                                                {
                                                    miktar = "1";
                                                    optionsfinal1 = option.Trim();
                                                }
                                            }
                                            else
                                            {
                                                miktar = "1";
                                                optionsfinal1 = option.Trim();
                                            }
                                            // The mapping is tried first. When ds is empty,
                                            // equProductName stays empty and the option goes to
                                            // its own recipe further below.
                                            if (ds.Tables[0].Rows.Count != 0)
                                            {
                                                equProductName = "";
                                                //Menü var mı kontrol et
                                                DataRow[] drowOptions = ds.Tables[0].Select("Options='" + optionsfinal1.Replace("'", "''") + "'");
                                                if (drowOptions.Length != 0)
                                                {
                                                    equProductName = drowOptions[0]["EquProduct"].ToString();
                                                    // Here Miktar replaces the multiplier with no extra
                                                    // factor, and each line is then scaled by the parsed
                                                    // count.
                                                    carpan = Decimal.Parse(drowOptions[0]["Miktar"].ToString());
                                                    dsMalzemeIlave = sefim.getBomCikis(equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                    if (dsMalzemeIlave != null && dsMalzemeIlave.Tables[0].Rows.Count > 0)
                                                    {
                                                        foreach (DataRow drm in dsMalzemeIlave.Tables[0].Rows)
                                                        {
                                                            item.Quantity = quantity * Decimal.Parse(drm["Quantity"].ToString());
                                                            item.MaterialName = drm["MaterialName"].ToString();
                                                            item.StokId = int.Parse(drm["StokId"].ToString());
                                                            item.StokKodu = (drm["MaterialKod"].ToString());
                                                            item.BirimEX = int.Parse(drm["StokBirimId"].ToString());
                                                            if (!String.IsNullOrEmpty(item.MaterialName))
                                                            {
                                                                String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                String[] theProductList = theProduct.Split(';');

                                                                if (!String.IsNullOrEmpty(equProductName))
                                                                {
                                                                    VegaBelgeHareket hareket1 = new VegaBelgeHareket();
                                                                    {
                                                                        hareket1.StokNo = item.StokId;
                                                                        hareket1.BirimNo = item.BirimEX;
                                                                        hareket1.DepoNo = branchItem.Store.IND;
                                                                        // For example, 2 items, a row Quantity of 0.5,
                                                                        // Miktar 1 and the text "3xSos" give 1 * 1 * 3 = 3.
                                                                        hareket1.Miktar = Convert.ToDecimal(item.Quantity) * carpan * Int32.Parse(miktar);
                                                                        hareket1.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                        hareket1.BirimMiktar = Decimal.Parse(drm["CARPAN"].ToString());
                                                                        hareket1.Tarih = item.Date;
                                                                        hareket1.MalinCinsi = item.MaterialName;
                                                                        hareket1.StokKodu = item.StokKodu;
                                                                        hareket1.BirimNo = item.BirimEX;
                                                                    };
                                                                    vbw.SatirEkle(hareket1);
                                                                    stokKoduEx = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else// olmayacak bir şey geliyorsa
                                                    {
                                                        // When the mapped product has no recipe, every
                                                        // recipe-option row returned for the item's product
                                                        // and the mapped name is used. Unlike the platform
                                                        // branches, no filter by option names is applied.
                                                        DataSet dsceekle = sefim.getBomOptionsCikis(item.ProductName, equProductName, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                        if (dsceekle.Tables[0].Rows.Count > 0)
                                                        {
                                                            foreach (DataRow dr in dsceekle.Tables[0].Rows)
                                                            {
                                                                // A negative row becomes a positive set-aside line
                                                                // and a non-negative row a line for this wrapper.
                                                                // Both are scaled by the parsed count and not by the
                                                                // mapping's Miktar.
                                                                if (Decimal.Parse(dr["Quantity"].ToString()) < 0)
                                                                {
                                                                    Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                    item.Quantity = (-1) * (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                    item.MaterialName = dr["MaterialName"].ToString();
                                                                    item.StokId = int.Parse(dr["StokId"].ToString());
                                                                    item.StokKodu = (dr["MaterialKod"].ToString());
                                                                    item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                    if (!String.IsNullOrEmpty(item.MaterialName))
                                                                    {
                                                                        String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                        String[] theProductList = theProduct.Split(';');

                                                                        if (!String.IsNullOrEmpty(equProductName))
                                                                        {
                                                                            VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                            {
                                                                                hareket.StokNo = item.StokId;
                                                                                hareket.BirimNo = item.BirimEX;
                                                                                hareket.DepoNo = branchItem.Store.IND;
                                                                                hareket.Miktar = Convert.ToDecimal(item.Quantity) * Convert.ToInt32(miktar);
                                                                                hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                hareket.Tarih = item.Date;
                                                                                hareket.MalinCinsi = item.MaterialName;
                                                                                hareket.StokKodu = item.StokKodu;
                                                                                hareket.BirimNo = item.BirimEX;
                                                                            };
                                                                            options.Add(hareket);
                                                                            optioncount++;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    Decimal maliyet = Decimal.Parse(dsceekle.Tables[0].Rows[0]["Maliyet"].ToString());
                                                                    item.Quantity = (quantity * Decimal.Parse(dr["Quantity"].ToString()));
                                                                    item.MaterialName = dr["MaterialName"].ToString();
                                                                    item.StokId = int.Parse(dr["StokId"].ToString());
                                                                    item.StokKodu = (dr["MaterialKod"].ToString());
                                                                    item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                    if (!String.IsNullOrEmpty(item.MaterialName))
                                                                    {
                                                                        String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                        String[] theProductList = theProduct.Split(';');

                                                                        if (!String.IsNullOrEmpty(equProductName))
                                                                        {
                                                                            VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                                            {
                                                                                hareket.StokNo = item.StokId;
                                                                                hareket.BirimNo = item.BirimEX;
                                                                                hareket.DepoNo = branchItem.Store.IND;
                                                                                hareket.Miktar = Convert.ToDecimal(item.Quantity) * Convert.ToInt32(miktar);
                                                                                hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                                hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                                hareket.Tarih = item.Date;
                                                                                hareket.MalinCinsi = item.MaterialName;
                                                                                hareket.StokKodu = item.StokKodu;
                                                                                hareket.BirimNo = item.BirimEX;
                                                                            };
                                                                            vbw.SatirEkle(hareket);
                                                                            stokKoduEx = true;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            //Burada menü girişinde girildiyse daha fazla bakmasına gerek kalmadı ama ordadan gelen seçenek ürün ağacında yoksa işlem uygulanacaksa buradadayanılabilir
                                            if (equProductName == "")
                                            {
                                                // An empty equProductName means that ds was empty or
                                                // held no row for this option. In that case the
                                                // option's own name is used as a product name and
                                                // its recipe is read directly.
                                                dsMalzemeIlave = sefim.getBomCikis(optionsfinal1, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                // A single hareket object is created before the
                                                // loop, and every row sets its fields again and adds
                                                // it. Each SatirEkle therefore receives the same
                                                // instance. Whether the lines stay separate depends
                                                // on whether the wrapper copies the object, which is
                                                // not shown here. Each option recipe row gets a new
                                                // instance.
                                                VegaBelgeHareket hareket = new VegaBelgeHareket();
                                                //Ürünün siparişte ihtiyacı olan malzemeler bom kısmındadır aktarım yapılacaksa bu aktarılacak ve malzemeler üretimden çıktı edilecek
                                                if (equProduct != null && dsMalzemeIlave != null && dsMalzemeIlave.Tables[0].Rows.Count > 0)
                                                {
                                                    // The option's recipe is used only when the item
                                                    // also has an equivalent product and that recipe has
                                                    // rows. Otherwise the recipe options for the item's
                                                    // product and this option's name are read instead.
                                                    foreach (DataRow drm in dsMalzemeIlave.Tables[0].Rows)
                                                    {
                                                        item.Quantity = quantity * Decimal.Parse(drm["Quantity"].ToString());
                                                        item.MaterialName = drm["MaterialName"].ToString();
                                                        item.StokId = int.Parse(drm["StokId"].ToString());
                                                        item.StokKodu = (drm["MaterialKod"].ToString());
                                                        item.BirimEX = int.Parse(drm["StokBirimId"].ToString());
                                                        if (!String.IsNullOrEmpty(item.MaterialName))
                                                        {
                                                            String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                            String[] theProductList = theProduct.Split(';');
                                                            {
                                                                hareket.StokNo = item.StokId;
                                                                hareket.DepoNo = branchItem.Store.IND;
                                                                // No multiplier applies on this path. The amount is
                                                                // the saved quantity times the row Quantity times
                                                                // the parsed count; for example, 2 items, a row
                                                                // Quantity of 0.25 and "2x" give 1.
                                                                hareket.Miktar = Convert.ToDecimal(item.Quantity) * Int32.Parse(miktar);
                                                                hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                hareket.MalinCinsi = item.MaterialName;
                                                                hareket.StokKodu = item.StokKodu;
                                                                hareket.BirimNo = item.BirimEX;
                                                                hareket.BirimMiktar = Decimal.Parse(drm["CARPAN"].ToString());
                                                                hareket.Tarih = item.Date;
                                                                vbw.SatirEkle(hareket);
                                                                stokKoduEx = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                else //olmadıysa
                                                {
                                                    // The recipe options are read for the item's product
                                                    // and the option's own name, and every returned row
                                                    // is used, with no further filter.
                                                    DataSet dsceekle = sefim.getBomOptionsCikis(item.ProductName, optionsfinal1, UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix);
                                                    if (dsceekle.Tables[0].Rows.Count > 0)
                                                    {
                                                        foreach (DataRow dr in dsceekle.Tables[0].Rows)
                                                        {
                                                            Decimal maliyet = Decimal.Parse(dr["Maliyet"].ToString());
                                                            // birMik holds the row's per-unit amount. The sign
                                                            // test below turns it positive for the set-aside
                                                            // case.
                                                            Decimal birMik = Decimal.Parse(dr["Quantity"].ToString());
                                                            //Negatif ise ekleme(-) işareti ile yapılıyor. mesela portakal suyunun limonu gibi
                                                            if (Decimal.Parse(dr["Quantity"].ToString()) < 0)
                                                            {
                                                                // A negative row is turned positive and set aside
                                                                // rather than passed to this wrapper.
                                                                birMik = (-1) * birMik;
                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                {
                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                    String[] theProductList = theProduct.Split(';');

                                                                    hareket = new VegaBelgeHareket();
                                                                    {
                                                                        hareket.StokNo = item.StokId;
                                                                        hareket.DepoNo = branchItem.Store.IND;
                                                                        // For example, 2 items, a row Quantity of -0.5 and
                                                                        // the count 3 give birMik 0.5 and a Miktar of 3.
                                                                        // Unlike the other paths, item.Quantity is not
                                                                        // written here; the amount is computed straight from
                                                                        // the saved quantity.
                                                                        hareket.Miktar = Convert.ToDecimal(quantity * (birMik * Convert.ToInt32(miktar)));
                                                                        hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                        hareket.MalinCinsi = item.MaterialName;
                                                                        hareket.StokKodu = item.StokKodu;
                                                                        hareket.BirimNo = item.BirimEX;
                                                                        hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                        hareket.Tarih = item.Date;
                                                                        // This line goes to the set-aside list, not to the
                                                                        // wrapper, and it does not set stokKoduEx.
                                                                        options.Add(hareket);
                                                                        optioncount++;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                item.MaterialName = dr["MaterialName"].ToString();
                                                                item.StokId = int.Parse(dr["StokId"].ToString());
                                                                item.StokKodu = (dr["MaterialKod"].ToString());
                                                                item.BirimEX = int.Parse(dr["StokBirimId"].ToString());
                                                                if (!String.IsNullOrEmpty(item.MaterialName))
                                                                {
                                                                    String theProduct = SaveOrGetProductMaliyet(item.MaterialName, item.StokId, 0, false, branchItem);
                                                                    String[] theProductList = theProduct.Split(';');

                                                                    hareket = new VegaBelgeHareket();
                                                                    {
                                                                        hareket.StokNo = item.StokId;
                                                                        hareket.DepoNo = branchItem.Store.IND;
                                                                        // The same formula as in the negative case applies
                                                                        // without the sign change. For example, 1 item, a
                                                                        // row Quantity of 0.2 and the count 5 give 1.
                                                                        hareket.Miktar = Convert.ToDecimal(quantity * (birMik * Convert.ToInt32(miktar)));
                                                                        hareket.Fiyat = Convert.ToDecimal(theProductList[2]);
                                                                        hareket.MalinCinsi = item.MaterialName;
                                                                        hareket.StokKodu = item.StokKodu;
                                                                        hareket.BirimNo = item.BirimEX;
                                                                        hareket.BirimMiktar = Decimal.Parse(dr["CARPAN"].ToString());
                                                                        hareket.Tarih = item.Date;
                                                                        vbw.SatirEkle(hareket);
                                                                        stokKoduEx = true;
                                                                    }
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Nothing is saved, recorded or forwarded unless at least one
                            // SatirEkle ran during the loop.
                            if (stokKoduEx == true)//Oluşan kayıta baklıp insert into table
                            {
                                // BelgeKaydet runs once for the whole run, and its integer result
                                // is stored in every integration record written below.
                                Int32 writee = vbw.BelgeKaydet();
                                // The ids are read as one comma-separated string, using the date
                                // range and the first header's ProductName as it stands after the
                                // loop. An empty string skips the integration records but not the
                                // forwarding below.
                                string orderIds = GetProductionOutputIdList(bCon, startDate, endDate, dbName, productitem.FirstOrDefault().ProductName);
                                if (orderIds != "")
                                {
                                    // One date is read for all the ids and passed as both date
                                    // arguments of every record.
                                    DateTime cDate = GetProductionOutputDate(bCon, startDate, endDate, dbName, orderIds);
                                    foreach (String orderid in orderIds.Split(','))
                                    {
                                        // Each id gets its own record, and only a positive result
                                        // adds a message to the returned list. For example, three
                                        // ids where one insert returns 0 give two messages.
                                        int insertdatax = InsertIntegrationData(dbName, entityTapeTable, primaryKey, orderid, writee, URETIMCIKIS, cDate, cDate, 0);
                                        if (insertdatax > 0)
                                        {
                                            returnList.Add("Üretim Çıkış İşlendi");
                                        }
                                    }
                                }

                                // The set-aside lines go to SendInputProductionBomOptions with the
                                // same header and id string. This happens only after this wrapper
                                // has saved, and only when the list is not empty.
                                if (optioncount > 0)
                                    SendInputProductionBomOptions(baslik, options, orderIds, bCon, startDate, endDate, branchItem, dbName, endTimeOfDay);
                            }
                        }

                        catch (Exception exp)
                        {
                            // With hataMsjVer set, the exception text is shown in a message box,
                            // which blocks this thread while the lock is still held. Otherwise
                            // only a timestamp and a fixed message reach the log file, without the
                            // exception's details.
                            if (hataMsjVer)
                                MessageBox.Show("Üretim Çıkış Belgesi Oluşturulamadı \n" + exp, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>" + "Üretim Çıkış Belgesi Oluşturulamadı");
                        }
                    }
                }
                // The list holds only the messages added before any exception, so a failure during
                // the inserts can still return some entries.
                return returnList;
            }
        }
    }
}
