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
        /// creates a new instance with its parameterless constructor. A class that implements
        /// viewType through an interface derived from it (the phone order's product selection
        /// view is an IOrderView) is taken only when no class implements viewType itself.
        /// </summary>
        public static object CreateInstance(Type viewType)
        {
            Type derived = null;
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (t.IsClass && !t.IsAbstract && viewType.IsAssignableFrom(t))
                {
                    if (!Array.Exists(t.GetInterfaces(), i => i != viewType && viewType.IsAssignableFrom(i)))
                        return Activator.CreateInstance(t);
                    if (derived == null)
                        derived = t;
                }
            }
            if (derived != null)
                return Activator.CreateInstance(derived);
            throw new ApplicationException(viewType.FullName + " için view bulunamadı.");
        }
    }
}
