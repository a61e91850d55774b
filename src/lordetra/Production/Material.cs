/*
 * Holds a name fixed at construction; getName returns it, with no setter.
 */
namespace lordetra.Production
{
    public class Material
    {
        private string name;
        public Material(string name)
        {
            this.name = name;
        }

        public string getName()
        {
            return name;
        }
    }
}
