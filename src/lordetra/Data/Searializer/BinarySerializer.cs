/*
 * Turns object graphs into a self-describing byte format and back. Every value is written as its
 * type key in ASCII, a zero byte, then a payload chosen by type: custom serializers first, then
 * primitives, strings, arrays and finally any class by its public properties. Serializers for
 * composite values call back into serialize and deserialize, so one stream nests freely. Reading
 * is driven by a shared startIndex that each reader advances past exactly what it consumed, so
 * values must be read in the order they were written.
 */
using System;
using System.Data;
using System.Reflection;

namespace lordetra.Data.Searializer
{
    public class BinarySerializer
    {
        /// <summary>
        /// Checked in order and the first match wins; each entry claims one exact type, and the
        /// same list serves both directions.
        /// </summary>
        private static ICustomSerializer[] customSerializers =
        {
            new DataTableSerializer(),
            new DataSetSerializer(),
            new DataRowSerializer(),
            new DateTimeSerializer(),
            new DBNullSerializer(),
            new ProductSerializer(),
            new DecimalSerializer()
        };

        private const string NULL_MARK = "System.Null";

        public static byte[] serialize(Object o)
        {
            // Null has no type to name, so it is written as the marker string, and deserialize
            // maps that string back to null.
            if (o == null)
                return serialize(NULL_MARK);

            byte[] nameBytes = System.Text.Encoding.ASCII.GetBytes(TypeNameLibrary.getShortName(o.GetType()));
            Type oType = o.GetType();

            // Custom serializers are tried before the IsClass branch because types such as
            // DataTable and DBNull are classes and would otherwise be written property by
            // property.
            if (hasCustomSerializer(oType))
            {
                return MakeValuePair(nameBytes, serializeCustom(oType, o));
            }
            else if (oType.IsPrimitive)
                return MakeValuePair(nameBytes, serializePrimitive(o, oType));
            else if (oType == typeof(string))
                return MakeValuePair(nameBytes, serializeString(o.ToString()));
            else if (oType.IsArray)
                return MakeValuePair(nameBytes, serializeArray(oType, o));
            else if (oType.IsClass)
                return MakeValuePair(nameBytes, serializeClass(oType, o));
            else
                throw new ApplicationException(oType.Name + " nasil serialize edileceğini bilmiyorum.");
        }

        private static bool hasCustomSerializer(Type t)
        {
            return getCustomSerializerFor(t) != null;
        }

        private static ICustomSerializer getCustomSerializerFor(Type t)
        {
            for (int i = 0; i < customSerializers.Length; i++)
            {
                if (customSerializers[i].isValidFor(t))
                    return customSerializers[i];
            }
            return null;
        }

        private static byte[] serializeCustom(Type t, object o)
        {
            return getCustomSerializerFor(t).serialize(o);
        }

        private static byte[] serializeArray(Type t, Object o)
        {
            // The cast accepts reference-type arrays such as string[] through array covariance.
            // The payload is a four-byte count followed by each element as a full value pair, so
            // elements may differ in type.
            object[] array = (object[])o;
            byte[] result = BitConverter.GetBytes(array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                byte[] curr = serialize(array[i]);
                Array.Resize(ref result, result.Length + curr.Length);
                curr.CopyTo(result, result.Length - curr.Length);
            }
            return result;
        }

        private static byte[] serializeClass(Type t, object o)
        {
            byte[] result = new byte[0];

            // No property names are written, only values in GetProperties order, so
            // deserializeClass must see the same properties in the same order to put each value
            // back.
            PropertyInfo[] properties = t.GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                try
                {
                    byte[] propertyValue = serialize(properties[i].GetValue(o, new object[] { }));
                    Array.Resize(ref result, result.Length + propertyValue.Length);
                    propertyValue.CopyTo(result, result.Length - propertyValue.Length);
                }
                catch (Exception exp)
                {
                    throw new ApplicationException("Serialization Failed for " + t.Name + " / " + properties[i].Name, exp);
                }
            }
            return result;
        }

        private static byte[] serializeString(string p)
        {
            byte[] stringBytes = System.Text.Encoding.Unicode.GetBytes(p);

            // The prefix counts bytes, not characters: UTF-16 uses two bytes per character here,
            // so "ab" gives prefix 4 and an 8-byte payload.
            int lenPre = stringBytes.Length;
            byte[] result = BitConverter.GetBytes(lenPre);

            Array.Resize(ref result, result.Length + stringBytes.Length);
            stringBytes.CopyTo(result, 4);

            return result;
        }

        /// <summary>
        /// Only int, long, bool, float and double have a payload here; other primitives such as
        /// byte or char throw. BitConverter uses the machine's byte order, so both ends need the
        /// same endianness.
        /// </summary>
        private static byte[] serializePrimitive(Object o, Type t)
        {
            if (t == typeof(int))
                return BitConverter.GetBytes((int)o);
            else if (t == typeof(long))
                return BitConverter.GetBytes((long)o);
            else if (t == typeof(bool))
                return BitConverter.GetBytes((bool)o);
            else if (t == typeof(float))
                return BitConverter.GetBytes((float)o);
            else if (t == typeof(double))
                return BitConverter.GetBytes((double)o);
            else
                throw new ApplicationException(t.FullName + " Primitifinin nasil serialize edilecegini bilmiyorum.");
        }

        static byte[] MakeValuePair(byte[] typeName, byte[] data)
        {
            // Example: a five-byte key and a four-byte int payload give a ten-byte pair, with the
            // zero at index 5 separating name from data.
            byte[] result = new byte[typeName.Length + data.Length + 1];
            typeName.CopyTo(result, 0);
            result[typeName.Length] = 0;
            data.CopyTo(result, typeName.Length + 1);
            return result;
        }

        public static Object deserialize(byte[] array, ref int startIndex)
        {
            // The type key ends at the first zero byte; startIndex is then moved one past that
            // zero to the start of the payload.
            int endOfTypeName = getEndNameIndex(array, startIndex);
            string typeName = System.Text.Encoding.ASCII.GetString(array, startIndex, endOfTypeName - startIndex);

            startIndex = endOfTypeName;
            startIndex++;
            Type t = TypeNameLibrary.getType(typeName);
            // Primitives, strings and arrays are tested before custom serializers. None of the
            // custom types is primitive, a string or an array, so the branch reached matches the
            // one serialize chose.
            if (t.IsPrimitive)
                return deserializePrimitive(t, array, ref startIndex);
            else if (t == typeof(string))
            {
                string s = deserializeString(array, ref startIndex);

                if (NULL_MARK.Equals(s))
                    return null;

                return s;
            }
            else if (t.IsArray)
                return deserializeArray(t, array, ref startIndex);
            else if (hasCustomSerializer(t))
                return deserializeCustom(t, array, ref startIndex);
            else if (t.IsClass)
                return deserializeClass(t, array, ref startIndex);
            else
                throw new ApplicationException(t.FullName + " nin nasil de-serialize edilecegini bilmiyorum.");
        }

        private static Object deserializeCustom(Type t, byte[] array, ref int startIndex)
        {
            return getCustomSerializerFor(t).deserialize(array, ref startIndex);
        }

        private static Object deserializeArray(Type t, byte[] array, ref int startIndex)
        {
            int arraySize = BitConverter.ToInt32(array, startIndex);
            startIndex += 4;

            // Each element takes at least one byte, so a count above the bytes left cannot be
            // valid and is rejected before allocating.
            if (arraySize < 0 || arraySize > array.Length - startIndex)
                throw new ApplicationException("Geçersiz byte dizisi, dizi uzunlugu hatali: " + arraySize);

            Array result = Array.CreateInstance(t.GetElementType(), arraySize);

            for (int i = 0; i < arraySize; i++)
            {
                result.SetValue(deserialize(array, ref startIndex), i);
            }

            return result;
        }

        private static Object deserializeClass(Type t, byte[] array, ref int startIndex)
        {
            // Needs a public parameterless constructor. Each property is then filled from the next
            // value in the stream, in the order serializeClass wrote them.
            Object o = Activator.CreateInstance(t);

            PropertyInfo[] properties = t.GetProperties();

            for (int i = 0; i < properties.Length; i++)
            {
                Object value = deserialize(array, ref startIndex);
                try
                {
                    properties[i].SetValue(o, value, new object[] { });

                }
                catch (Exception exp)
                {
                    throw new ApplicationException(properties[i].Name + " propertisi set edilirken hata oluştu :" + exp.Message, exp);
                }
            }
            return o;
        }

        private static string deserializeString(byte[] array, ref int startIndex)
        {
            int len = BitConverter.ToInt32(array, startIndex);
            startIndex += 4;
            string result = System.Text.Encoding.Unicode.GetString(array, startIndex, len);
            startIndex += len;
            return result;
        }

        private static Object deserializePrimitive(Type t, byte[] array, ref int startIndex)
        {
            // Each branch advances startIndex by the type's width first and then reads from the
            // old position, startIndex minus that width.
            if (t == typeof(int))
            {
                startIndex += 4;
                return BitConverter.ToInt32(array, startIndex - 4);
            }
            else if (t == typeof(long))
            {
                startIndex += 8;
                return BitConverter.ToInt64(array, startIndex - 8);
            }
            else if (t == typeof(bool))
            {
                startIndex += 1;
                return BitConverter.ToBoolean(array, startIndex - 1);
            }
            else if (t == typeof(float))
            {
                startIndex += 4;
                return BitConverter.ToSingle(array, startIndex - 4);
            }
            else if (t == typeof(double))
            {
                startIndex += 8;
                return BitConverter.ToDouble(array, startIndex - 8);
            }
            else
                throw new ApplicationException(t.FullName + " primitifiinin nin nasil de-serialize edilecegini bilmiyorum.");
        }

        private static int getEndNameIndex(byte[] array, int startIndex)
        {
            // Scans forward from startIndex for the zero terminator; with none before the end of
            // the array the input cannot be parsed.
            for (int i = startIndex; i < array.Length; i++)
            {
                if (array[i] == 0)
                    return i;
            }
            throw new ApplicationException("Geçersiz byte dizisi, type name kismi alinamadi.");
        }

    }
}
