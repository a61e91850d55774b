/*
 * Packs a DateTime into six bytes, one each for years since 2000, month, day, hour, minute and
 * second, and unpacks the same layout.
 */
using System;

namespace lordetra.Data.Searializer
{
    public class DateTimeSerializer : ICustomSerializer
    {
        private const int BUFFER_SIZE = 6;

        #region ICustomSerializer Members

        public bool isValidFor(Type t)
        {
            return t == typeof(DateTime);
        }

        public byte[] serialize(object o)
        {
            return DateTimeToByteArr((DateTime)o);
        }

        public object deserialize(byte[] array, ref int startIndex)
        {
            // The payload has no length prefix, so exactly six bytes are taken and startIndex
            // advances by six.
            byte[] dtTemp = new byte[BUFFER_SIZE];
            Array.Copy(array, startIndex, dtTemp, 0, BUFFER_SIZE);
            startIndex += BUFFER_SIZE;
            DateTime dt = dateFromByteArr(dtTemp);
            return dt;
        }

        #endregion

        public static DateTime dateFromByteArr(byte[] arr)
        {
            DateTime d = new DateTime(2000 + arr[0], arr[1], arr[2], arr[3], arr[4], arr[5]);
            return d;
        }

        public static byte[] DateTimeToByteArr(DateTime d)
        {
            byte[] l = new byte[BUFFER_SIZE];
            // Only years 2000 to 2255 fit the byte. Milliseconds and DateTimeKind are not stored,
            // so a value read back has whole seconds.
            l[0] = (byte)(d.Year - 2000);
            l[1] = (byte)d.Month;
            l[2] = (byte)d.Day;
            l[3] = (byte)d.Hour;
            l[4] = (byte)d.Minute;
            l[5] = (byte)d.Second;
            return l;
        }
    }
}
