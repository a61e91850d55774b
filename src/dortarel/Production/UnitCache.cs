using System;
using System.Collections.Generic;
using System.Data;
using lordetra.Data;

namespace dortarel.Production
{
    /// <summary>
    /// Material units as stored in the Bom table, keyed by material name.
    /// </summary>
    public class UnitCache
    {
        private static Dictionary<string, string> units = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reloads every material's unit from Bom; a material listed with several units keeps the
        /// last one read.
        /// </summary>
        public static void refresh()
        {
            DataTable dt = DataService.get().getDataTableDirectly("SELECT MaterialName, Unit FROM Bom WHERE ISNULL(Unit,'')<>''");
            var fresh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in dt.Rows)
            {
                fresh[DataService.getString(row["MaterialName"])] = DataService.getString(row["Unit"]);
            }
            units = fresh;
        }
    }
}
