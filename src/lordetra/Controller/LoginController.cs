/*
 * Runs login for ILoginView. Login first tries the stored user key against the "Sefim" module and
 * only shows the view if a login is required, the stored login is invalid or authentication fails.
 * Keys entered in the view are checked through its Authenticate event. Both successful paths raise
 * Authenticated.
 */
using lordetra.Model;
using lordetra.View;

namespace lordetra.Controller
{
    public class LoginController : BaseController<LoginModel, ILoginView>
    {
        public event AuthenticateEventHandler Authenticated;
        public event setExitEvent setExit;
        protected override void Bind()
        {
            // Routes the view's authentication and exit requests to the handlers below.
            getView().Authenticate += AuthenticateEvent;
            getView().setExit += setEventExit;
        }

        public void Login()
        {
            if (m_model.getIsLoginNeeded())
            {
                View(true);
                return;
            }
            if (!LoginModel.getLoginValid())
            {
                View(true);
                return;
            }

            if (!m_model.Authenticate(LoginModel.getCurrentUserKey(), "Sefim"))
            {
                View(true);
                return;
            }
            Authenticated(LoginModel.getCurrentUserKey(), "Sefim");
        }

        private void AuthenticateEvent(string userKey, string modul = "")
        {
            if (m_model.Authenticate(userKey, modul))
            {
                // The view is hidden before Authenticated is raised.
                getView().View(false);
                Authenticated(userKey, modul);
                return;
            }
            // On failure the view stays open and receives the rejected key.
            getView().LoginFail(userKey);
        }

        private void setEventExit()
        {
            m_model.setExit();
        }
    }
}
