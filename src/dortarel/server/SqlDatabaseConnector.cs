/*
 * Makes sure the database named in a connection string exists and carries the current schema
 * before the connection is used. Open checks for the database over a separate connection to
 * master. A missing database is created, scripted and, outside integration mode, filled with
 * default data. An existing one is upgraded when the value stored under DB_VERSION differs from
 * the SHA-256 of the current script file. The loaded script text, the logger and the message flag
 * are static and shared by all callers.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using lordetra.Data;
using lordetra.Log;
using dortarel;

namespace dortarel.server
{
    public class SqlDatabaseConnector
    {
        private const string EMPTY_STRING = "";
        private static string embeddedScript = EMPTY_STRING;

        /// <summary>
        /// Set through suppressMessages; while true, MessageBoxShow shows nothing but logging still
        /// happens.
        /// </summary>
        private static bool messagesSuppressed = false;
        private static ILogOutput logger;

        /// <summary>
        /// Swaps the Initial Catalog value for master, e.g. "Data Source=s;Initial
        /// Catalog=shop;User ID=u" becomes "Data Source=s;Initial Catalog=master;User ID=u". The +1
        /// keeps the '=' that follows the keyword, so spaces around it are not handled. The keyword
        /// must be spelled exactly and followed later by a ';', or ArgumentException is thrown.
        /// </summary>
        public static string getMasterConnection(string conStr)
        {
            string lookFor = "Initial Catalog";
            int eqindex = conStr.IndexOf(lookFor);

            if (eqindex == -1)
                throw new ArgumentException();

            int endindex = conStr.IndexOf(';', eqindex);
            if (endindex == -1)
                throw new ArgumentException();

            return conStr.Substring(0, eqindex + lookFor.Length + 1) + "master" + conStr.Substring(endindex);
        }
        /// <summary>
        /// Counts sysdatabases rows matching the catalog name over its own master connection, which
        /// is disposed even if the query fails; true only for a count of exactly 1.
        /// </summary>
        public static bool IsDatabaseExists(SqlConnection con)
        {
            string conStr = getMasterConnection(con.ConnectionString);
            SqlConnection mascon = new SqlConnection(conStr);
            SqlData masterSql;
            try
            {
                mascon.Open();
            }
            catch (Exception)
            {
                throw;
            }
            object result;
            try
            {
                masterSql = SqlDataFactory.createSqlData(mascon);
                result = masterSql.getSqlValue("select COUNT(*) from sysdatabases where [name]=@par1", getDatabaseName(con.ConnectionString));
            }
            finally
            {
                mascon.Dispose();
            }
            return DataService.getInt(result, 0) == 1;
        }

        private static ILogOutput getLogger()
        {
            // Created on first use and then shared, writing to a file in the temp directory.
            if (logger == null)
                logger = new TextLog(Path.GetTempPath() + "sefim.log");
            return logger;
        }

        private static string getLoggableConnectionString(string conStr)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(conStr);
            builder.Remove("Password");
            return builder.ConnectionString;
        }

        private static string quoteName(string name)
        {
            // Bracket-quotes an identifier and doubles any ']', e.g. a]b becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        public static string getDatabaseName(string conStr)
        {
            string lookFor = "Initial Catalog";
            int eqindex = conStr.IndexOf(lookFor);

            if (eqindex == -1)
                throw new ArgumentException();

            int endindex = conStr.IndexOf(';', eqindex);
            if (endindex == -1)
                throw new ArgumentException();

            // Takes the text between the keyword and the next ';' and trims spaces and '=', e.g.
            // "Initial Catalog = shop;" yields "shop".
            eqindex += lookFor.Length;
            conStr = conStr.Substring(eqindex, endindex - eqindex);
            conStr = conStr.Trim(new char[] { ' ', ';', '=' });
            return conStr;
        }
        public static void CreateDataBase(SqlConnection con)
        {
            string conStr = getMasterConnection(con.ConnectionString);
            SqlConnection mascon = new SqlConnection(conStr);
            mascon.Open();
            SqlData dbMaster =
                SqlDataFactory.createSqlData(mascon);
            string dbName = getDatabaseName(con.ConnectionString);
            string createSql = string.Format("CREATE DATABASE {0}", quoteName(dbName));
            // When that directory exists, the data and log files go to the root of drive D and are
            // named after the database, with single quotes doubled for the file path literal.
            if (Directory.Exists(@"d:\app3"))
            {
                createSql =
string.Format(@"CREATE DATABASE {0} ON (NAME={1}, FILENAME='D:\{3}.mdf') 
LOG ON (NAME={2}, FILENAME='D:\{3}.ldf')", quoteName(dbName), quoteName(dbName + "_dat"), quoteName(dbName + "_log"), dbName.Replace("'", "''"));

            }

            dbMaster.executeSql(createSql);
            mascon.Dispose();
        }

        public static string getDatabaseVersion(SqlConnection con)
        {
            SqlData sqldata = SqlDataFactory.createSqlData(con);
            try
            {
                return sqldata.getNamedValue("DB_VERSION");
            }
            catch (Exception)
            {
                // Any failure while reading reports version "0", which matches neither a
                // 64-character hash nor the empty string, so IsDatabaseUpdate returns false.
                return "0";
            }
        }

        public static string getDatabaseScript(bool isIntegration = false)
        {
            // Cached in a static field: after the first load the isIntegration flag is ignored.
            // getDatabaseContinueScript does not use this field.
            if (string.IsNullOrEmpty(embeddedScript))
            {
                if (isIntegration)
                {
                    embeddedScript = File.ReadAllText(DataService.getAppDir() + "service\\entegrasyon.sql");
                }
                else
                {
                    embeddedScript = File.ReadAllText(DataService.getAppDir() + "service\\database.sql");

                }
            }
            return embeddedScript;
        }

        public static string getDatabaseContinueScript()
        {
            // Read from disk on each call, unlike the cached main script.
            string continueScript = File.ReadAllText(DataService.getAppDir() + "service\\databasecontinue.sql");

            return continueScript;
        }


        public static bool IsDatabaseUpdate(SqlConnection con, bool isIntegration = false)
        {
            string sqlmodate = getDatabaeSqlModDate(isIntegration);
            string versiyon = getDatabaseVersion(con);

            if (versiyon == null)
                versiyon = "0";
            // Up to date only when the stored text equals the freshly computed hash exactly.
            return versiyon.Equals(sqlmodate);
        }

        /// <summary>
        /// The version is the SHA-256 of the integration script or, otherwise, of the continue
        /// script, written as 64 uppercase hex digits without dashes. In non-integration mode
        /// database.sql is not hashed, so edits to it alone do not trigger an upgrade. An empty
        /// file gives an empty string.
        /// </summary>
        private static string getDatabaeSqlModDate(bool isIntegration = false)
        {
            string fileStr = "";
            if (isIntegration)
            {
                fileStr = File.ReadAllText(DataService.getAppDir() + "service\\entegrasyon.sql");
                if (string.IsNullOrEmpty(fileStr))
                    return string.Empty;
            }
            else
            {
                fileStr = File.ReadAllText(DataService.getAppDir() + "service\\databasecontinue.sql");
                if (string.IsNullOrEmpty(fileStr))
                    return string.Empty;
            }

            using (SHA256Managed sha256 = new SHA256Managed())
            {
                byte[] text = Encoding.UTF8.GetBytes(fileStr);
                byte[] hash = sha256.ComputeHash(text);
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
        private static void MessageBoxShow(string p)
        {
            if (messagesSuppressed)
                return;

            InfoForm.showMessage(p, 3, false);
        }

        /// <summary>
        /// The main script runs on every upgrade, not just at creation, followed by the continue
        /// script outside integration mode. The hash is stored only after both finish, so an Abort
        /// in the runner leaves the old version in place and the next Open tries again.
        /// </summary>
        public static void Update(SqlConnection con, bool isIntegration = false)
        {
            // database.sql dosyasından okunup ilk defa veritabanı oluşturuluyor
            SQLScriptRunner.run(con, getDatabaseScript(isIntegration), getLogger());
            // databasecontinue.sql dosyasından okunup devam eden scripteler
            if(!isIntegration)
                SQLScriptRunner.run(con, getDatabaseContinueScript(), getLogger());
            // devam scripti okunup sqlData.DB_VERSION te kaydediliyor.
            SqlData sqldata = SqlDataFactory.createSqlData(con);
            sqldata.setNamedValue("DB_VERSION", getDatabaeSqlModDate(isIntegration), isIntegration);
        }

        public static void Open(SqlConnection con, bool isIntegration = false)
        {
            try
            {
                // The existence check uses only the connection string, so con is still closed here
                // and is opened in each branch.
                if (!IsDatabaseExists(con))
                {
                    getLogger().log("Database NOT Exists = " + getLoggableConnectionString(con.ConnectionString));
                    MessageBoxShow(i18n.i18n.t("Veritabanı mevcut degil oluşturulacak."));
                    CreateDataBase(con);
                    con.Open();
                    Update(con, isIntegration);
                    // Default data is loaded only right after creation, never during a later
                    // upgrade.
                    if (!isIntegration)
                        CreateDefaultData(con);
                }
                else
                {
                    con.Open();
                    if (!IsDatabaseUpdate(con, isIntegration))
                    {
                        getLogger().log("Database NOT up to date = " + getLoggableConnectionString(con.ConnectionString));
                        // Eger veritabanı güncel degilse veritabanı update methodu 
                        MessageBoxShow(i18n.i18n.t("Veritabanı GÜNCEL degil güncelleştirilecek."));
                        Update(con, isIntegration);
                    }
                }

            }
            catch (Exception e)
            {
                getLogger().log("Open Failed = " + e);
                MessageBoxShow("Open Failed = " + e);
                throw;

            }

        }

        public static string getDefaultDataScript()
        {
            return File.ReadAllText(
                DataService.getAppDir() + "service\\defaultdata.sql");
        }

        private static void CreateDefaultData(SqlConnection con)
        {
            SQLScriptRunner.run(con, getDefaultDataScript(), getLogger());
        }

        public static void suppressMessages(bool p)
        {
            messagesSuppressed = p;
        }
    }
}
