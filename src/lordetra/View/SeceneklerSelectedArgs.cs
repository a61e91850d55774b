using System.Data;

namespace lordetra.View
{

#pragma warning disable CS1970 // Delegate type is not CLSCompliant
    /// <summary>
    /// editingRow carries the order row being edited.
    /// </summary>
    public delegate void SeceneklerSelectedHandler(SeceneklerSelectedArgs e, DataRow editingRow);
#pragma warning restore CS1970 // Delegate type is not CLSCompliant
}
