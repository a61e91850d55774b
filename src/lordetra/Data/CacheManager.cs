/*
 * Process-wide key/value cache kept in one static dictionary. Callers check contains, then get or
 * add, and build keys with getCombinedKey. Entries are evicted by key prefix with setDirty, or all
 * at once with clear.
 */
using System;
using System.Collections.Generic;

namespace lordetra.Data
{
    public class CacheManager
    {
        private static Dictionary<string, object> dictionary = new Dictionary<string, object>();

        public static object get(string key)
        {
            // Throws KeyNotFoundException for an absent key, so callers test contains first.
            return dictionary[key];
        }

        public static object add(string key, object value)
        {
            // Throws ArgumentException if the key already exists. Returning the value lets a
            // caller store and return it in one expression.
            dictionary.Add(key, value);
            return value;
        }

        public static string getCombinedKey(string key, object[] args)
        {
            string argsPart = "";

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null)
                    argsPart += "null_";
                else
                    argsPart = argsPart + args[i].ToString() + "_";
            }

            // Example: key "Prices" with args {5, null} gives "Prices_5_null_".
            return key + "_" + argsPart;
        }

        public static bool contains(string key)
        {
            return dictionary.ContainsKey(key);
        }

        public static void setDirty(string p)
        {
            List<string> pods = new List<string>();
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException. The match is a plain prefix test, so "Prod" also
            // evicts "Product_..." keys.
            foreach (var kvp in dictionary)
            {
                if (kvp.Key.StartsWith(p))
                    pods.Add(kvp.Key);
            }

            while (pods.Count > 0)
            {
                dictionary.Remove(pods[0]);
                pods.RemoveAt(0);
            }
        }

        public static void clear()
        {
            dictionary.Clear();
        }

        public static object getLockObject()
        {
            // Returns the dictionary itself, so callers can lock on the same object that holds the
            // entries.
            return dictionary;
        }
    }
}
