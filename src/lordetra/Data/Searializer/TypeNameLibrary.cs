/*
 * Maps types to the short names written before each serialized value, and names back to types.
 * Writing falls back to a type's full name when the type is not in the table. Reading accepts only
 * names in the table, so such a value cannot be read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using lordetra.Data.SocketData;

namespace lordetra.Data.Searializer
{
    public class TypeNameLibrary
    {
        private static Assembly[] registeredAssemblies =
        {
            typeof(System.Data.DataRow).Assembly
        };

        /// <summary>
        /// Both ends of a connection need this same table. Each type appears once, so lookup in
        /// either direction is unambiguous, and the long entry uses its full name as its key.
        /// </summary>
        private static Dictionary<string, Type> knownTypes = new Dictionary<string,Type>(){
            {"~?0?~", typeof(SocketRequest)}, 
            {"~?1?~", typeof(string)}, 
            {"~?2?~", typeof(DataTable)}, 
            {"~?3?~", typeof(DataTableTemplate)}, 
            {"~?4?~", typeof(string[])}, 
            {"~?6?~", typeof(Object[])}, 
            {"~?7?~", typeof(int)}, 
            {"~?8?~", typeof(DataSet)}, 
            {"~?9?~", typeof(decimal)}, 
            {"~?.?~", typeof(bool)}, 
            {"~?,?~", typeof(ModifedValue[])}, 
            {"~?;?~", typeof(ModifedValue)}, 
            {"~?<?~", typeof(DateTime)}, 
            {"~?>?~", typeof(DataRow)}, 
            {"~?@?~", typeof(Order)}, 
            {"~?#?~", typeof(DBNull)}, 
            {"~?$?~", typeof(PrintJobInfo)}, 
            {"~?a?~", typeof(float)}, 
            {"~?b?~", typeof(double)}, 
            {"~?c?~", typeof(RemoteError)},
            {"System.Int64", typeof(long)}};

        public static string getShortName(Type t)
        {
            foreach (KeyValuePair<string, Type> p in knownTypes)
            {
                if (t == p.Value)
                    return p.Key;
            }
            return t.FullName;
        }

        public static Type getType(string typeName)
        {
            // Unknown names throw rather than returning null, so deserialize never proceeds
            // without a type.
            if (knownTypes.ContainsKey(typeName))
                return knownTypes[typeName];

            throw new ApplicationException(typeName + " tipi kayitli degil");
        }

    }
}
