/*
 * Declares the application view: a login navigation event, get and set for the working date, and
 * exiting the application.
 */
using System;
using lordetra.Model;

namespace lordetra.View
{
    public interface IAppView : IBaseView
    {
        event EventHandler NavigateToLogin;

        void setCalismaTarihi(DateTime date);
        DateTime getCalismaTarihi();

        void ExitApplication();
    }
}
