/*
 * Settings screen controller. View fills the view with barcode patterns, users, POS parameters and
 * product templates. Save-and-exit writes the barcode patterns, users and POS parameters back and
 * closes the view. The design actions open print designers fed with sample data: the formal-bill
 * and coin designers use an in-memory order for table "TEST001" holding the product at index 0,
 * the kitchen designer uses the most recent order in Bill, and the bill and e-adisyon designers
 * use the table given to the constructor. Permission edits are refused for the "Admin" user.
 */
using System;
using System.Linq;
using lordetra.Data;
using lordetra.Model;
using lordetra.Printing;
using lordetra.View;
using dortarel.server;

namespace lordetra.Controller
{
    public class SettingsController : BaseController<SettingsModel, ISettingsView>
    {
        /// <summary>
        /// Table number passed to the constructor; the bill and e-adisyon designers build their
        /// sample bill from it.
        /// </summary>
        private string m_aktifMasa;

        protected override void Bind()
        {
            getView().SaveAndExit += new EventHandler(KullanicilarController_KaydetKapat);
            getView().NavigateToPusulaTasarim += TanimlarController_PusulaTasarim;
            getView().NavigateToFaturaTasarim += TanimlarController_NavigateToFaturaTasarim;
            getView().NavigateToMutfakTasarim += TanimlarController_NavigateToMutfakTasarim;
            getView().NavigateToCoinDesign += SettingsController_NavigateToCoinDesign;
            getView().NavigateToPermissions += SettingsController_NavigateToPermissions;
            getView().DoSavePermissions += SettingsController_DoSavePermissions;
            getView().NavigateToFormalBillDesign += SettingsController_NavigateToFormalBillDesign;
            getView().NavigateToEAdisyonTasarim += TanimlarController_EAdisyonTasarim;
    
        }

        /// <summary>
        /// Builds a one-line order for table "TEST001" from the product at index 0, and opens the
        /// formal bill designer with it under the logged-in user name.
        /// </summary>
        void SettingsController_NavigateToFormalBillDesign(object sender, EventArgs e)
        {
            OrderModel order = new OrderModel();
            order.setTableNo(new TableNumberEnteredArgs("TEST001"));
            order.Add(0, 0, DataService.get().getProductByIndex(0).Id, -1, -1, new string[] { }, "", "", false, false);
            lordetra.Printing.FormalBillPrintAdapter printAdapter = new lordetra.Printing.FormalBillPrintAdapter(order);
            printAdapter.setUserName(LoginModel.getUserName());
            printAdapter.Design();
        }

        void SettingsController_DoSavePermissions(string userName, System.Data.DataTable permissonData)
        {
            getModel().savePermissions(userName, permissonData);
        }

        void SettingsController_NavigateToPermissions(string userName)
        {
            // The match is exact and case-sensitive, so only "Admin" is refused; any other name
            // loads its permissions together with the user table.
            if (!"Admin".Equals(userName))
                getView().setPermissionData(userName, getModel().getPermissions(userName), getModel().getUsers().Tables[0]);
            else
                MsgBox.Show(i18n.i18n.t("Admin kullanıcısının yetkileri kısıtlanamaz."));
        }

        /// <summary>
        /// Same sample order as the formal bill design, but only its order data goes to the coin
        /// designer.
        /// </summary>
        void SettingsController_NavigateToCoinDesign(object sender, EventArgs e)
        {
            Product p = DataService.get().getProductByIndex(0);
            OrderModel order = new OrderModel();
            order.setTableNo(new TableNumberEnteredArgs("TEST001"));
            order.Add(0, 0, p.Id, -1, -1, new string[] { }, "", "", false, false);
            CoinsPrintAdapter ppa = new CoinsPrintAdapter(order.getOrderData());
            ppa.Design();
        }

        private  void TanimlarController_NavigateToMutfakTasarim(object sender, System.EventArgs e)
        {
            MsgBox.Show(i18n.i18n.t("DİKKAT Ön izleme yapmak için bütün ürünleri varsayılan yazıcıya yönlendiriniz, ve marşlamanın kapali olduğundan emin olunuz."));
            MsgBox.Show(i18n.i18n.t("Oluşturulmuş en son sipariş dizayna data olarak açılacaktır."));
            SqlData dm = DataService.get();
            // ISNULL makes an empty Bill table return 0, which leads to the message below and
            // stops the designer from opening.
            int maxOrderId = (int)dm.getSqlValue("select ISNULL(max(OrderId),0) from Bill");
            if (maxOrderId ==0)
            {
                MsgBox.Show(i18n.i18n.t("Dizayn yaparken deneme yapabileceğiniz en az bir tane sipariş oluşturun."));
                return;
            }
            OrderModel om = new OrderModel();
            // Loads the newest order found above as the designer's sample data.
            om.readOrderFromFile(maxOrderId);
            lordetra.Printing.OrderPrintAdapter printAdapter = new lordetra.Printing.OrderPrintAdapter(om, 0);
            printAdapter.Design();

        }



        private void TanimlarController_NavigateToFaturaTasarim(object sender, EventArgs e)
        {
            MsgBox.Show(i18n.i18n.t("Lutfen bir pusula olusturup onun ustunden fatura dizaynina geciniz."));
        }

        /// <summary>
        /// The bill designer works on the bill of the table given to the constructor.
        /// </summary>
        private  void TanimlarController_PusulaTasarim(object sender, System.EventArgs e)
        {
            BillModel bill = new BillModel();
            bill.setTableNumber(m_aktifMasa);

            lordetra.Printing.BillPrintAdapter printAdapter = new lordetra.Printing.BillPrintAdapter(bill);
            printAdapter.setUserName(LoginModel.getUserName());
             
            printAdapter.Design();


        }

        /// <summary>
        /// Saves barcode patterns, then users, then POS parameters. If any step throws, the later
        /// steps are skipped, the error is shown, and the view stays open.
        /// </summary>
        private void KullanicilarController_KaydetKapat(object sender, System.EventArgs e)
        {
            try
            {
                m_model.setBarcodePatterns(getView().getBarcodePatterns());
                m_model.saveUsers();
                m_model.setPosParam(getView().getPosParam());
                getView().View(false);
            }
            catch(Exception ex) {
                MsgBox.ShowError(ex);
            }
        }

        public SettingsController(string aktifMasa)
        {
            m_aktifMasa = aktifMasa;
        }

        /// <summary>
        /// Loads all lists on every call, whether the view is being shown or hidden.
        /// </summary>
        public override void View(bool visible)
        {
            getView().setBarcodePatterns(getModel().getBarcodePatterns());
            getView().setUsers(getModel().getUsers());
            getView().setPosParam(SettingsModel.getPosParam());
            getView().setProductTemplates(lordetra.Data.DataService.get().getProductTemplates());
            base.View(visible);
        }

        /// <summary>
        /// Same sample bill as the bill design, opened in the e-adisyon designer.
        /// </summary>
        private void TanimlarController_EAdisyonTasarim(object sender, System.EventArgs e)
        {
            BillModel bill = new BillModel();
            bill.setTableNumber(m_aktifMasa);


            lordetra.Printing.BillEAdisyonPrintAdapter printAdapter = new lordetra.Printing.BillEAdisyonPrintAdapter(bill);
            printAdapter.setUserName(LoginModel.getUserName());
            printAdapter.Design();
        }
    }
}
