/*
 * Turns each comma-separated entry in a row's Options field into an extra row of its own, so
 * options can be listed and routed like products. expand appends these rows to a copy of the
 * table, after all the original rows. It tags them through the Comment column so hasSplitMark can
 * pick them out later.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;

namespace lordetra.Printing
{
    public class OptionExpander
    {
        static string SPLIT_MARK = "SPLIT_OPTIONS";
        public static DataTable expand(DataTable table) {

            DataTable retval = table.Copy();
            // Loops over the original table, so appended rows are never expanded again.
            for (int i = 0; i < table.Rows.Count; i++) {
                string optionstr = DataService.getString(table.Rows[i]["Options"]);
                if (string.IsNullOrEmpty(optionstr)) continue;
                string[] options = optionstr.Split(new char[] {','});
                foreach (string option in options) {
                    // Spaces and stray commas are trimmed. Empty entries, such as the middle one
                    // in "a,,b", are skipped.
                    string sourceString = option.Trim(new char[]{' ',','});
                    if (string.IsNullOrEmpty(sourceString)) continue;
                    addOptionsAsARow(retval, table.Rows[i], sourceString);
                } 
            } 
            return retval;
        }

        private static void addOptionsAsARow(DataTable retval, DataRow sourceRow, string sourceString)
        {
            // Starts from the source row's values. It then zeroes the prices so the option adds
            // nothing to totals, and overwrites Comment with the marker, which replaces any
            // original comment.
            DataRow row = retval.Rows.Add(sourceRow.ItemArray);
            row["Options"] = "";
            row["OriginalPrice"] = 0;
            row["Price"] = 0;
            row["Quantity"] = OptionParser.GetSecenekMiktar(sourceString);
            row["ProductName"] = OptionParser.GetSecenekAdi(sourceString);
            row["Comment"] = SPLIT_MARK;
        }

        internal static bool hasSplitMark(DataRow dr)
        {
            return SPLIT_MARK.Equals(DataService.getString(dr["Comment"]));
        }
    }
}
