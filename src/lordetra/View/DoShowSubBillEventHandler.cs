/*
 * Declares a generic callback that receives one parameter of any type.
 */
namespace lordetra.View
{
    public delegate void GenericEventHandler<T>(T parameter);
}
