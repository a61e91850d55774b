/*
 * Drives the main screen flow: login, then table number entry, then the order screen, and back to
 * login when an order closes. Each step's controller is created on first use and reused, and its
 * events call the next step. `selectedTable` is the shared state: the table handler stores it, and
 * `CreateOrder` reads it later, possibly after a user is picked. Selecting a table first settles
 * any existing lock on it. It then opens the order either for a chosen user (single-user mode) or
 * with no predefined user.
 */
using System;
using lordetra.View;
using lordetra.Data;
using System.Data;
using lordetra.Model;
using lordetra.Log;
using i18n;
using System.Windows.Forms;
using dortarel.Gui;


namespace lordetra.Controller
{
    public class AppController : BaseController<AppModel, IAppView>
    {
        /*
        ** Bind() : View'ın Eventlerine bind edilmesi
        */
        protected override void Bind()
        {
            // `Bind` runs from `setView`, so this subscription is made when `getView` first
            // creates the view.
            m_view.NavigateToLogin += new EventHandler(view_LoginEventHandler);
        }

        public override void View(bool visible)
        {
            base.View(visible);
        }

        TableSelectionController tableSelectionController;
        OrderController siparisController;
        LoginController controller;
        /// <summary>
        /// Static, so one pick-user view and its `OnUserSelected` subscription are shared by every
        /// `AppController` instance. The handler stays bound to whichever instance created it.
        /// </summary>
        static IPickUserView pickUser;

        /// <summary>
        /// Set by `view_MasanoGirildi` before `CreateOrder` runs. `CreateOrder` dereferences it, so
        /// an order can only be opened after a table was chosen.
        /// </summary>
        TableNumberEnteredArgs selectedTable;
     
        /// <summary>
        /// The user number and module are not used; any successful authentication goes straight to
        /// table number entry.
        /// </summary>
        private void controller_Authenticated(string userNo, string modul="")
        {
            MasanoGir();
        }

        public void Login()
        {
            // The controller and its `Authenticated` handler are created once. Repeated `Login`
            // calls after logout or after an order closes reuse them without stacking handlers.
            if (controller == null)  {
                controller = new lordetra.Controller.LoginController();
                controller.Authenticated += new lordetra.View.AuthenticateEventHandler(this.controller_Authenticated);
            }
            controller.Login();
        }

        /* Masa Numarası giriş ekranını gösteriyor */
        private void MasanoGir()
        {
            // Created and subscribed once. Later calls only show the same table selection view
            // again.
            if(tableSelectionController == null){                
                tableSelectionController = new TableSelectionController();
                tableSelectionController.TableSelected += new BaseEventHandler<TableNumberEnteredArgs>(this.view_MasanoGirildi);
                tableSelectionController.DoExit += new EventHandler(this.tableSelectionController_DoExit);
            }
            tableSelectionController.View(true);
        }

        private void tableSelectionController_DoExit(object sender, EventArgs e)
        {
            // With logout-on-exit, the session ends and the login screen returns in place of table
            // selection instead of closing the application.
            if (FeatureManager.getInstance().getExitMode()==FeatureManager.ExitMode.ExitWithLogout)
            {
                // Logs out first, then hides table selection and restarts the login flow. Without
                // exit-with-logout, the `else` branch closes the whole application through the
                // view.
                LoginModel.logOut();
                tableSelectionController.View(false);
                Login();
            }
            else
            getView().ExitApplication();
        }
        
        

        private void siparis_SiparisClosed(object sender, EventArgs e)
        {
            // The reference is cleared even if hiding throws. This lets the next `CreateOrder`
            // build a fresh `OrderController` with a new `OrderClosed` subscription.
            try
            {
                siparisController.View(false);
                siparisController = null;
            }
            catch
            {
                siparisController = null;
            }
            
            // The user's login record is removed only while the login is still valid. The flow
            // then returns to login in either case.
            if (LoginModel.getLoginValid())
                DataService.get().delUserLogin(LoginModel.getUserName());
           
            Login();
        }

        public string getTablePrefix(string groupName)
        {
            // Matches table groups by `Name` and takes the first row's `Prefix`. Single quotes are
            // doubled so the filter expression stays valid, e.g. `Bar's` becomes `Name='Bar''s'`.
            // A null name is treated as empty, and no match returns an empty string.
            DataRow[] dslist = DataService.get().getTableGroups().Tables[0].Select("Name='" + (groupName ?? "").Replace("'", "''") + "'");
            if (dslist.Length != 0)
                return dslist[0]["Prefix"].ToString();
            else return "";
        }

        /// <summary>
        /// The predefined user (null in multi-user mode) goes both to `KuverManager` and to the
        /// order model. An existing order controller is reused; otherwise one is created and
        /// subscribed.
        /// </summary>
        private void CreateOrder(String predefinedUserName)
        {
            lordetra.Model.Kuver.KuverManager.getInstance().setPredefinedUserName(predefinedUserName);
            LogManager.log("CreateOrder>>" + selectedTable);
            if (siparisController == null)
            {
                siparisController = new OrderController();
                siparisController.OrderClosed += new EventHandler(siparis_SiparisClosed);
            }

            // A reservation id of 0 means no reservation, so reservation info is set only for a
            // nonzero id.
            if (selectedTable.reservationId != 0)
                siparisController.setReservationInfo(selectedTable.reservationId);
            siparisController.setTableNo(selectedTable);
            siparisController.getModel().setPreDefinedUser(predefinedUserName);
            siparisController.View(true);
        }

        IPickUserView getPickUser() {
            // Created on first use through `Locator` and subscribed once.
            if (pickUser == null)
            {
                pickUser = (IPickUserView)Locator.CreateInstance(typeof(IPickUserView));
                pickUser.OnUserSelected += new UserEnteredEventHandler(this.pickUser_OnUserSelected);
            }
            return pickUser;            
        }

        void pickUser_OnUserSelected(string userName) {
            // An empty selection does nothing, leaving table selection on screen. Otherwise the
            // order opens for the converted user name and table selection is hidden.
            if (String.IsNullOrEmpty(userName)) return;
            CreateOrder(DataService.getString(userName));           
            tableSelectionController.View(false);


        }

        #region "Event Handlers"
            private void view_LoginEventHandler(object sender, EventArgs e)
            {
                Login();
            }


            private void view_MasanoGirildi(TableNumberEnteredArgs ev)
            {                
                DataService.get().tableLockControl(ev.tableNo);
                selectedTable = ev;
                Locked currentLoc;
                // For a table that is already locked: with `MasaKilidiAcma`, a lock whose `locked`
                // flag is set is taken over (unlock, then lock with `true`) if the user also has
                // `OdemeAlma`. Any other case asks Yes/No, and only Yes unlocks. Without
                // `MasaKilidiAcma`, `OdemeAlma` takes the lock over. A different user gets a
                // message and the handler stops. The locking user falls through.
                if( LockManager.getInstance().isLocked(ev.tableNo, out currentLoc))
                {
                    if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.MasaKilidiAcma)) {

                        if (currentLoc.locked)
                        {
                            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.OdemeAlma))
                            {
                                LockManager.getInstance().setUnLock(ev.tableNo);
                                LockManager.getInstance().setLock(ev.tableNo, true);
                            }
                            else
                            {

                                DialogResult res = YesNoCancelMessageBox.Show(i18n.i18n.t("Masa '" + currentLoc.userName + "' kullanıcısı tarafından kilitlendi. Kilidi açmak istermisiniz"),"UYARI");
                                if (res == DialogResult.Yes)
                                    LockManager.getInstance().setUnLock(ev.tableNo);
                                else
                                    return;
                            }
                        }
                        else
                        {
                            DialogResult res = YesNoCancelMessageBox.Show(i18n.i18n.t("Masa '" + currentLoc.userName + "' kullanıcısı tarafından kilitlendi. Kilidi açmak istermisiniz"), "UYARI");
                            if (res == DialogResult.Yes)
                                LockManager.getInstance().setUnLock(ev.tableNo);
                            else
                                return;
                        }
                    }
                    else if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.OdemeAlma))
                    {
                        LockManager.getInstance().setUnLock(ev.tableNo);
                        LockManager.getInstance().setLock(ev.tableNo, true);
                    }
                    else if (LoginModel.getUserName() != currentLoc.userName)
                    {
                        
                        // Kilidini açmak için Kilitlenen Kullanıcı İle Giriş Yapılmalıdır
                        MsgBox.Show(i18n.i18n.t("Masa '" + currentLoc.userName + "' kullanıcısı tarafından kilitlendi."));
                        return;
                    }
                }
                // Single-user mode picks whose order this is. It either always shows the picker,
                // or uses the table's first user and shows the picker only when the table has
                // none. The order then opens from `pickUser_OnUserSelected`.
                if (FeatureManager.getInstance().isSingleUserModeEnabled()) {
                    LogManager.log("view_MasanoGirildi>>isSingleUserModeEnabled");
                    if (FeatureManager.getInstance().isSingleUserMode_SelectUserAlways()) {
                        getPickUser().View();
                    } else {
                        String firstUser = DataService.get().getFirstUserName(ev.tableNo);
                        if (String.IsNullOrEmpty(firstUser)) {
                            getPickUser().View();
                        } else {
                            // If the table is not locked and the returned record's user differs
                            // from the current login, it locks the table with `false` and
                            // refreshes `TableChecker`. Both modes repeat this step before the
                            // order opens.
                            if (!LockManager.getInstance().isLocked(ev.tableNo,out currentLoc))
                            {
                                if (LoginModel.getUserName() != currentLoc.userName)
                                {
                                    LockManager.getInstance().setLock(ev.tableNo, false);
                                    TableChecker.refresh();
                                }
                            }                            
                            CreateOrder(firstUser);
                            tableSelectionController.View(false);
                        }
                    }
                } else {
                    LogManager.log("view_MasanoGirildi>>isSingleUserModeEnabled değilse");
                    if (!LockManager.getInstance().isLocked(ev.tableNo, out currentLoc))
                    {
                        if (LoginModel.getUserName() != currentLoc.userName)
                        {
                            LockManager.getInstance().setLock(ev.tableNo, false);
                            TableChecker.refresh();
                        }
                    }

                    // Unlike the single-user path, table selection is hidden before the order
                    // opens, and no predefined user is passed.
                    tableSelectionController.View(false);
                    CreateOrder(null);
                }              
            }
           
        #endregion //View Event Handlers
    }
}
