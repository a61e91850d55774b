using System;
using System.Linq;
using System.Reflection;

namespace lordetra
{
    /// <summary>
    /// Creates the view (form) that implements a view interface.
    /// </summary>
    public class Locator
    {
        /// <summary>
        /// Finds the first non-abstract class of this assembly that implements viewType, and not
        /// only through an interface derived from it, and creates a new instance with its
        /// parameterless constructor.
        /// </summary>
        public static object CreateInstance(Type viewType)
        {
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
            {
                // A class that has the interface only through a derived one (the phone order's
                // IPhoneOrderProductSelectionOrderView : IOrderView) is that other view's form.
                if (t.IsClass && !t.IsAbstract && viewType.IsAssignableFrom(t)
                    && !t.GetInterfaces().Any(i => i != viewType && viewType.IsAssignableFrom(i)))
                    return Activator.CreateInstance(t);
            }
            throw new ApplicationException(viewType.FullName + " için view bulunamadı.");
        }
    }
}
