/*
 * Reads and writes string settings as values under a fixed HKEY_CURRENT_USER key; the typed
 * getters and setters for single settings are built on getValue and setValue. Entries in the
 * application config's appSettings are copied at construction and take precedence: getValue
 * returns them without reading the registry. setValue only writes the registry, so a setting
 * defined in the config file cannot be changed through this class.
 */
using System;
using System.Data;
using Microsoft.Win32;

namespace lordetra.Data
{

    public class RegistryLocalSettings : ILocalSettingsProvider
    {

        const string REG_ROOT = "Software\\Vega\\VR\\Setting";

        System.Collections.Generic.Dictionary<string, string> appConf = new System.Collections.Generic.Dictionary<string, string>();

        public RegistryLocalSettings()
        {
            foreach (String s in System.Configuration.ConfigurationManager.AppSettings.AllKeys)
            {
                appConf.Add(s, System.Configuration.ConfigurationManager.AppSettings[s]);
            }
        }

        #region ILocalSettingsProvider Members
        public void setValue(string valueName, string val)
        {
            // CreateSubKey opens the key and creates it if it is absent, so a missing key path is
            // created instead of causing a failure.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_ROOT);

            // A null value deletes the setting. Deleting a value that does not exist throws, and
            // that exception is swallowed.
            if (val == null)
            {
                try
                {
                    key.DeleteValue(valueName);
                }
                catch (Exception)
                {
                }
            }
            else
                key.SetValue(valueName, val);

            key.Close();
        }


        /// <summary>
        /// Config entries win and ignore defaultValue. Otherwise the registry value is returned, or
        /// defaultValue when the value is absent, which can be null.
        /// </summary>
        public string getValue(string valueName, string defaultValue)
        {
            if (appConf.ContainsKey(valueName))
            {
                return appConf[valueName];
            }
            RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_ROOT);
            Object val = key.GetValue(valueName, defaultValue);
            key.Close();

            return val == null ? null : val.ToString();
        }

        #endregion

        public int getButtonSize()
        {
            return DataService.StringToInt(getValue("ButtonSize", "0"));
        }

        public void setButtonSize(int p)
        {
            setValue("ButtonSize", p.ToString());
        }

        public string getActiveProductTemplate()
        {
            return getValue("ActiveProductTemplate", "");
        }

        public void setActiveProductTemplate(string s)
        {
            setValue("ActiveProductTemplate", s);
        }

        public string getDigipanPort()
        {
            return getValue("Digipan_Port", "digipanqueue");
        }

        public int getDigipan_QueueSize()
        {
            string siz =  getValue("Digipan_QueueSize", "16");
            int r = DataService.StringToInt(siz);
            // A result below 1 is raised to 1.
            if (r<1)
                r = 1;
            return r;
        }

        public int getDigipan_RollMessagePeriod()
        {
            string siz =  getValue("Digipan_RollMessagePeriod", "5000");
            int r = DataService.StringToInt(siz);
            // A result below 1000 is raised to 1000; the default is 5000.
            if (r<1000)
                r = 1000 ;
            return r;
        }

        public bool getGarsonSor()
        {
            // Reads through DataService.getLocalSettings() instead of this object. It accepts "1"
            // or Boolean.TrueString ("True", case-sensitive) as true, and setGarsonSor writes "1"
            // or "0" through the same provider.
            string s = DataService.getLocalSettings().getValue("garsonSor", "0");
            return Boolean.TrueString.Equals(s) || "1".Equals(s);
        }

        public void setGarsonSor(bool p)
        {
            if (p)
                DataService.getLocalSettings().setValue("garsonSor", "1");
            else
                DataService.getLocalSettings().setValue("garsonSor", "0");
        }

        public void setAutoPrintOnPayment(bool p)
        {
            if (p)
                setValue("AutoPrintOnPayment", "1");
            else
                setValue("AutoPrintOnPayment", "0");
        }

        public bool getAutoPrintOnPayment()
        {
            // Only the exact text "1" counts as true, and an unset value reads as "0", which is
            // false.
            return "1".Equals(getValue("AutoPrintOnPayment", "0"));
        }

        public bool isPhoneOrderProductsFirst()
        {
            // The default is "1", so this is true until another value is stored.
            return "1".Equals(getValue("PhoneOrderProductsFirst", "1"));
        }

        public decimal getMaxDiscountRate()
        {
            return DataService.getDecimal(getValue("MaxDiscountRate", "50"));
        }

        /// <summary>
        /// Lists only the registry values under the key. appSettings overrides are not included,
        /// even though getValue would return them.
        /// </summary>
        public DataTable getAllSettings()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_ROOT);
            string[] valueNames = key.GetValueNames();
            DataTable result = new DataTable("list");
            result.Columns.Add("Name", typeof(string));
            result.Columns.Add("Value", typeof(string));
            foreach (string s in valueNames)
            {
                result.Rows.Add(new object[]{
                    s, key.GetValue(s)
                });
            }
            return result;
        }

        public int getDigipan_MonitorId()
        {
            return DataService.getInt(getValue("Digipan_MonitorId", "1"), 1);
        }

        public int getIntValue(string key, int defv)
        {
            return DataService.getInt(getValue(key, "acasdcs"), defv);
        }
    }
}
