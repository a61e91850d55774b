/*
 * Maps .NET value types to small integer type ids and converts values between their string form
 * and typed objects using those ids. getTypeId and getTypeOf translate through the shared static
 * dictionary. convertToObject parses a string according to an id, and convertToString goes the
 * other way by first looking up the object's id. The literal "NULL" stands for DBNull.Value in
 * both directions. int, short and long all share id 1, so short and long values are parsed back as
 * int.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace dortarel.server.Json
{
    public class JsonDataTypeMap
    {
        public const string ISODATEFORMAT = "yyyy-MM-dd'T'HH:mm:ss'Z'";
        private static Dictionary<Type, int> types = new Dictionary<Type, int>
        {
             {typeof(int), 1},
             {typeof(double), 2},
             {typeof(decimal), 3},
             {typeof(string), 4},
             {typeof(DateTime), 5},
             {typeof(bool), 6},
             {typeof(short), 1},
             {typeof(long), 1}
        };

        public const int INTID = 1;
        public const int DOUBBLID = 2;
        public const int DECIMALID = 3;
        public const int STRINGID = 4;
        public const int DATETIMEID = 5;
        public const int BOOLEANID = 6;

        /// <summary>
        /// A parsed date whose year equals this value is replaced by the current local time, e.g.
        /// "1900-01-01T00:00:00Z" converts to DateTime.Now.
        /// </summary>
        private const int NOW = 1900;
        public const string NULL_STRING = "NULL";

        internal static int getTypeId(Type type)
        {

            // Any type outside the table, such as float or byte, is rejected here, which also
            // makes convertToString throw for it.
            if (!types.ContainsKey(type))
                throw new ApplicationException("Type not compatible :" + type.Name);
            return types[type];
        }
        /// <summary>
        /// Returns the first entry whose id matches, in the dictionary's enumeration order. For id
        /// 1 that is one of int, short or long, not a distinct type.
        /// </summary>
        internal static Type getTypeOf(int p)
        {
            foreach (KeyValuePair<Type, int> entry in types)
            {
                if (entry.Value == p)
                {
                    return entry.Key;
                }
            }
            throw new ApplicationException("Type not found");
        }
        /// <summary>
        /// values and types are parallel arrays indexed together, so types must be at least as long
        /// as values.
        /// </summary>
        internal static object[] convertToObjectArray(string[] values, int[] types)
        {
            object[] objs = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                objs[i] = convertToObject(values[i], types[i]);
            }
            return objs;
        }
        
        public static object convertToObject(string sval, int tid)
        {
            // Checked before the switch so the marker means null for every type id, strings
            // included.
            if (NULL_STRING.Equals(sval))
                return DBNull.Value;
            switch (tid)
            {
                case INTID:
                    return Int32.Parse(sval);
                case DOUBBLID:
                    return Double.Parse(sval, CultureInfo.InvariantCulture);
                case DECIMALID:
                    return Decimal.Parse(sval, CultureInfo.InvariantCulture);
                case DATETIMEID:

                    if (DateTime.ParseExact(sval, ISODATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).Year == NOW)
                        return DateTime.Now;
                    
                    return DateTime.ParseExact(sval, ISODATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                case BOOLEANID:
                    // Only the exact string "1" is true; "0", "true" or anything else gives false,
                    // matching the "1"/"0" that convertToString writes.
                    return "1".Equals(sval);

            }
            return sval;
        }

        internal static string convertToString(object objc)
        {
            string sval;
            if (objc is DBNull)
            {
                sval = NULL_STRING;
                return sval;
            }
            switch (getTypeId(objc.GetType()))
            {
                case INTID:
                    sval = objc.ToString();
                    break;
                case DOUBBLID:
                    sval = ((double)objc).ToString(CultureInfo.InvariantCulture);
                    break;
                case DECIMALID:
                    sval = ((decimal)objc).ToString(CultureInfo.InvariantCulture);
                    break;
                case DATETIMEID:
                    sval = ((DateTime)objc).ToString(ISODATEFORMAT);
                    break;
                case BOOLEANID:
                    sval = ((bool)objc) ? "1" : "0";
                    break;
                case STRINGID:
                    sval = (objc).ToString();
                    break;
                default:

                    throw new ApplicationException("I dont know how to convert this type of value into string : " + objc.GetType());

            }
            return sval;
        }
    }

}
