/*
 * Remembers recent string keys, each paired with a value, in two parallel lists kept in step under
 * one lock. The lock lets callers on different threads ask whether a key was seen before and fetch
 * its value. When add brings the count up to the limit, the oldest entries are dropped until a
 * third of the limit has been freed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace dortarel.server
{
    public class RepeatativeRequestPreventer<T>
    {
        List<string> ls;
        List<T> li;
        int maxItemsToRemeber;
        readonly object syncLock = new object();
        int deleteItemsAtOnce = 100;

        public RepeatativeRequestPreventer(int maxItemsToRemeber)
        {
            this.maxItemsToRemeber = maxItemsToRemeber;
            deleteItemsAtOnce = maxItemsToRemeber / 3;
            ls = new List<string>(maxItemsToRemeber);
            li = new List<T>(maxItemsToRemeber);
        }

        public void add(string s, T data)
        {
            lock (syncLock)
            {
                ls.Add(s);
                li.Add(data);
                if (ls.Count >= maxItemsToRemeber)
                {
                    // Example: a limit of 300 sets deleteItemsAtOnce to 100, so reaching 300
                    // entries trims the oldest until 200 remain.
                    int to = maxItemsToRemeber - deleteItemsAtOnce;
                    while (ls.Count > to)
                    {
                        ls.RemoveAt(0);
                        li.RemoveAt(0);
                    }
                }
            }
        }

        internal bool contains(string guid)
        {
            lock (syncLock)
            {
                return ls.Contains(guid);
            }
        }

        internal T getId(string guid)
        {
            lock (syncLock)
            {
                // Duplicate keys are kept separately, and IndexOf returns the oldest. An absent
                // key gives -1, which makes li[-1] throw ArgumentOutOfRangeException.
                int index = ls.IndexOf(guid);
                return li[index];
            }
        }
    }
}
