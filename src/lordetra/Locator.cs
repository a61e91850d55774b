using System;
using System.Reflection;

namespace lordetra
{
    /// <summary>
    /// Creates the view (form) that implements a view interface.
    /// </summary>
    public class Locator
    {
        /// <summary>
        /// Finds the first non-abstract class of this assembly that implements viewType and
        /// creates a new instance with its parameterless constructor.
        /// </summary>
        public static object CreateInstance(Type viewType)
        {
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (t.IsClass && !t.IsAbstract && viewType.IsAssignableFrom(t))
                    return Activator.CreateInstance(t);
            }
            throw new ApplicationException(viewType.FullName + " için view bulunamadı.");
        }
    }
}
