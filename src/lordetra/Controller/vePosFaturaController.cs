/*
 * Client for an HTTP service on port 8787 whose host comes from the local setting
 * Feature.EFaturaSqlServer, defaulting to localHost. Each public method calls getUrl, builds a URL
 * under /api/Home/ with query values escaped by queryValue, and sends it. getEFaturaServiceActive
 * uses GET; every other method POSTs an empty JSON object, with all parameters in the query
 * string. A JSON reply on success is parsed into EFaturaGonderimSonucu. Errors in the HTTP
 * exchange are caught: methods that return a result give null, the two single-send methods give an
 * Int16 code of 1, 0 or -1. serverIpAdres is instance state rewritten at the start of every call.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Controller
{
    public class vePosFaturaController
    {
        /// <summary>
        /// Host name or address read by getUrl; it is rewritten on each request, so a change to the
        /// setting applies from the next call.
        /// </summary>
        private string serverIpAdres;
        /// <summary>
        /// Must run before a URL is built, because every method puts serverIpAdres into its URL.
        /// </summary>
        public void getUrl()
        {
            serverIpAdres = DataService.getLocalSettings().getValue("Feature.EFaturaSqlServer", "localHost");
        }
        /// <summary>
        /// Null becomes an empty value; other text is percent-escaped, for example "a b&amp;c"
        /// becomes "a%20b%26c", so an ampersand cannot start a new query parameter.
        /// </summary>
        private static string queryValue(string value)
        {
            return value == null ? "" : Uri.EscapeDataString(value);
        }
        /// <summary>
        /// Returns true only for a success status code. A non-success status, an unreachable host
        /// or any exception in the request gives false.
        /// </summary>
        public async Task<bool> getEFaturaServiceActive()
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/Index";
            try
            {
                using (var client = new HttpClient())
                {

                    var request = new HttpRequestMessage()
                    {
                        Method = HttpMethod.Get,
                        RequestUri = new Uri(url),
                    };

                    // The reply body is read, but the outcome depends only on the status code.
                    var response = await client.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Result codes: 1 when the parsed ResultCode is 1; 0 for any other ResultCode, a
        /// non-success status or an exception in the inner try; -1 only when the outer catch is
        /// reached. The invoice id is formatted straight into the query string.
        /// </summary>
        public async Task<Int16> eFaturaGonder(int pEFaturaId)
        {
            getUrl();
            string url = String.Format("http://{0}:8787/api/Home/TekFaturaGonder?invoiceHeadId={1}",serverIpAdres, pEFaturaId);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        // The body is a fixed "{ }" sent as UTF-8 application/json. The id travels
                        // only in the URL.
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);
                            // If the reply parses to null, reading ResultCode throws, and the
                            // inner catch turns that into 0.
                            if (sonuc.ResultCode == 1)
                                return 1;
                            else {
                                return 0;
                            }
                        }

                        return 0;
                    }
                    catch (Exception)
                    {

                        return 0;
                    }
                }
            }
            catch (Exception)
            {

                return -1;
            }
        }
        /// <summary>
        /// Sends the SQL server, user name, password and catalog as escaped query values. Returns
        /// the parsed reply, or null on a non-success status or an exception.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eFaturaServiceKur(string pServer, string pUserName, string pPassword, string pKatalog)
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/Kur?sqlserver=" + queryValue(pServer) + "&username=" + queryValue(pUserName) + "&password=" + queryValue(pPassword) + "&dbCatalogName=" + queryValue(pKatalog);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Registers the company only after a GET to the service succeeds; if that fails, it
        /// returns null without sending the POST. The company name goes to firmaAd1, firmaAd2 is
        /// sent empty, and yazdirilacakAlanlarJSON carries "{ }" escaped as "%7B%20%7D".
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eFaturaFirmaKaydet(string firmaAdi, string yetkiliAdi, string yetkiliSoyadi, string vergiNo, string vergiDairesi, string ticaretSicilNo, string mersisNo, string donemYili, string musteriKodu, string portalKullaniciAdi, string portalKullaniciParola, string gondericiBirimEposta, string sehir, string mahalle, string cadde, string apartmanNo, string daire, string eFaturaSerisi, string uygulamayaGecisTarihi)
        {

            getUrl();

            // getEFaturaServiceActive calls getUrl again, so the host is read twice in this
            // method.
            bool bServisActive= await getEFaturaServiceActive();
            if (bServisActive)
            {

                string json = "{ }";

                // Parameters are placed by name in the query string, so their order here differs
                // from the method signature without effect.
                string url = "http://" + serverIpAdres + ":8787/api/Home/FirmaOlustur?vergiNo=" + queryValue(vergiNo) + "&musteriKodu=" + queryValue(musteriKodu) + "&eFaturaSerisi=" + queryValue(eFaturaSerisi) + "&donemYili=" + queryValue(donemYili) + "&portalKullaniciAdi=" + queryValue(portalKullaniciAdi) + "&portalKullaniciParola=" + queryValue(portalKullaniciParola) + "&gondericiBirimEposta=" + queryValue(gondericiBirimEposta) + "&uygulamayaGecisTarihi=" + queryValue(uygulamayaGecisTarihi) + "&firmaAd1=" + queryValue(firmaAdi) + "&firmaAd2=&ticaretSicilNo=" + queryValue(ticaretSicilNo) + "&mersisNo=" + queryValue(mersisNo) + "&yetkiliAdi=" + queryValue(yetkiliAdi) + "&yetkiliSoyadi=" + queryValue(yetkiliSoyadi) + "&vergiDairesi=" + queryValue(vergiDairesi) + "&sehir=" + queryValue(sehir) + "&mahalle=" + queryValue(mahalle) + "&cadde=" + queryValue(cadde) + "&apartmanNo=" + queryValue(apartmanNo) + "&daire=" + queryValue(daire) + "&yazdirilacakAlanlarJSON=" + queryValue(json);
                try
                {
                    using (var client = new HttpClient())
                    {
                        try
                        {
                            HttpResponseMessage response = new HttpResponseMessage();
                            HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                            response = await client.PostAsync(new Uri(url), httpContent);
                            var result = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                                return sonuc;
                            }

                            return null;
                        }
                        catch (Exception)
                        {

                            return null;
                        }
                    }
                }
                catch (Exception)
                {

                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Asks the service to refresh its list with no parameters. Returns the parsed reply, or
        /// null on failure.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eFaturaMukellefListesiniGuncelle()
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/EFaturaMukellefListesiGuncelle";
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// The identifier is escaped into ettnNo; eAdisyonDurumGuncelle calls this same endpoint.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eFaturaDurumGuncelle(string pETTN)
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/ETTNyeGoreFaturaDurumuGuncelle?ettnNo=" + queryValue(pETTN);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Both dates are passed as strings exactly as given, only escaped; their format is set by
        /// the caller and checked only by the service.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eFaturaTarihAraligindaFaturaDurumlariniGuncelle(string pBasTarih, string pBitTarih)
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/TarihAraligindaFaturaDurumlariniGuncelle?baslangicTarihi=" + queryValue(pBasTarih) + "&bitisTarihi=" + queryValue(pBitTarih);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Sends the on/off value and the hour and minute as strings in the query. The result is
        /// null when the status is not a success.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eFaturaOtomatikGondermeServisi(string pGonder, string pGondermeSaati, string pGondermeDakikasi)
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/OtomatikFaturaGondermeServisi?otomatikFaturaGonder=" + queryValue(pGonder) + "&gonderimSaati=" + queryValue(pGondermeSaati) + "&gonderimDakikasi=" + queryValue(pGondermeDakikasi);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Triggers sending all invoices in one request with no parameters and returns the
        /// service's parsed reply.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eFaturaTumFaturalariGonder()
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/TumFaturalariGonder";
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Same code scheme as eFaturaGonder: 1 when ResultCode is 1, 0 otherwise or on an inner
        /// exception, -1 from the outer catch. Only the endpoint and the ebillHeadId parameter
        /// differ.
        /// </summary>
        public async Task<Int16> eAdisyonGonder(int pEAdisyonId)
        {
            getUrl();
            string url = String.Format("http://{0}:8787/api/Home/TekAdisyonGonder?ebillHeadId={1}", serverIpAdres, pEAdisyonId);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);
                            if (sonuc.ResultCode == 1)
                                return 1;
                            else {
                                return 0;
                            }
                        }

                        return 0;
                    }
                    catch (Exception)
                    {

                        return 0;
                    }
                }
            }
            catch (Exception)
            {

                return -1;
            }
        }
        /// <summary>
        /// Uses the same ETTNyeGoreFaturaDurumuGuncelle endpoint and parameter as
        /// eFaturaDurumGuncelle, so the two methods send identical requests.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eAdisyonDurumGuncelle(string pETTN)
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/ETTNyeGoreFaturaDurumuGuncelle?ettnNo=" + queryValue(pETTN);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Triggers sending every bill in one parameterless POST. Returns the parsed reply or null.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eAdisyonTumAdisyonlariGonder()
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/TumAdisyonlariGonder";
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Calls the OtomatikAdsiyonGondermeServisi endpoint, spelled as it appears here, with
        /// otomatikAdisyonGonder plus the hour and minute values.
        /// </summary>
        public async Task<EFaturaGonderimSonucu> eAdisyonOtomatikGondermeServisi(string pGonder, string pGondermeSaati, string pGondermeDakikasi)
        {
            getUrl();
            string url = "http://"+ serverIpAdres +":8787/api/Home/OtomatikAdsiyonGondermeServisi?otomatikAdisyonGonder=" + queryValue(pGonder) + "&gonderimSaati=" + queryValue(pGondermeSaati) + "&gonderimDakikasi=" + queryValue(pGondermeDakikasi);
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        HttpResponseMessage response = new HttpResponseMessage();
                        HttpContent httpContent = new StringContent("{ }", Encoding.UTF8, "application/json");
                        response = await client.PostAsync(new Uri(url), httpContent);
                        var result = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            EFaturaGonderimSonucu sonuc = Newtonsoft.Json.JsonConvert.DeserializeObject<EFaturaGonderimSonucu>(result);

                            return sonuc;
                        }

                        return null;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Shape of every JSON reply parsed in this class. Only ResultCode is inspected here, and
        /// only by the two single-send methods; Message and DataJSON are passed back to callers as
        /// parsed.
        /// </summary>
        public class EFaturaGonderimSonucu
        {
            public int ResultCode { get; set; }
            public string Message { get; set; }
            public object DataJSON { get; set; }
        }

    }
}
