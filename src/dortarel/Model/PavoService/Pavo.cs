/*
 * Wraps calls to a remote HTTP API. GetWebServiceToken posts a password and returns a bearer
 * token, and the other methods send GET requests carrying that token and report the outcome. Each
 * call creates and disposes its own HttpClient and blocks on the async calls, so every method is
 * synchronous. All methods write into one PavoServiceResponse held by the instance and return it,
 * with Status set from whether the HTTP status code is 2xx.
 */
using System;
using System.Net.Http;
using System.Text;

namespace dortarel.Model.PavoService
{
public class PavoServices
{
    /// <summary>
    /// Shared result object that every method changes and returns. A caller holding an earlier
    /// result sees it change, and a field the latest call does not set keeps its old value; for
    /// example, ErrorMessage from a failed call is still there after a later success.
    /// </summary>
    PavoServiceResponse _response = new PavoServiceResponse();
    public PavoServiceResponse GetWebServiceToken(string url,string password)
    {
        using (HttpClient client = new HttpClient())
        {
            try
            {
                // The ten-second limit applies only to this login request; the other methods keep
                // HttpClient's default timeout of 100 seconds.
                client.Timeout = TimeSpan.FromSeconds(10);
                string kullanici = url + "/api/User/login";
                string sifre = "{\r\n                      \"password\": \"" + password + "\"\r\n                    }" ;
                var content = new StringContent(sifre, Encoding.UTF8, "application/json");
                HttpResponseMessage response = client.PostAsync(kullanici, content).GetAwaiter().GetResult();
                int statusCode = (int)response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                    _response.Status = true;
                    // Content becomes null when the response object has no token property, yet
                    // Status is still true, so callers must check Content as well.
                    _response.Content = json["token"]?.ToString();
                   return _response;
                }
                else
                {
                    string errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _response.Status = false;
                    _response.ErrorMessage = $"İstek başarısız oldu: {response.StatusCode}\n{errorContent}";
                    return _response;
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so connection failures, a timeout or a success body that is
                // not a JSON object reach the caller as exceptions instead of a false Status.
                throw;
            }

        }
    }

    /// <summary>
    /// Unlike the other GET methods this one has no try block, so an HttpRequestException from the
    /// request propagates to the caller.
    /// </summary>
    public PavoServiceResponse PaymentControl(string baseUrl,string token)
    {
        using (HttpClient client = new HttpClient())
        {
            string apiUrl = baseUrl + "/api/Pavo/ChekingPhoneOrderPaid";
            client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            HttpResponseMessage response = client.GetAsync(apiUrl).GetAwaiter().GetResult();

            if (response.IsSuccessStatusCode)
            {
                string responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // The body is parsed only as a check: JObject.Parse throws if it is not a JSON
                // object, and on success Content is a fixed message rather than the body.
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                _response.Status = true;
                _response.Content = "İstek Başarılı";
                return _response;
            }
            else
            {
                string errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                _response.Status = false;
                _response.ErrorMessage = $"İstek başarısız oldu: {response.StatusCode}\n{errorContent}";
                return _response;
            }
        }
    }

    public PavoServiceResponse SendPhoneOrderPavoCloud(string baseUrl,string token,string serialNumber)
    {
        using (HttpClient client = new HttpClient())
        {
            // serialNumber is appended to the query string as given, so callers must pass a value
            // that needs no URL encoding.
            string apiUrl = baseUrl + "/api/Pavo/SendPhoneOrderPavoCloud?serialNumber=" + serialNumber;

            client.DefaultRequestHeaders.Authorization =new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response = client.GetAsync(apiUrl).GetAwaiter().GetResult();
                
                if (response.IsSuccessStatusCode)
                {
                    _response.Status = true;
                    // On success Content is the raw response body, left unparsed.
                    _response.Content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return _response;
                }
                else
                {
                    string errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _response.Status = false;
                    _response.ErrorMessage = $"İstek başarısız oldu: {response.StatusCode}\n{errorContent}";
                    return _response;
                }
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException becomes a false Status; a timeout surfaces as a
                // TaskCanceledException and still propagates.
                _response.Status = false;
                _response.ErrorMessage = "İstek başarısız oldu: " + ex.Message;
                return _response;
            }
        }
    }

    public PavoServiceResponse CalcelPhoneOrderPavoCloud(string baseUrl, string token, int PhoneOrderId)
    {
        using (HttpClient client = new HttpClient())
        {
            // The int id needs no encoding; for example, id 42 gives the path
            // /api/Pavo/CalcelPhoneOrderPavoCloud?PhoneOrderId=42 after baseUrl.
            string apiUrl = string.Format("{0}/api/Pavo/CalcelPhoneOrderPavoCloud?PhoneOrderId={1}", baseUrl, PhoneOrderId);

            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response = client.GetAsync(apiUrl).GetAwaiter().GetResult();

                if (response.IsSuccessStatusCode)
                {
                    _response.Status = true;
                    _response.Content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return _response;
                }
                else
                {
                    string errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _response.Status = false;
                    _response.ErrorMessage = $"İstek başarısız oldu: {response.StatusCode}\n{errorContent}";
                    return _response;
                }
            }
            catch (HttpRequestException ex)
            {
                _response.Status = false;
                _response.ErrorMessage = "İstek başarısız oldu: " + ex.Message;
                return _response;
            }
        }
    }
    /// <summary>
    /// Same request pattern as SendPhoneOrderPavoCloud, with the raw success body returned as
    /// Content.
    /// </summary>
    public PavoServiceResponse GetPairingCode(string baseUrl, string token, string serialNumber)
    {
        using (HttpClient client = new HttpClient())
        {
            string apiUrl = baseUrl + "/api/Pavo/GetPairingCode?serialNumber=" + serialNumber;

            client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response = client.GetAsync(apiUrl).GetAwaiter().GetResult();

                if (response.IsSuccessStatusCode)
                {
                    string responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _response.Status = true;
                    _response.Content = responseBody;
                    return _response;
                }
                else
                {
                    string errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _response.Status = false;
                    _response.ErrorMessage = $"İstek başarısız oldu: {response.StatusCode}\n{errorContent}";
                    return _response;
                }
            }
            catch (HttpRequestException ex)
            {
                _response.Status = false;
                _response.ErrorMessage = "İstek başarısız oldu: " + ex.Message;
                return _response;
            }
        }
    }
}

/// <summary>
/// Status is true only for a 2xx response. Content holds the token, a fixed message or the raw
/// body, depending on the method, and ErrorMessage holds the status code with the error body, or
/// the exception message.
/// </summary>
public class PavoServiceResponse
{
    public bool Status { get; set; }
    public string Content {  get; set; }
    public string ErrorMessage { get; set; }
}
}
