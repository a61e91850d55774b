/*
 * Declares access to local settings. Values can be read and written as strings by name, with a
 * caller-supplied default on reads, or read as integers with a default. Typed getters and setters
 * cover specific settings, and getAllSettings returns every setting as a DataTable.
 */
using System.Data;

namespace lordetra.Data
{
    public interface ILocalSettingsProvider
    {
        void setValue(string valueName, string val);
        string getValue(string valueName, string defaultValue);

        // Screen settings                               
        int getButtonSize();
        void setButtonSize(int p);

        //Digipan Settings
        string getDigipanPort();


        int getDigipan_QueueSize();
        int getDigipan_RollMessagePeriod();

        bool getGarsonSor();
        void setGarsonSor(bool p);

        void setAutoPrintOnPayment(bool p);

        bool getAutoPrintOnPayment();
        bool isPhoneOrderProductsFirst();

        decimal getMaxDiscountRate();

        DataTable getAllSettings();
        int getDigipan_MonitorId();

        int getIntValue(string key, int defv);
    }
}
