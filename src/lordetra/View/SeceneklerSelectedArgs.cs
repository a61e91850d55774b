/*
 * Declares the options-selected callback and the argument class that wraps the chosen items. The
 * callback receives those items and a DataRow.
 */
using System.Data;

namespace lordetra.View
{

#pragma warning disable CS1970 // Delegate type is not CLSCompliant
    public delegate void SeceneklerSelectedHandler(SeceneklerSelectedArgs e, DataRow editingRow);
#pragma warning restore CS1970 // Delegate type is not CLSCompliant

    /// <summary>
    /// The option names chosen.
    /// </summary>
    public class SeceneklerSelectedArgs
    {
        public System.Collections.Generic.List<string> Items;

        public SeceneklerSelectedArgs(System.Collections.Generic.List<string> items)
        {
            // Stores the list reference as given, without copying, so later changes to that list
            // show through Items.
            Items = items;
        }
    }
}
