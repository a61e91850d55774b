/*
 * Test device that takes no parameter and ignores the payment: send asks Process.Start to open
 * c:\test.txt and then shows a message.
 */
using System.Diagnostics;
using lordetra.Model;

namespace lordetra.Pos.Implementations
{
    public class TextFilePos : lordetra.Pos.IPos
    {
        private lordetra.Model.HasOrderData model;

        public void setParameterValue(string p)
        {
        }

        public void setModel(lordetra.Model.HasOrderData iBillModel, Data.Payment p)
        {
            this.model = iBillModel;
        }

        public void send()
        {
            System.Diagnostics.Process.Start("c:\\test.txt", "");
            MsgBox.Show(i18n.i18n.dt("ding"));
        }

        public string getParameterName()
        {
            return "";
        }
    }
}
