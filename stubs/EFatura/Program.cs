// Stand-in for the e-invoice service (vePosFatura) that vePosFaturaController calls over HTTP at
// http://<Feature.EFaturaSqlServer>:8787/api/Home/...: Index says it runs; TekAdisyonGonder sends
// the e-bill of vePosFatura.dbo.BillHeads (read with its BillDetails from the database that --db
// names), writes the document to the --out file and marks it sent (SENTSTATUS 0), and refuses an
// id with no e-bill; TekFaturaGonder, which nothing in the program calls, answers from the id sent.
// Start: dotnet EFatura.dll --host 127.0.0.1 --port 8787 --out sent.txt
//   --db "Data Source=127.0.0.1,1433;Initial Catalog=vePosFatura;User ID=sa;Password=x;"
using System.Data.SqlClient;
using System.Net;
using System.Text;
using System.Text.Json;

namespace EFaturaStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        string host = "127.0.0.1", outFile = "sent.txt", db = null;
        int port = 8787;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--host") host = args[++i];
            else if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--out") outFile = args[++i];
            else if (args[i] == "--db") db = args[++i];
        }
        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + host + ":" + port + "/api/Home/");
        listener.Start();
        Console.WriteLine("e-invoice stand-in listening on " + host + ":" + port + ", sent documents in " + outFile);
        while (true)
        {
            var ctx = listener.GetContext();
            try { Answer(ctx, outFile, db); }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally { ctx.Response.Close(); }
        }
    }

    /// <summary>
    /// Index says the service runs; TekAdisyonGonder (ebillHeadId) sends the e-bill of that id
    /// (SendBill), TekFaturaGonder (invoiceHeadId) answers ResultCode 1 for a positive id, else 0.
    /// </summary>
    static void Answer(HttpListenerContext ctx, string outFile, string db)
    {
        string action = ctx.Request.Url.AbsolutePath.Substring("/api/Home/".Length);
        string idName = action == "TekAdisyonGonder" ? "ebillHeadId" : action == "TekFaturaGonder" ? "invoiceHeadId" : null;
        object reply;
        if (action == "Index")
            reply = new { ResultCode = 1, Message = "vePosFatura servisi çalışıyor", DataJSON = (object)null };
        else if (idName != null)
        {
            string value = ctx.Request.QueryString[idName];
            if (idName == "ebillHeadId" && int.TryParse(value, out int billId))
                reply = SendBill(billId, db, outFile);
            else if (int.TryParse(value, out int id) && id > 0)
            {
                File.AppendAllText(outFile, action + " " + idName + "=" + id + Environment.NewLine);
                reply = new { ResultCode = 1, Message = "Fatura " + id + " gönderildi", DataJSON = (object)new { Id = id } };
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

    /// <summary>
    /// The e-bill Id of vePosFatura.dbo.BillHeads with its BillDetails: number, date, table,
    /// customer with VKN/TCKN, each line's name, quantity and amount, and the total go to the out
    /// file, and the e-bill is marked sent (SENTSTATUS 0). An id with no e-bill gets ResultCode 0.
    /// </summary>
    static object SendBill(int id, string db, string outFile)
    {
        using var con = new SqlConnection(db);
        con.Open();
        SqlCommand command(string sql)
        {
            var c = new SqlCommand(sql, con);
            c.Parameters.AddWithValue("@id", id);
            return c;
        }
        var doc = new StringBuilder("TekAdisyonGonder ebillHeadId=" + id + Environment.NewLine);
        string total;
        using (var head = command("SELECT Evrakno, Tarih, SaticiMasaNo, FirmaAdi, VKN, TCKN, Tutar FROM BillHeads WHERE Id=@id"))
        {
            using var r = head.ExecuteReader();
            if (!r.Read())
                return new { ResultCode = 0, Message = "Adisyon " + id + " bulunamadı", DataJSON = (object)null };
            doc.AppendLine("Evrakno: " + r["Evrakno"] + " Tarih: " + (r["Tarih"] as DateTime?)?.ToString("yyyy-MM-dd HH:mm") + " Masa: " + r["SaticiMasaNo"]);
            doc.AppendLine("Müşteri: " + r["FirmaAdi"] + " VKN: " + r["VKN"] + " TCKN: " + r["TCKN"]);
            total = "Toplam: " + (r["Tutar"] as decimal?)?.ToString("0.00");
        }
        using (var details = command("SELECT Malincinsi, Miktar, Tutar FROM BillDetails WHERE BillHeadId=@id ORDER BY Id"))
        {
            using var r = details.ExecuteReader();
            while (r.Read())
                doc.AppendLine("  " + r["Malincinsi"] + " " + (r["Miktar"] as decimal?)?.ToString("0.###") + " " + (r["Tutar"] as decimal?)?.ToString("0.00"));
        }
        doc.AppendLine(total);
        using (var sent = command("UPDATE BillHeads SET SENTSTATUS=0 WHERE Id=@id"))
            sent.ExecuteNonQuery();
        File.AppendAllText(outFile, doc.ToString());
        return new { ResultCode = 1, Message = "Adisyon " + id + " gönderildi", DataJSON = (object)new { Id = id } };
    }
}
