using System;
using System.Threading;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Controller.PhoneOrder;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using dortarel.Gui;
using dortarel.i18ntranslators;
using dortarel.server;

namespace lordetra
{
    /// <summary>
    /// Start of the phone-order program (PaketServisi.exe, beside App.exe): one copy at a time,
    /// the database as the POS program opens it, the login, then the phone-order list.
    /// </summary>
    static class PaketServisiProgram
    {
        [STAThread]
        static void Main()
        {
            // The order number mutex is held while the program runs: a second start brings the
            // running copy forward and ends.
            bool ilkKopya;
            Mutex orderNoMutex = new Mutex(true, OrderNoGenerator.MUTEX_NAME, out ilkKopya);
            if (!ilkKopya)
            {
                ApplicationActivator.launch("PaketServisi.exe", Application.StartupPath);
                return;
            }

            LogManager.register(new TextLog(TextLog.getLogFileNameFor("PaketServisi")));
            RegUtil.regAll();
            DataService.set(SqlDataFactory.createSqlData());
            // An exception that leaves a screen's event handler is the program's message to the user.
            Application.ThreadException += (s, e) => MsgBox.ShowError(e.Exception);

            // The list needs a user (permissions, the user on deleted lines): it opens after the login.
            LoginController login = new LoginController();
            login.Authenticated += (userNo, modul) => new PhoneOrderController(orderNoMutex).View(true);
            login.Login();
            Application.Run();
            GC.KeepAlive(orderNoMutex);
        }
    }
}
