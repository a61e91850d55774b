/*
 * Static helpers that pass messages and exceptions to an IMessageView, which is resolved from
 * Locator on each call.
 */
using System;
using DevExpress.XtraEditors;
using lordetra.View;

namespace lordetra.Model
{
    //MessageBox yerine bunu kullanmak lazim
    public class MsgBox
    {
        /// <summary>
        /// The as cast gives null if Locator returns anything other than an IMessageView, and the
        /// callers then throw on that null.
        /// </summary>
        private static IMessageView getView()
        {
            return Locator.CreateInstance(typeof(IMessageView)) as IMessageView;
        }
        public static void Show(string p)
        {
            getView().Show(p);
        }

        public static void ShowError(Exception e)
        {
            getView().ShowError(e);
        }

        public static void ShowError(string p)
        {
            getView().ShowError(p);
        }

        public static void showInfo(string msg,int timeout)
        {
        }
    }
}
