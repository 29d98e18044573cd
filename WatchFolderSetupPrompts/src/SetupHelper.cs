/*
 * Installer hooks, found through the RunInstaller attribute, that manage the WatchFolder program
 * around its setup. Before install and during uninstall they end any running WatchFolder process.
 * Install reads the pRUNATSTARTUP, pENABLEDELETE and pDIR values from Context.Parameters,
 * optionally creates a Startup-folder shortcut, and writes the EnableDelete setting into the
 * installed config file. Commit then launches WatchFolder.exe from pDIR, and after uninstall the
 * Startup shortcut is deleted. Most steps catch their own exceptions and only log them through
 * Context.LogMessage, so a failed step does not stop the installer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using IWshRuntimeLibrary;
using System.IO;

namespace WatchFolderSetupPrompts
{
    [RunInstaller(true)]
    public class SetupHelper : Installer
    {
        /// <summary>
        /// Container created in InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components;

        public SetupHelper()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // Ends running instances before the base install steps run.
            StopProgram("WatchFolder");
        }

        public override void Install(IDictionary stateSaver)
        {
            try
            {
                base.Install(stateSaver);
                // Each value is written as an entry whose event source is the label string and
                // whose message is the raw parameter.
                System.Diagnostics.EventLog.WriteEntry("RUNATSTARTUP value", Context.Parameters["pRUNATSTARTUP"]);
                System.Diagnostics.EventLog.WriteEntry("ENABLEDELETE value", Context.Parameters["pENABLEDELETE"]);
                System.Diagnostics.EventLog.WriteEntry("DIR value", Context.Parameters["pDIR"]);

                // Only the exact string "1" adds the shortcut; a missing parameter is null and
                // adds none.
                if (Context.Parameters["pRUNATSTARTUP"] == "1")
                {
                    // The shortcut goes into the current user's Startup folder and is named
                    // WatchFolder.lnk.
                    CreateShortcut("WatchFolder", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup),
                        Context.Parameters["pDIR"], " Display / Print / Delete pdf files");
                }

                // Path.Combine adds a separator when pDIR lacks one, unlike the string joins for
                // the shortcut target and in Commit.
                string configFilePath = System.IO.Path.Combine(Context.Parameters["pDIR"], "watchFolder.exe.config");

                string configValue;
                // "" or "0" gives "false"; every other value gives "true". A missing parameter is
                // null, matches no case and falls to default, so it also enables delete.
                switch (Context.Parameters["pENABLEDELETE"])
                {
                    case "":
                    case "0":
                        configValue = "false";
                        break;
                    case "1":
                        configValue = "true";
                        break;
                    default:
                        configValue = "true";
                        break;
                }

                EnableDelete(configFilePath, configValue);
            }
            catch (Exception ex)
            {
                // Errors are only logged; Install still returns normally.
                Context.LogMessage(string.Format("ERROR: {0}", ex.Message));
            }
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
        }
        public override void Commit(IDictionary savedState)
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                String targetDir = Context.Parameters["pDIR"];

                // Plain concatenation: pDIR "C:\App\" gives "C:\App\WatchFolder.exe", but "C:\App"
                // gives "C:\AppWatchFolder.exe".
                process.StartInfo.FileName = targetDir + "WatchFolder.exe";
                process.StartInfo.WorkingDirectory = targetDir;
                process.EnableRaisingEvents = true;

                process.Start();
            }
            catch (Exception ex)
            {
                Context.LogMessage(string.Format("ERROR: {0}", ex.Message));
            }
        }
        protected override void OnCommitting(IDictionary savedState)
        {
        }
        protected override void OnCommitted(IDictionary savedState)
        {
        }
        public override void Rollback(IDictionary savedState)
        {
        }
        protected override void OnBeforeRollback(IDictionary savedState)
        {
        }
        protected override void OnAfterRollback(IDictionary savedState)
        {
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
        }
        public override void Uninstall(IDictionary savedState)
        {
            // StopProgram handles its own errors, but exceptions from base.Uninstall propagate to
            // the installer.
            StopProgram("WatchFolder");
            base.Uninstall(savedState);
        }
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            try
            {
                // File.Delete does not throw when the file is absent, so uninstalling without a
                // shortcut is fine.
                System.IO.File.Delete(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup), "WatchFolder.lnk"));
            }
            catch (Exception ex)
            {
                Context.LogMessage(string.Format("ERROR: {0}", ex.Message));
            }
        }

        public void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation, string targetDescription)
        {
            try
            {
                string shortcutLocation = System.IO.Path.Combine(shortcutPath, shortcutName + ".lnk");
                WshShell shell = new WshShell();
                // This only builds the shortcut object; nothing is written to disk until Save.
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);

                shortcut.Description = targetDescription;
                // The target is the install folder plus the shortcut name and .exe with no
                // separator, so it relies on pDIR ending in a separator.
                shortcut.TargetPath = targetFileLocation + shortcutName + ".exe";
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Context.LogMessage(string.Format("ERROR: {0}", ex.Message));
            }
        }
        public void StopProgram(string programName)
        {
            try
            {
                // The name is matched without the .exe extension; if nothing matches, the array is
                // empty and the loop does nothing.
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(programName);
                foreach (System.Diagnostics.Process process in processes)
                {
                    // One failing Kill leaves the loop, so any later processes keep running.
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Context.LogMessage(string.Format("ERROR: {0}", ex.Message));
            }
        }

        public void EnableDelete(string path, string enable)
        {
            try
            {
                System.Xml.XmlDocument configXml = new System.Xml.XmlDocument();
                // A missing or malformed file throws here, so the failure is logged and nothing is
                // changed.
                configXml.Load(path);

                System.Xml.XmlNodeList nodeList = configXml.SelectNodes("/configuration/appSettings/add");
                bool found = false;

                foreach (System.Xml.XmlNode node in nodeList)
                {
                    // The key comparison is case-sensitive, and only the first matching entry is
                    // updated.
                    if (node.Attributes["key"].Value == "EnableDelete")
                    {
                        node.Attributes["value"].Value = enable;
                        found = true;
                        break;
                    }
                }

                // The file is rewritten only when the key exists; otherwise it is left untouched.
                if (found)
                {
                    configXml.Save(path);
                }
            }
            catch (Exception ex)
            {
                Context.LogMessage(string.Format("ERROR: {0}", ex.Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose, not when called from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

    }
}
