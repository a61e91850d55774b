using System;


namespace lordetra.Data
{
	/// <summary>
	/// Her iki nesnenin public propertylerini (get;set;) karşılaştirir.
	/// </summary>
	public class PropertyBasedComparer
	{
		/// <summary>
		/// Only properties of obj1's type that obj2 also has by name are compared. Value types are
		/// compared with object.Equals and strings by text, two null strings being equal; other
		/// reference types are ignored.
		/// </summary>
		public bool AreEqual(object obj1, object obj2)
		{	
			if(obj1 == null) throw new ArgumentNullException();
			if(obj2 == null) throw new ArgumentNullException();

			System.Reflection.PropertyInfo [] pinfos = obj1.GetType().GetProperties();
			
			//iterate all properties
			foreach(System.Reflection.PropertyInfo pi in pinfos)
			{	
				//some property of obj1 may not be found in obj2. so skip
				System.Reflection.PropertyInfo pi2 = obj2.GetType().GetProperty(pi.Name);
				if(pi2 == null){
					continue;
				}
				//get all value types
				if(pi.PropertyType.IsValueType)
				{
					if(!object.Equals(pi.GetValue(obj1, null), pi2.GetValue(obj2, null))) return false;
				}
				//get all string types
				else if(pi.PropertyType == typeof(string))
				{
					if(!object.Equals(pi.GetValue(obj1, null), pi2.GetValue(obj2, null)))
						return false;
				}
				
			}
			return true;
		}
	}
}
