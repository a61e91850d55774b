/*
 * Declares a per-type byte serializer whose deserialize call takes its start index by reference.
 */
using System;

namespace lordetra.Data.Searializer
{
    public interface ICustomSerializer
    {
        bool isValidFor(Type t);
        byte[] serialize(Object o);
        Object deserialize(byte[] array, ref int startIndex);
    }
}
