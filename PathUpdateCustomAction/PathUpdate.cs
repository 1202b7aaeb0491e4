/*
 * Puts a directory, given by the installer parameter "pluginDirectory", at the front of the
 * machine-level Path variable when installing, and takes it out again on rollback or uninstall.
 * Install saves the Path it found and the directory in the install state dictionary. Rollback and
 * Uninstall read those saved entries back. If the new Path can't be written for lack of
 * privileges, the error surfaces as an InstallException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Text.RegularExpressions;

namespace PathUpdateCustomAction
{
    [RunInstaller(true)]
    public class PathUpdate : Installer
    {
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            string pluginDirectory = this.Context.Parameters["pluginDirectory"];

            // A missing or empty parameter leaves Path alone and saves no state, so Rollback and
            // Uninstall later skip their Path steps.
            if (!String.IsNullOrEmpty(pluginDirectory))
            {
                string oldPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine);
                try
                {
                    // For example, with directory C:\P and Path "A;B", the new Path is "C:\P;A;B".
                    // The state is saved only after this write succeeds.
                    Environment.SetEnvironmentVariable("Path", pluginDirectory + ";" + oldPath, EnvironmentVariableTarget.Machine);
                    stateSaver.Add("preinstallPath", oldPath);
                    stateSaver.Add("pluginDirectory", pluginDirectory);
                }
                catch (System.Security.SecurityException)
                {
                    throw new InstallException("You have insufficient privileges to alter the system variable PATH");
                }
            }
            base.Install(stateSaver);
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            // Writes back the whole Path saved by Install, so any other Path changes made since
            // then are lost.
            if (!String.IsNullOrEmpty((String) savedState["preinstallPath"])) {
                try
                {
                    Environment.SetEnvironmentVariable("Path", (String) savedState["preinstallPath"], EnvironmentVariableTarget.Machine);
                }
                catch (System.Security.SecurityException)
                {
                    throw new InstallException("You have insufficient privileges to alter the system variable PATH");
                }
            }
            base.Rollback(savedState);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            if (!String.IsNullOrEmpty((String)savedState["preinstallPath"]))
            {
                // Starts from the current Path rather than the saved one, so changes made after
                // Install are kept.
                string oldPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine);
            
                try
                {
                    string pluginPath = (String)savedState["pluginDirectory"] + ";";
                    // Removes only the first "<pluginDirectory>;", the one Install put in front, so an
                    // entry the Path already had stays; if the directory is now the last entry, with
                    // no trailing ";", it stays.
                    Environment.SetEnvironmentVariable("Path", new Regex(Regex.Escape(pluginPath)).Replace(oldPath, "", 1), EnvironmentVariableTarget.Machine);
                }
                catch (System.Security.SecurityException)
                {
                    throw new InstallException("You have insufficient privileges to alter the system variable PATH");
                }
            }
            base.Uninstall(savedState);
        }
    }
}
