/*
 * Declares IBaseView, which can be shown or hidden and given a BaseModel, and a listener notified
 * by event name.
 */
using lordetra.Model;

namespace lordetra.View
{
    public interface IBaseListener
    {
        void on(string eventName);
    }

    public interface IBaseView
    {
        void View(bool visible);
        void SetModel(BaseModel model);
    }
}
