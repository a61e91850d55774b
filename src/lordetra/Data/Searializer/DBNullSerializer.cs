/*
 * Handles DBNull with an empty payload: the type key alone marks the value as DBNull, so reading
 * consumes no bytes and returns DBNull.Value.
 */
using System;

namespace lordetra.Data.Searializer
{
    public class DBNullSerializer : ICustomSerializer
    {
        #region ICustomSerializer Members

        public bool isValidFor(Type t)
        {
            return t == typeof(DBNull);
        }

        public byte[] serialize(object o)
        {
            return new byte[0];
        }

        public object deserialize(byte[] array, ref int startIndex)
        {
            return DBNull.Value;
        }

        #endregion
    }
}
