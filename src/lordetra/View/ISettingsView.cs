/*
 * Declares the settings view and the delegates used by its events and by the product editor. Its
 * events cover saving, opening the design screens, and viewing or saving a user's permissions,
 * which arrive as a user name with a permission DataTable. Getters and setters carry the barcode
 * patterns and the POS parameter, and setters load users and product templates.
 */
using System.Data;

namespace lordetra.View
{
    public interface ISettingsView : IBaseView
    {
        event System.EventHandler SaveAndExit;
        event System.EventHandler NavigateToPusulaTasarim;
        event System.EventHandler NavigateToFaturaTasarim;
        event System.EventHandler NavigateToMutfakTasarim;
        event System.EventHandler NavigateToCoinDesign;
        event System.EventHandler NavigateToFormalBillDesign;
        event System.EventHandler NavigateToEAdisyonTasarim;

        string getBarcodePatterns();
        void setBarcodePatterns(string s);

        void setUsers(DataSet usersDataset);

        void setPermissionData(string userName, DataTable permissionData, DataTable userList);

        event NavigateToPermissionsEventHandler NavigateToPermissions;

        event SavePermissionsEventHandler DoSavePermissions;

        string getPosParam();

        void setPosParam(string p);

        void setProductTemplates(DataSet dataSet);
    }
    public delegate void NavigateToPermissionsEventHandler(string userName);
    public delegate void SavePermissionsEventHandler(string userName, DataTable permissonData);

    public delegate void Secim1SelectedEventHandler(int secim1Id);

    /// <summary>
    /// menuId is optional and defaults to 0, while the other four ids must be given.
    /// </summary>
    public delegate void NavigateToTemplateEditEventHandler(int productId, int choice1Id, int choice2Id, int optionsId, int menuId = 0);
}
