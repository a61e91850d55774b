/*
 * Declares a reason picker that is loaded from a DataSet and returns the selected reason text.
 */
using System.Data;

namespace lordetra.View
{
    public interface IReasonQueryView
    {
        void setList(DataSet dataSet);

        bool ShowBlockedDialog(string caption, string text);

        string getSelectedReason();
    }
}
