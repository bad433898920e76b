/*
 * Starts a VBScript from the Utilities\Scripts folder under the application base directory through
 * the shell, with a hidden window, and blocks until it finishes.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Windows;

namespace DistributionPlanningAssistant.Utilities
{
    public static class RunSAPScript
    {

        public static void RunScript()
        {
            // UseShellExecute lets Windows open the .vbs file with its registered script host.
            Process proc = new Process
            {
                StartInfo =
                {
                    FileName = "ScriptSAP.vbs",
                    UseShellExecute = true,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory + "Utilities\\Scripts\\",
                    Arguments = "//B //Nologo vbscript.vbs",
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
            proc.Start();
            // No timeout is given, so a UI-thread caller stays frozen until the script exits.
            proc.WaitForExit();
            proc.Close();
        }
    }
}
