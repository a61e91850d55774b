// Stand-in for the e-invoice service (vePosFatura) that vePosFaturaController calls over HTTP at
// http://<Feature.EFaturaSqlServer>:8787/api/Home/...: the calls the program makes (Index,
// TekAdisyonGonder, TekFaturaGonder) are answered from what they send, each document sent is
// written as one line to the --out file.
// Start: dotnet EFatura.dll --host 127.0.0.1 --port 8787 --out sent.txt
using System.Net;
using System.Text;
using System.Text.Json;

namespace EFaturaStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        string host = "127.0.0.1", outFile = "sent.txt";
        int port = 8787;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--host") host = args[++i];
            else if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--out") outFile = args[++i];
        }
        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + host + ":" + port + "/api/Home/");
        listener.Start();
        Console.WriteLine("e-invoice stand-in listening on " + host + ":" + port + ", sent documents in " + outFile);
        while (true)
        {
            var ctx = listener.GetContext();
            try { Answer(ctx, outFile); }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally { ctx.Response.Close(); }
        }
    }

    /// <summary>
    /// Index says the service runs; TekAdisyonGonder (ebillHeadId) and TekFaturaGonder
    /// (invoiceHeadId) send the document of that id: ResultCode 1 for a positive id, else 0.
    /// </summary>
    static void Answer(HttpListenerContext ctx, string outFile)
    {
        string action = ctx.Request.Url.AbsolutePath.Substring("/api/Home/".Length);
        string idName = action == "TekAdisyonGonder" ? "ebillHeadId" : action == "TekFaturaGonder" ? "invoiceHeadId" : null;
        object reply;
        if (action == "Index")
            reply = new { ResultCode = 1, Message = "vePosFatura servisi çalışıyor", DataJSON = (object)null };
        else if (idName != null)
        {
            string value = ctx.Request.QueryString[idName];
            if (int.TryParse(value, out int id) && id > 0)
            {
                File.AppendAllText(outFile, action + " " + idName + "=" + id + Environment.NewLine);
                reply = new { ResultCode = 1, Message = (idName == "ebillHeadId" ? "Adisyon " : "Fatura ") + id + " gönderildi", DataJSON = (object)new { Id = id } };
            }
            else
                reply = new { ResultCode = 0, Message = idName + " geçersiz: " + value, DataJSON = (object)null };
        }
        else
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
        byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.OutputStream.Write(body, 0, body.Length);
    }
}
