/*
 * Holds the logged-in user's session in static fields, so every LoginModel instance and the static
 * getters share one login. Authenticate resolves this machine's host name and IPv4 address and
 * looks the user up by key. It can refuse the login when the user is recorded on another machine;
 * otherwise it stores the user's name, price list, password and drawer port and rebuilds the
 * PermissionModel singleton. logOut empties those fields and resets permissions, and getLoginValid
 * reports whether a user key is stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using lordetra.Data;
using lordetra.Log;
using dortarel.Properties;

namespace lordetra.Model
{
    public class LoginModel : BaseModel
    {
        /// <summary>
        /// Empty means nobody is logged in; getLoginValid checks this field alone.
        /// </summary>
        private static string currentUserKey="";
        private static String userName = "";
        private static String priceListName="";
        private static String password="";
        private static string ipAddress="";
        private static string machineName="";
        private static string drawerPort = "";
        /// <summary>
        /// setExit only ever sets this to true, and logOut leaves it unchanged.
        /// </summary>
        private static bool exit = false;

        public LoginModel()
        {
            LogManager.log("Login model initialized");
        }
        public bool Authenticate(string userKey,string modul="")
        {

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            List<IPAddress> list = new List<IPAddress>();
            IPAddress[] addressList = host.AddressList;
            // Each IPv4 address overwrites the one before it, so the last one in the host's list
            // wins; when there is none, ipAddress keeps whatever it held before.
            foreach (IPAddress ip in addressList)
            {
                if ((ip.AddressFamily == AddressFamily.InterNetwork))
                    ipAddress = ip.ToString();
            }
            machineName = host.HostName;
            DataRow user =  DataService.get().getUserRow(userKey);
            if (user == null)
                return false;
            else
            {
                // The permission singleton must exist for this user before the permission check
                // below reads it.
                PermissionModel.createInstance(user["UserName"].ToString());
                
                bool tekmakinaUserazlayan = PermissionModel.getInstance().hasPermissonFor(Permissions.TekMakinadaKullanılabilsin);
                // The single-machine check runs only for the Sefim module, and only for users who
                // hold that permission or are named Admin.
                if (modul == "Sefim" && (tekmakinaUserazlayan || user["UserName"].ToString() == "Admin"))
                {
                    string macName = DataService.get().GetUserLoginCheck(user["UserName"].ToString());
                    if (macName != null)
                    {
                        if (macName != machineName + " (" + ipAddress + ")")
                        {
                            MsgBox.Show(i18n.i18n.t(user["UserName"].ToString() + " kullanıcı başka bir makinede oturum açmıştır..." + macName));
                            return false;
                        }
                    }
                    // When no login is recorded, this machine is recorded for the user.
                    if (macName == null)
                        DataService.get().addUserLogin(user["UserName"].ToString(), machineName, ipAddress);
                }
                // The user fields are written only after every check has passed, so a rejected
                // login leaves the previous user's key, name and settings in place.
                currentUserKey = userKey;
                userName = user["UserName"].ToString();
                priceListName = DataService.getString(user["ProductTemplate"]);
                password = user["Password"].ToString();
                drawerPort = user["DrawerPort"].ToString();
                PermissionModel.createInstance(userName);
                return true;
            }
        }

        public bool getIsLoginNeeded()
        {
            return SettingsModel.getGarsonSor();
        }

        public static bool getLoginValid()
        {
            return !String.IsNullOrEmpty(currentUserKey) ;
        }

        public static PermissionModel getPermissonModel()
        {
           return PermissionModel.getInstance();
        }

        /// <summary>
        /// Throws instead of returning an empty name when no user is logged in.
        /// </summary>
        public static string getUserName()
        {
            if(String.IsNullOrEmpty(userName))
                throw new InvalidOperationException("username boş olamaz.");
            return userName;

        }

        public static string getPassword()
        {
            if (String.IsNullOrEmpty(userName))
                throw new InvalidOperationException("şifre boş olamaz.");
                return password;
        }

        public static string getDrawerPort()
        {
           return  drawerPort;
        }

        /// <summary>
        /// Resets the session and replaces the permission singleton through PermissionModel.clear,
        /// so getLoginValid returns false afterwards.
        /// </summary>
        internal static void logOut()
        {
            currentUserKey = "";
            userName = "";
            priceListName = "";
            ipAddress = "";
            machineName = "";
            drawerPort = "";
            PermissionModel.clear();
        }

        internal static string getCurrentUserKey()
        {
            return currentUserKey;
        }

        public static string getPriceListName()
        {
            return priceListName;
        }
        public static bool getExit()
        {
            return exit;
        }
        public void setExit()
        {
            exit = true;
        }

    }
}
