/*
 * Product picker controller that re-raises the view's row selection as its own SelectionChanged
 * event, and routes the view's delete request to the handler given in the constructor.
 */
using System;
using System.Data;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Controller
{
    public class ProductSelectionController : BaseController<ProductSelectionModel, IProductSelectionView>
    {
        /// <summary>
        /// Delete handler supplied by the caller; Bind attaches it directly to the view's
        /// DeleteRequest event.
        /// </summary>
        private EventHandler delReqst;

        public event SelectionChangedEventHandler SelectionChanged;

        public ProductSelectionController(EventHandler delReqst) {
            this.delReqst = delReqst;
        }

        protected override void Bind()
        {
            getView().SelectionChanged += new SelectionChangedEventHandler(UrunSecimController_SelectionChanged);
            getView().DeleteRequest += delReqst;
        }

        void UrunSecimController_SelectionChanged(DataRow selectedRow)
        {
            // With no subscriber, the selection is ignored.
            if (SelectionChanged != null) SelectionChanged.Invoke(selectedRow);
        }

        public void setSelected(DataRow row)
        {
            getView().setSelected(row);
        }
    }
}
