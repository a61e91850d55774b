/*
 * Product editor that keeps a single active product in m_activeProduct. Each navigation action
 * (next, previous, refresh, select, new, delete) replaces that product and then loads it into the
 * view with ReadFromObject. Save works the other way: it copies the view into the active product
 * and hands it to the model. Showing the screen always starts from the product at index 0, or from
 * a new product when there is none. Template price editing loads prices for the chosen product and
 * variants into the view and saves the edited DataSet back.
 */
using System;
using System.Data;
using lordetra.Model;
using lordetra.View;
using System.Windows.Forms;
using lordetra.Data;
namespace lordetra.Controller
{
    public class ProductEditController : BaseController<ProductEditModel, IProductEditView>
    {
        /// <summary>
        /// The product currently loaded in the view; all changes go through setAktifUrun.
        /// </summary>
        Product m_activeProduct;

        protected override void Bind()
        {
            getView().GoToNext += new EventHandler(UrunTanimController_GoToNext);
            getView().GoToPrev += new EventHandler(UrunTanimController_GoToPrev);
            getView().DoSave += new EventHandler(UrunTanimController_DoSave);
            getView().DoDelete += new EventHandler(UrunTanimController_DoDelete);
            getView().DoSelectUrun += new EventHandler(UrunTanimController_DoSelectUrun);
            getView().DoNewUrun += new EventHandler(UrunTanimController_DoNewUrun);
            getView().Secim1Selected += new Secim1SelectedEventHandler(UrunTanimController_Secim1Selected);
            getView().NavigateToEditTemplatePrices += new NavigateToTemplateEditEventHandler(ProductEditController_DoEditTemplatePrices);
            getView().DoSaveTemplatePrices += new GenericEventHandler<DataSet>(ProductEditController_DoSaveTemplatePrices);
            getView().RefreshProduct += UrunTanimController_RefreshProduct;
            // Passes the value cost has at bind time to the view.
            getView().SetCostStatus(cost);
        }

        
        void ProductEditController_DoSaveTemplatePrices(DataSet parameter)
        {
            ProductTemplatesModel.saveTemplatePrices(parameter);
        }

        /// <summary>
        /// A product id of 0 is refused with a message to save the new product first. menuId
        /// defaults to 0 when the caller omits it.
        /// </summary>
        void ProductEditController_DoEditTemplatePrices(int productId, int choice1Id, int choice2Id, int optionsId, int menuId =0)
        {
            if (productId == 0)
            {
                MsgBox.Show(i18n.i18n.t("Liste fiyatlarını belirlemeden önce yeni açılan ürünü kaydetmelisiniz."));
                return;
            }
            DataSet ds = ProductTemplatesModel.getPrices(productId, choice1Id, choice2Id, optionsId, menuId);
            getView().EditPrices(ds);
        }

        /// <summary>
        /// Read only in Bind, where it is passed to the view's cost status.
        /// </summary>
        public bool cost = false;

        /// <summary>
        /// Finds the previous product before deleting, so the screen can land on it afterwards. If
        /// there is no previous product, a new blank product is shown instead.
        /// </summary>
        public void Delete()
        {
            Product urun = getAktifUrun();
            Product previous = m_model.getPreviousProduct(urun);
            setAktifUrun(previous);
            m_model.DeleteProduct(urun);
            if (previous != null) getView().ReadFromObject(previous);
            else
            {
                New();
            }
        }

        Product getAktifUrun()
        {
            return m_activeProduct;
        }

        void New()
        {
            setAktifUrun(ProductEditModel.newProduct());
            getView().ReadFromObject(getAktifUrun());
        }

        /// <summary>
        /// At the last product getNextProduct returns null, and the current product stays active
        /// and shown.
        /// </summary>
        public void Next()
        {
            Product next = m_model.getNextProduct(getAktifUrun());
            if (next != null)
            {
                setAktifUrun(next);
                getView().ReadFromObject(getAktifUrun());
            }
        }

        /// <summary>
        /// At the first product the current product stays active, in the same way as Next.
        /// </summary>
        public void Prev()
        {
            Product next = m_model.getPreviousProduct(getAktifUrun());
            if (next != null)
            {
                setAktifUrun(next);
                getView().ReadFromObject(getAktifUrun());
            }
        }

        /// <summary>
        /// Reloads the active product by Id. If the lookup returns null, the active product becomes
        /// null and the view keeps its old contents.
        /// </summary>
        public void RefreshProduct()
        {
            setAktifUrun(DataService.get().getProductById(m_activeProduct.Id));
            if (getAktifUrun() != null)
            {
                setAktifUrun(getAktifUrun());
                getView().ReadFromObject(getAktifUrun());
            }
        }

        /// <summary>
        /// The view is written into the object before the model saves, so unsaved edits on screen
        /// are included.
        /// </summary>
        public void Save()
        {
            getView().WriteToObject(getAktifUrun());
            m_model.Save(getAktifUrun());
        }

        void setAktifUrun(Product urun)
        {
            m_activeProduct = urun;
        }

        void UrunTanimController_DoDelete(object sender, EventArgs e)
        {
            // Only Yes deletes; No and Cancel both leave the product in place.
            if (MessageBox.Show(i18n.i18n.t("Bu ürün silinsin mi?"), i18n.i18n.t("ONAY"), MessageBoxButtons.YesNoCancel)
                == DialogResult.Yes)
            {
                Delete();
            }
        }

        void UrunTanimController_DoNewUrun(object sender, EventArgs e)
        {
            New();
        }


        void UrunTanimController_DoSave(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Opens a new selection screen each time. It passes the delete handler, so a delete
        /// request from that screen asks the same confirmation and deletes the active product. The
        /// active product's header row is preselected.
        /// </summary>
        void UrunTanimController_DoSelectUrun(object sender, EventArgs e)
        {
            ProductSelectionController productSelectionController = new ProductSelectionController(new EventHandler(UrunTanimController_DoDelete));
            productSelectionController.setSelected(m_activeProduct.HeaderRow);
            productSelectionController.SelectionChanged += new SelectionChangedEventHandler(UrunTanimController_SelectionChanged);
            productSelectionController.View(true);
        }

        void UrunTanimController_GoToNext(object sender, EventArgs e)
        {
            Next();
        }

        void UrunTanimController_GoToPrev(object sender, EventArgs e)
        {
            Prev();
        }

        void UrunTanimController_RefreshProduct(object sender, EventArgs e)
        {
            RefreshProduct();
        }

        /// <summary>
        /// The second-choice list comes from the active product for the chosen first-choice id.
        /// </summary>
        void UrunTanimController_Secim1Selected(int secim1Id)
        {

            getView().SetSecim2Data(m_activeProduct.getChoice2(secim1Id));
        }

        /// <summary>
        /// Wraps the chosen row in a new Product, which becomes the active product.
        /// </summary>
        void UrunTanimController_SelectionChanged(DataRow selectedRow)
        {
            setAktifUrun(new Product(selectedRow));
            getView().ReadFromObject(m_activeProduct);
        }

        /// <summary>
        /// Resets to the first product on every call, including when visible is false.
        /// </summary>
        public override void View(bool visible)
        {
            setAktifUrun(DataService.get().getProductByIndex(0));
            if (getAktifUrun() == null) setAktifUrun(lordetra.Model.ProductEditModel.newProduct());
            getView().ReadFromObject(getAktifUrun());
            base.View(visible);
        }
    }
}
