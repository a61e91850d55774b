using System;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Data.Checks;
using lordetra.Log;
using lordetra.Model;
using dortarel.i18ntranslators;
using dortarel.Model;
using dortarel.Pos;
using dortarel.server;

namespace lordetra
{
    /// <summary>
    /// Start of the POS program: logging, translators, database, register, then the main window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // "App.exe entegrasyon ...": the accounting integration service instead of the POS.
            if (args.Length > 0 && args[0] == "entegrasyon")
            {
                dortarel.Model.Integration.IntegrationService.Run(args);
                return;
            }

            // The log goes to Logs\Sefim\<date>.log beside the exe; without a Logs folder it is off.
            LogManager.register(new TextLog(TextLog.getLogFileNameFor("Sefim")));
            RegUtil.regAll();

            // Reads connectionstring.txt beside the exe, creates or upgrades the database.
            DataService.set(SqlDataFactory.createSqlData());

            // The validity checks (the server's clock, the Turkish formats): a failed one ends the
            // program after its message; a warning is shown and the start goes on.
            CheckManager checks = new CheckManager();
            if (!checks.IsValid())
            {
                MsgBox.ShowError(checks.getMessage());
                return;
            }
            if (!string.IsNullOrEmpty(checks.getWarnings()))
                MsgBox.Show(checks.getWarnings());

            // A register that did not start (e.g. its licence was refused) ends the program after
            // its message: nothing is sold through it.
            if (!CashReg.initCashReg())
                return;

            // "App.exe server": the socket/JSON server and the print queue, no window.
            if (args.Length > 0 && "server".Equals(args[0]))
            {
                ServerConsole.run();
                return;
            }

            // An exception that leaves a screen's event handler is the program's message to the user.
            Application.ThreadException += (s, e) => MsgBox.ShowError(e.Exception);
            // The main window raises NavigateToLogin when shown; the message loop runs until
            // Application.Exit.
            new AppController().View(true);
            // The price template schedule; tick() itself switches at most once a minute.
            Timer sablonTimer = new Timer();
            sablonTimer.Interval = 10000;
            sablonTimer.Tick += (s, e) => ProductTemplateAutomation.tick();
            sablonTimer.Start();
            Application.Run();
        }
    }
}
