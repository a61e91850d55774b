// Stand-in for the Turmob taxpayer lookup web service that the customer card (DebitCardView) asks
// for a tax number's holder: POST http://taxlookup.example:50030/sorgula/ with the JSON
// {vkn, tokenName, firmaKodu}. It answers from what it is sent: a request without a token is
// refused; a 10-digit number is checked as a tax number (VKN) and an 11-digit one as an identity
// number (TCKN) by their check digits, and a valid one comes back in the field of its kind with
// "İşlem Başarılı!". It holds no taxpayer register, so names, tax office and address stay empty.
// The program reaches it through the hosts entry "127.0.0.1 taxlookup.example" (see README).
// Start: dotnet TaxLookup.dll [--port 50030]
using System.Net;
using System.Text;
using System.Text.Json;

namespace TaxLookupStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = 50030;
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--port") port = int.Parse(args[++i]);
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://*:{port}/");
        listener.Start();
        Console.WriteLine($"Tax number lookup stand-in listening on port {port}");
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try { Answer(ctx); }
            catch (Exception e) { Console.WriteLine(e.Message); }
            finally { ctx.Response.Close(); }
        }
    }

    static void Answer(HttpListenerContext ctx)
    {
        if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath.TrimEnd('/') != "/sorgula")
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
        JsonElement request = JsonDocument.Parse(body).RootElement;
        string number = text(request, "vkn").Trim();
        Console.WriteLine("sorgula " + number);

        var answer = new Dictionary<string, object> { ["vkn"] = "", ["tckn"] = "", ["durumSonuc"] = false };
        if (text(request, "tokenName") == "")
            answer["cevap"] = answer["hataDetayBilgisi"] = "Yetkisiz istek: token yok.";
        else if (number.Length == 10 && IsVkn(number))
            answer["vkn"] = number;
        else if (number.Length == 11 && IsTckn(number))
            answer["tckn"] = number;
        else
            answer["cevap"] = answer["hataDetayBilgisi"] = "Geçersiz VKN/TCKN: " + number;
        if (!answer.ContainsKey("cevap"))
        {
            answer["cevap"] = "İşlem Başarılı!";
            answer["durumSonuc"] = true;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }

    static string text(JsonElement e, string name)
    {
        return e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
    }

    /// <summary>
    /// The check digit of a tax number: each of the first nine digits is shifted by its place,
    /// weighted by a power of two mod 9, and the last digit completes the sum to a multiple of ten.
    /// </summary>
    public static bool IsVkn(string n)
    {
        if (!n.All(char.IsDigit)) return false;
        int sum = 0;
        for (int i = 0; i < 9; i++)
        {
            int t = (n[i] - '0' + 9 - i) % 10;
            int v = t * (1 << (9 - i)) % 9;
            sum += t != 0 && v == 0 ? 9 : v;
        }
        return (10 - sum % 10) % 10 == n[9] - '0';
    }

    /// <summary>
    /// An identity number: no leading zero, the tenth digit from the odd and even places, the
    /// eleventh the last digit of the sum of the first ten.
    /// </summary>
    public static bool IsTckn(string n)
    {
        if (!n.All(char.IsDigit) || n[0] == '0') return false;
        int[] d = n.Select(c => c - '0').ToArray();
        int odd = d[0] + d[2] + d[4] + d[6] + d[8], even = d[1] + d[3] + d[5] + d[7];
        return ((odd * 7 - even) % 10 + 10) % 10 == d[9] && d.Take(10).Sum() % 10 == d[10];
    }
}
