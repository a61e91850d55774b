/*
 * Collects print data and settings: the table setters go to the PrintModel and the layout settings
 * go to the print view. The view is created lazily on the first getView call, chosen by whether
 * graphic printing is enabled for m_designId, and never replaced afterwards. For that choice to
 * use the design, setDesignId must come before any other call that reaches the view.
 */
using lordetra.Model;
using lordetra.View;
using System.Data;

namespace lordetra.Controller
{
    /// <summary>
    /// Eğer Graphic print açıksa FastReport.NET PrintView
    /// kapalıysa PrintView viewset edilecektir.
    /// </summary>
    public class PrintController : BaseController<PrintModel, IPrintView>
    {
        protected override void Bind()
        {
        }

        public void setDetailTable(DataTable table)
        {
            m_model.setDetailTable(table);
        }

        private string m_designId;
        public void setDesignId(string designId)
        {
            m_designId = designId;
            getView().setDesignId(m_designId);
        }
        public void Design()
        {
            getView().Design();
        }
        public void setFooterTable(DataTable footerTable)
        {
            m_model.setFooterTable(footerTable);
        }

        /// <summary>
        /// Print only asks the base class to show the view.
        /// </summary>
        public void Print()
        {
            this.View(true);
        }

        public void setHeaderTable(DataTable headerTable)
        {
            m_model.setHeaderTable(headerTable);
        }

        public void setPrinter(string p)
        {
            m_model.setPrinter(p);
        }

        public void setDocumentName(string p)
        {
            m_model.setDocumentName(p);
        }

        public void setFormLineCount(int p)
        {
            getView().setFormLineCount(p);
        }

        internal void setSuppressCutCommand(bool p)
        {
            getView().setSuppressCutCommand(p);
        }

        public void setView(IPrintView v) {
            base.setView(v);
        }

        /// <summary>
        /// Once m_view is set, later design id changes do not change the view type.
        /// </summary>
        protected IPrintView getView()
        {
            if (m_view == null)
            {
                if (FeatureManager.getInstance().isGraphicPrintingEnabled(m_designId))
                    setView(new dortarel.Printing.FastReportPrintView() );
                else
                    setView(new dortarel.Printing.DotMatrixPrintView() );
            }
            return m_view;
        }
    }


}
