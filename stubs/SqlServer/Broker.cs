// Stand-in for Microsoft SQL Server: the Service Broker statements that SqlDependency.Start sends
// (its notification procedure, queue, service and dialog, then WAITFOR (RECEIVE ...) on the queue).
// The queue stays empty: a WAITFOR returns no message when its TIMEOUT has passed.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public partial class Session
{
    /// <summary>Runs a batch of SqlDependency's listener; false for any other batch.</summary>
    bool Broker(string text, bool rpc)
    {
        if (!text.Contains("SqlQueryNotification", StringComparison.OrdinalIgnoreCase)) return false;
        if (text.Contains("WAITFOR", StringComparison.OrdinalIgnoreCase))
        {
            var m = Regex.Match(text, @"TIMEOUT\s+(@\w+|\d+)", RegexOptions.IgnoreCase);
            object t = m.Success && m.Groups[1].Value.StartsWith("@") ? rpcParams.GetValueOrDefault(m.Groups[1].Value.ToLowerInvariant()) : m.Groups[1].Value;
            Thread.Sleep((int)Math.Clamp(Convert.ToInt64(t ?? 0), 0, 600000));
            w.ColMetadata(new List<Col> { new Col { Name = "message_type_name" }, new Col { Name = "conversation_handle", Kind = 'g' }, new Col { Name = "message_body" } }, false);
            w.Done(rpc ? (byte)0xFF : (byte)0xFD, 0x10, 0xC1, 0);
        }
        else w.Done(rpc ? (byte)0xFF : (byte)0xFD, 0, 0, 0);
        if (!rpc) return true;
        w.U8(0x79); w.I32(0);
        // BEGIN DIALOG @dialog_handle gives the new conversation's handle back as an output parameter.
        foreach (Match p in Regex.Matches(text, @"BEGIN\s+DIALOG\s+(@\w+)", RegexOptions.IgnoreCase))
        {
            w.U8(0xAC); w.U16(1); w.BVarChar(p.Groups[1].Value); w.U8(1); w.I32(0); w.U16(0);
            w.U8(0x24); w.U8(16); w.U8(16); w.Raw(Guid.NewGuid().ToByteArray());
        }
        w.Done(0xFE, 0, 0xE0, 0);
        return true;
    }
}
