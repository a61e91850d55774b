/*
 * Holds one branch's settings as plain settable properties with no logic: server, user name and
 * password strings, a Db, the Cari, Banka, Depo, Sube and Kasa objects from the existing comments,
 * and EndTime, company and period strings with their Firma and Donem objects.
 */
using System;

namespace dortarel.Model.Integration
{
    public class BranchDef
    {
        public int Id { get; set; }
        public string Server { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public Db Db { get; set; }

        //entegrasyonda olusan cari
        public Cari SefCustomer { get; set; }

        //entegrasyonda olusan paket cari
        public Cari PaketCustomer { get; set; }

        //entegrasyonda olusan banka
        public Banka Bank { get; set; }

        //entegrasyonda olusan depo
        public Depo Store { get; set; }

        //entegrasyonda olusan sube
        public Sube Branch { get; set; }

        //entegrasyonda olusan kasa
        public Kasa Case { get; set; }

        public DateTime EndTime { get; set; }
        public string Company { get; set; }
        public string Period { get; set; }
        public Firma Firma { get; set; }
        public Donem Donem { get; set; }
        public int Kaynak { get; set; }

        /// <summary>
        /// Like Id and Kaynak, this stays 0 until set.
        /// </summary>
        public int MaliyetHesapSekli { get; set; }
    }
}
