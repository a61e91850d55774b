/*
 * Declares a callback type that receives a single checked flag.
 */
namespace dortarel.Gui
{
    public delegate void DoSetChecked(bool ischecked);
}
