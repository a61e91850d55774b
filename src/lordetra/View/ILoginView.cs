/*
 * Declares the login view. Its Authenticate event passes a user number and an optional module that
 * defaults to empty. It also has a failure call and exit hooks.
 */
using System;

namespace lordetra.View
{
    public delegate void setExitEvent();
    public interface ILoginView : IBaseView
    {
        event AuthenticateEventHandler Authenticate;

        void LoginFail(string userNo);
        event setExitEvent setExit;
        void getExit();
    }

#pragma warning disable CS1970 // Delegate type is not CLSCompliant
    public delegate void AuthenticateEventHandler(string userNo, string modul= "");
#pragma warning restore CS1970 // Delegate type is not CLSCompliant
}
