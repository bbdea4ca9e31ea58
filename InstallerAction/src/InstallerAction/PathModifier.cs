/*
 * After installation, machine PATH gets the directory holding each installed LibreOffice version's
 * binaries. The 64-bit registry view of HKLM is read, and every version subkey's Path value is
 * reduced to its directory. That directory is appended to the Machine PATH unless its text already
 * appears there. Nothing changes when the LibreOffice key is absent.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace PathVariableModfier
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling discover this class and run its overrides.
    /// </summary>
    [RunInstaller(true)]
    public class PathModifier : Installer
    {
        protected override void OnAfterInstall(IDictionary savedState)
        {
            // The base call raises the AfterInstall event before PATH is touched.
            base.OnAfterInstall(savedState);

            //setting the subkey of the lhkm
            using (Microsoft.Win32.RegistryKey lhklm = Microsoft.Win32.RegistryKey.OpenBaseKey
                (Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            {
                //this points to where LO is installed
                using (Microsoft.Win32.RegistryKey softwareSubKey = lhklm.OpenSubKey("SOFTWARE\\LibreOffice\\LibreOffice"))
                {
                    if (softwareSubKey != null)
                    {
                        string[] subKeys = softwareSubKey.GetSubKeyNames();

                        //loop through each subkey
                        foreach (string subKey in subKeys)
                        {
                            Microsoft.Win32.RegistryKey regCurSubkeyKey = softwareSubKey.OpenSubKey(subKey);
                            if (regCurSubkeyKey != null)
                            {
                                //stripping off the LO binaries directory
                                string curLODir = System.IO.Path.GetDirectoryName(regCurSubkeyKey.GetValue("Path").ToString());

                                //setting the LO environment variable
                                string name = "PATH";
                                EnvironmentVariableTarget 
                                     target = EnvironmentVariableTarget.Machine;
                                // PATH is re-read on every iteration, so a directory appended for
                                // an earlier subkey counts as present for later ones.
                                string currentValue = 
                                    Environment.GetEnvironmentVariable(name, target);

                                //if the current LO binaries aren't in the path, add it
                                if (!currentValue.Contains(curLODir))
                                {
                                    // For example, "C:\Windows" with "C:\LO\program" becomes
                                    // "C:\Windows;C:\LO\program;".
                                    string updatedValue = 
                                        currentValue + String.Format(";{0};", curLODir);
                                    // The Machine target writes the system-wide value, which needs
                                    // administrator rights.
                                    Environment.SetEnvironmentVariable(name, updatedValue, target);
                                }
                            }
                        }
                    }
                    return;
                }
            }
        }
    }
}
