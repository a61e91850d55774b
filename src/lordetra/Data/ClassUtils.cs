using System;
using System.Reflection;

namespace lordetra.Data
{
	/// <summary>
	/// Copies property values between objects by reflection; the property arrays are supplied by
	/// the caller.
	/// </summary>
	public class ClassUtils
	{
		//This method sets a property value of an instance of this class
		//using the value of a given record's corresponding property
		public static void SetProperties(PropertyInfo[] fromFields, 
			PropertyInfo[] toFields, Object fromRecord, Object toRecord)
		{
			PropertyInfo fromfieldProps = null;
			PropertyInfo toFieldProps = null;
			try
			{
				if(fromFields == null) 
				{
					return;
				}
				if(toFields == null) 
				{
					return;
				}
				// Pairs properties by name only. Types are not compared, so a name match with
				// incompatible types throws from SetValue.
				for(int i = 0; i < fromFields.Length; i++)
				{
					fromfieldProps = fromFields[i];
					for(int j = 0; j < toFields.Length; j++)
					{
						toFieldProps = toFields[j];
						if(fromfieldProps.Name != toFieldProps.Name) 
						{
							continue;
						}
						toFieldProps.SetValue(toRecord, 
							fromfieldProps.GetValue(fromRecord,null), null);
						// Stops at the first name match; later toFields entries with the same name
						// are not set.
						break;
					}
				}
			}
			catch(Exception)
			{
				throw;
			}
		}

        //This method sets a property value of an instance of this class
        //using the value of a given record's corresponding property
        public static void SetProperties(PropertyInfo[] fromFields,
             Object fromRecord, Object toRecord)
        {
            PropertyInfo fromfieldProps = null;
            try
            {
                if (fromFields == null)
                {
                    return;
                }

                for (int i = 0; i < fromFields.Length; i++)
                {
                    fromfieldProps = fromFields[i];
                    // The same PropertyInfo is used on both objects, so toRecord must be of the
                    // type that declares these properties.
                    fromfieldProps.SetValue(toRecord,fromfieldProps.GetValue(fromRecord, null), null);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
	}
}
