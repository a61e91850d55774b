/*
 * Carries what a print needs: header, detail and footer tables, a printer name and a document
 * name, each set and read through plain accessors.
 */
using lordetra.Data;
using System.Data;
using dortarel.Model;
using lordetra.Printing;
using lordetra.View;
using DevExpress.XtraEditors;
namespace lordetra.Model
{
    public class PrintModel : BaseModel
    {

        private DataTable m_detailTable;
        private DataTable m_footerTable;
        private DataTable m_headerTable;
        private string printer;
        /// <summary>
        /// Used as the document name until setDocumentName replaces it; printer stays null until
        /// setPrinter is called.
        /// </summary>
        private string documentName="Vega restoran";



        public DataTable getDetailTable()
        {
            return m_detailTable;
        }

        public DataTable getFooterTable()
        {
            return m_footerTable;
        }

        public DataTable getHeaderTable()
        {
            return m_headerTable;
        }

        public string getPrinter()
        {
            return printer;
        }

        /// <summary>
        /// Keeps the given table reference, not a copy, so later changes to that table show up
        /// here.
        /// </summary>
        public void setDetailTable(DataTable hareketDataset)
        {
            m_detailTable = hareketDataset;
        }

        public void setFooterTable(DataTable footerTable)
        {
            m_footerTable = footerTable;
        }

        public void setHeaderTable(DataTable headerTable)
        {
            m_headerTable = headerTable;
        }

        public void setPrinter(string p)
        {
            printer = p;
        }

        public string getDocumentName()
        {
            return documentName;
        }
        public void setDocumentName(string p)
        {
            documentName = p;
        }

    }
}
