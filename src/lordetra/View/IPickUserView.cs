/*
 * Declares a user picker that is shown with View and raises OnUserSelected with a user name. It
 * does not extend IBaseView, so its View takes no visibility flag.
 */
namespace lordetra.View
{
    public delegate void UserEnteredEventHandler(string userName);

#pragma warning disable CS1970 // Delegate type is not CLSCompliant
    public interface IPickUserView
#pragma warning restore CS1970 // Delegate type is not CLSCompliant
    {
        event UserEnteredEventHandler OnUserSelected;

        void View();
    }
}
