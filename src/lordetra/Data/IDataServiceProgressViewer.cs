/*
 * Declares setters for a progress maximum, a current position and a message text.
 */
namespace lordetra.Data
{
    public interface IDataServiceProgressViewer
    {
        void setMax(int i);
        void setPosition(int i);
        void setMessage(string s);
    }
}
