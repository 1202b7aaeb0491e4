using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Security.Cryptography;
using System.Security.Permissions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace InclusionListCustomActions
{
    // Register a custom action with WiX to participate in the Install, Commit, Rollback, and Uninstall phases of the installer
    // install: create the registry key and set the PluginDirectory value

    [System.ComponentModel.RunInstaller(true)]
    public class TrustInstaller : System.Configuration.Install.Installer
    {
        private const string RSA_PublicKey = @"<RSAKeyValue>
                <Modulus>zYGWOK5covLB397Qq5WN1jydH4vDXYYuXfCxcvWrrIhqtdqxInsLyMilS5FeIhPp+fUjnbX0bnau7+6kPMfEwFlcP6uzczMmpmKBYXmhYvRuiJXQbt3Hn9KkURF2YbpwimWhlhaJp12B0ERm5dtWnkDK/Nx2JC5EMADl1n17lRHVWB2j6E8LyYjcotZTmWzKY8qZapqSXkxNEegv01tbXl9So3MtpbuERQ2MGRV2ywjamqZwFehN7Gn9XbJrj+0pUTc4i8ZGSRWUUJiw9Gik194JcWd0nneMHYVrl+rnX0XM4OZxDdFjAJN7MZiOC7QTvbPQ7vHfIe6pYGHuN0M9ww==</Modulus>
                <Exponent>AQAB</Exponent>
            </RSAKeyValue>";
        private const string msfRegKey = "SOFTWARE\\\\Wow6432Node\\\\Microsoft\\\\Microsoft Solver Foundation";
        
        public override void Install(IDictionary stateSaver)
        {
            
            try
            {
                // Fail if the caller doesn't have full trust.
                SecurityPermission perm = new SecurityPermission(PermissionState.Unrestricted);
                // Demand throws SecurityException unless every caller has unrestricted permission.
                perm.Demand();

                

            }
            catch (System.Security.SecurityException)
            {
                // Rethrown as InstallException so the installer reports this message and stops.
                throw new System.Configuration.Install.InstallException("You have insufficient privileges to register a trust relationship. "
                     + "Start Excel and confirm the trust dialog to run the addin.");
            }
            
            // An absent or empty parameter leaves the registry unchanged.
            string pluginDir = Context.Parameters["pluginDirectory"];
            if (!string.IsNullOrEmpty(pluginDir))
            {
                // CreateSubKey opens the key if it already exists; writing under LocalMachine
                // needs administrator rights.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(msfRegKey))
                    key.SetValue("PluginDirectory", pluginDir);
                // Rollback and Uninstall delete the value only when this entry exists, so it is saved
                // only when a directory was actually written.
                stateSaver.Add("pluginKey", pluginDir);
            }

            base.Install(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            // Undoes Install: the same value is deleted as at Uninstall.
            if (!string.IsNullOrEmpty((string)savedState["pluginKey"]))
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(msfRegKey, true))
                    key?.DeleteValue("PluginDirectory", false);
            }
            base.Rollback(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            // A missing "pluginKey" entry casts to null, so no registry key is touched when no
            // directory was recorded at install.
            if (!string.IsNullOrEmpty((string)savedState["pluginKey"]))
            {
                // Only the PluginDirectory value is deleted: the key is shared and keeps its other
                // values and subkeys, and a key or value that is already gone is left as it is.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(msfRegKey, true))
                    key?.DeleteValue("PluginDirectory", false);
            }

            base.Uninstall(savedState);
        }
    }
}
