/*
 * Holds company, period, depot, branch and cash-desk ids, together with LinkedVega connection
 * details, in one process-wide instance. Initialize must run before the properties are read,
 * because it loads them from named values through DataService. VEGADB is stored as Base64 text of
 * a semicolon-separated connection string and is split into its database, server, user and
 * password parts.
 */
using System;
using System.Data;
using System.Text;
using lordetra.Data;

namespace lordetra.Production.Utility
{
    public sealed class UserSettings
    {
        /// <summary>
        /// The constructor is private, so Instance is the only way to get an object.
        /// </summary>
        UserSettings()
        {
        }

        /// <summary>
        /// The object is created by Nested's static field on first access, and the runtime's type
        /// initialization makes that happen once.
        /// </summary>
        public static UserSettings Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Calling Initialize again reloads every value. The LinkedVega parts are only overwritten
        /// when VEGADB exists and contains the matching keys.
        /// </summary>
        public void Initialize()
        {
            Instance.FirmaPrefix = DataService.get().getNamedValue("FirmaPrefix");
            Instance.DonemPrefix = DataService.get().getNamedValue("DonemPrefix");
            Instance.FirmaId = DataService.get().getNamedValue("FirmaId");
            Instance.DonemId = DataService.get().getNamedValue("DonemId");
            Instance.DepoId = DataService.get().getNamedValue("DepoId");
            Instance.SubeId = DataService.get().getNamedValue("SubeId");
            Instance.KasaId = DataService.get().getNamedValue("KasaId");
            Instance.LinkedVega = DataService.get().getNamedValue("LinkedVega");

            // When VEGADB is absent, VegaDB becomes "" while LinkedVegaSunucu, LinkedVegaUserId
            // and LinkedVegaPassword keep whatever they held before.
            if (DataService.get().getNamedValue("VEGADB") != null)
            {
                byte[] data = Convert.FromBase64String(DataService.get().getNamedValue("VEGADB"));
                string vegadb = Encoding.UTF8.GetString(data);
                // Each "key=value" segment is split on '=' and matched by exact key. Segments with
                // other keys, and an empty segment after a trailing ';', are skipped.
                string[] vegadbParams = vegadb.Split(';');
                foreach (string ss in vegadbParams)
                {
                    string[] deger = ss.Split('=');
                    if (deger[0] == "Initial Catalog") Instance.VegaDB = deger[1];
                    if (deger[0] == "Data Source") Instance.LinkedVegaSunucu = deger[1];
                    if (deger[0] == "User ID")
                    {
                        Instance.LinkedVegaUserId = deger[1];
                    }
                    if (deger[0] == "Password")
                    {
                        Instance.LinkedVegaPassword = deger[1];
                        // Trailing whitespace is trimmed from the password value only.
                        Instance.LinkedVegaPassword = Instance.LinkedVegaPassword.TrimEnd();
                    }

                }
            }
            else
                Instance.VegaDB = "";
        }




        class Nested
        {
            /// <summary>
            /// The empty static constructor keeps instance from being created before Nested is
            /// first used.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly UserSettings instance = new UserSettings();
        }




        public string FirmaPrefix { get; set; }
        public string DonemPrefix { get; set; }
        public string FirmaId { get; set; }
        public string DonemId { get; set; }
        public string DepoId { get; set; }
        public string SubeId { get; set; }
        public string KasaId { get; set; }

        

        public string VegaDB { get; set; }
        public string LinkedVega { get; set; }
        public string LinkedVegaSunucu { get; set; }
        public string LinkedVegaUserId { get; set; }
        public string LinkedVegaPassword { get; set; }
    }
}
