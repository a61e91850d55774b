/*
 * Brings an already running copy of a program to the front, or starts a new one in the given
 * working folder when no other copy is running.
 */
using System.Windows.Forms;
using System.Diagnostics;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;

namespace dortarel.Gui
{
    public class ApplicationActivator
    {
        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(int hWnd);

        public static void launch(string exeName, string workingDir)
        {
            try
            {
                Process proc;
                // Process names carry no extension, so "X.exe" is looked up as "X". Any running
                // instance other than this process counts, whatever folder it was started from.
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName))
                    .Where(p => p.Id != Process.GetCurrentProcess().Id).ToArray();
                if (processes.Length > 0)
                {
                    proc = processes[0];
                    // A found instance with no main window has a zero handle. It still counts as
                    // running, so nothing is focused and nothing new is started.
                    if (proc.MainWindowHandle.ToInt32() != 0)
                        SetForegroundWindow(proc.MainWindowHandle.ToInt32());
                    return;
                }

                // Reached only when no other instance was found.
                proc = new Process();
                proc.StartInfo.FileName = exeName;
                proc.StartInfo.WorkingDirectory = workingDir;
                proc.Start();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing executable or a process that exits between the
                // lookup and the handle read, is shown to the user in a message box and not passed
                // to the caller.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
