using System;
using System.Data.SqlClient;
using lordetra.Data;
using dortarel.server;
using lordetra.Production.Utility;

namespace dortarel.Data
{
    /// <summary>
    /// Connections the models open beside the shared one of the data service: connection to the
    /// application's own database, vegaConnection to the Vega ERP database (as UserSettings reads it
    /// from the named value VEGADB) and firmaPrefix, the company prefix of the ERP table
    /// names. The connections are created closed; the callers open and close them.
    /// </summary>
    public class BaseConnection : IDisposable
    {
        public SqlConnection connection;

        private SqlConnection vega;
        private string prefix;

        /// <summary>
        /// A new connection to the database the data service is on (a copy of its connection, so
        /// the password comes along), or to the local connection string when no data service is
        /// set yet.
        /// </summary>
        public BaseConnection()
        {
            SqlConnection shared = null;
            try
            {
                shared = DataService.get().getConnection();
            }
            catch (Exception)
            {
                // no data service yet
            }

            if (shared != null)
                connection = (SqlConnection)((ICloneable)shared).Clone();
            else
                connection = new SqlConnection(ConnectionStringProvider.getLocalConnectionString());
        }

        public BaseConnection(string connectionString)
        {
            connection = new SqlConnection(connectionString);
        }

        /// <summary>
        /// The Vega ERP database, made on first use from the server, database, user and password
        /// that UserSettings reads from the named value VEGADB. Without that value the connection
        /// has no connection string, and opening it throws.
        /// </summary>
        public SqlConnection vegaConnection
        {
            get
            {
                if (vega == null)
                {
                    UserSettings settings = UserSettings.Instance;
                    // Read once: initialising again would undo the linked server name that the
                    // integration sets after reading the settings.
                    if (settings.VegaDB == null)
                        settings.Initialize();
                    if (String.IsNullOrEmpty(settings.VegaDB))
                        vega = new SqlConnection();
                    else
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                        builder.DataSource = settings.LinkedVegaSunucu ?? "";
                        builder.InitialCatalog = settings.VegaDB;
                        builder.UserID = settings.LinkedVegaUserId ?? "";
                        builder.Password = settings.LinkedVegaPassword ?? "";
                        vega = new SqlConnection(builder.ConnectionString);
                    }
                }
                return vega;
            }
        }

        /// <summary>
        /// The company prefix of the ERP tables ("{prefix}TBLSTOKLAR"): the named value
        /// FirmaPrefix, the same one UserSettings.FirmaPrefix is read from.
        /// </summary>
        public string firmaPrefix
        {
            get
            {
                if (prefix == null)
                    prefix = DataService.get().getNamedValue("FirmaPrefix") ?? "";
                return prefix;
            }
        }

        public void Dispose()
        {
            if (connection != null) connection.Dispose();
            if (vega != null) vega.Dispose();
        }
    }
}
