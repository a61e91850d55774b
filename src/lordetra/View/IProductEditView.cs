/*
 * Declares the product editor. Its events cover refreshing, moving to the next or previous
 * product, saving, deleting, selecting or creating a product, choosing a first-level choice by id,
 * and editing or saving template prices. ReadFromObject and WriteToObject copy fields between the
 * view and a Product.
 */
using System.Data;

namespace lordetra.View
{
    public interface IProductEditView : IBaseView
    {
        event System.EventHandler RefreshProduct;
        event System.EventHandler GoToNext;
        event System.EventHandler GoToPrev;
        event System.EventHandler DoSave;
        event System.EventHandler DoDelete;
        event System.EventHandler DoSelectUrun;
        event System.EventHandler DoNewUrun;
        event Secim1SelectedEventHandler Secim1Selected;
        event NavigateToTemplateEditEventHandler NavigateToEditTemplatePrices;
        event GenericEventHandler<DataSet> DoSaveTemplatePrices;
        void ReadFromObject(lordetra.Data.Product urun);

        void WriteToObject(lordetra.Data.Product urun);

        void SetSecim2Data(DataSet dataSet);
        void SetCostStatus(bool cost);

        void EditPrices(DataSet ds);
    }
}
