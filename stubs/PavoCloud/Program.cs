// Stand-in for the Pavo cloud service that PavoServices (src/dortarel/Model/PavoService/Pavo.cs)
// calls at the base URL its caller passes. POST /api/User/login with {"password": ...} gives a new
// token when the password is the account's (--password), else 401 with a message; every
// /api/Pavo/... call needs "Authorization: Bearer <token>" (else 401). SendPhoneOrderPavoCloud
// signs a terminal (serial number) up for phone orders, GetPairingCode gives a terminal its pairing
// code (the same one each time), CalcelPhoneOrderPavoCloud records a phone order as cancelled and
// ChekingPhoneOrderPaid lists the signed-up terminals and cancelled orders. Kept in memory.
// Start: dotnet PavoCloud.dll [--port 50040] [--password PASSWORD]
using System.Net;
using System.Text;
using System.Text.Json;

namespace PavoCloudStandIn;

public static class Program
{
    static readonly HashSet<string> tokens = new();
    static readonly Dictionary<string, string> pairingCodes = new();
    static readonly HashSet<string> terminals = new();
    static readonly HashSet<int> cancelled = new();

    public static void Main(string[] args)
    {
        int port = 50040;
        string password = "";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--password") password = args[++i];
        }
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://*:{port}/");
        listener.Start();
        Console.WriteLine($"Pavo cloud stand-in listening on port {port}");
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try { Answer(ctx, password); }
            catch (Exception e) { Console.WriteLine(e.Message); ctx.Response.StatusCode = 400; }
            finally { ctx.Response.Close(); }
        }
    }

    static void Answer(HttpListenerContext ctx, string password)
    {
        string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
        Console.WriteLine(ctx.Request.HttpMethod + " " + path);
        if (ctx.Request.HttpMethod == "POST" && path == "/api/User/login")
        {
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JsonElement request = JsonDocument.Parse(body).RootElement;
            if (!request.TryGetProperty("password", out JsonElement given) || given.GetString() != password)
            {
                Write(ctx, 401, new { message = "Kullanıcı adı veya şifre hatalı." });
                return;
            }
            string token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
            lock (tokens) tokens.Add(token);
            Write(ctx, 200, new { token });
            return;
        }
        if (ctx.Request.HttpMethod != "GET" || !path.StartsWith("/api/Pavo/"))
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        string auth = ctx.Request.Headers["Authorization"] ?? "";
        bool known;
        lock (tokens) known = auth.StartsWith("Bearer ") && tokens.Contains(auth.Substring(7));
        if (!known)
        {
            Write(ctx, 401, new { message = "Geçersiz token." });
            return;
        }
        string serial = ctx.Request.QueryString["serialNumber"] ?? "";
        lock (terminals)
        {
            switch (path.Substring("/api/Pavo/".Length))
            {
                case "GetPairingCode":
                    if (!pairingCodes.ContainsKey(serial)) pairingCodes[serial] = Random.Shared.Next(100000, 1000000).ToString();
                    Write(ctx, 200, new { serialNumber = serial, pairingCode = pairingCodes[serial] });
                    return;
                case "SendPhoneOrderPavoCloud":
                    terminals.Add(serial);
                    Write(ctx, 200, new { serialNumber = serial, signedUp = true });
                    return;
                case "CalcelPhoneOrderPavoCloud":
                    int id = int.Parse(ctx.Request.QueryString["PhoneOrderId"] ?? "0");
                    Write(ctx, 200, new { phoneOrderId = id, cancelled = cancelled.Add(id) });
                    return;
                case "ChekingPhoneOrderPaid":
                    Write(ctx, 200, new { terminals = terminals.ToArray(), cancelled = cancelled.ToArray() });
                    return;
            }
        }
        ctx.Response.StatusCode = 404;
    }

    static void Write(HttpListenerContext ctx, int status, object answer)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
