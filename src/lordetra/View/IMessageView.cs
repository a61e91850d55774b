/*
 * Declares a view that shows a message, or an error given as an exception or as text.
 */
using System;

namespace lordetra.View
{
    public interface IMessageView : IBaseView
    {
        void Show(string p);
        void ShowError(Exception e);
        void ShowError(string p);
    }
}
