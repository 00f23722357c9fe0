/*
 * Writes a query URL and an API key, given as installer context parameters, into the user settings
 * of the installed assembly's .config file. Install reads one pair of parameters and Commit reads
 * a second pair. When both values in a pair are non-empty, each passes them to a shared routine.
 * That routine walks configuration, then userSettings, then the settings section of the XML, sets
 * the two named settings and saves the file. On failure a message box shows the error, base
 * rollback runs and the exception is rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace OutlookAddIn_VSTO
{
    /// <summary>
    /// RunInstaller(true) marks this class so installer tooling creates it and calls its Install,
    /// Commit, Rollback and Uninstall overrides.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerSetup : Installer
    {
        /// <summary>
        /// Created in InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components;

        public InstallerSetup()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            try
            {
                // A parameter that was not passed comes back null, which fails the IsNullOrEmpty
                // check, so the file is left untouched unless both values arrive.
                string query_url = this.Context.Parameters["DNSCYTEQUERYURL"];
                string api_key = this.Context.Parameters["DNSCYTEAPIKEY"];
                if (!string.IsNullOrEmpty(query_url) && !string.IsNullOrEmpty(api_key))
                {
                    this.AddConfigurationFileDetails(query_url, api_key);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to update the application configuration file: " + ex.Message);
                // The error is shown first, and Rollback is then called directly on the base
                // class; the exception is rethrown so that the installation fails.
                base.Rollback(stateSaver);
                throw;
            }
        }

        /// <summary>
        /// Reads the parameters with the TEXT suffix and writes the same file as Install, so when
        /// both pairs are present the values from Commit are the ones left on disk.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            try
            {
                string query_url = this.Context.Parameters["DNSCYTEQUERYURLTEXT"];
                string api_key = this.Context.Parameters["DNSCYTEAPIKEYTEXT"];
                if (!string.IsNullOrEmpty(query_url) && !string.IsNullOrEmpty(api_key))
                {
                    this.AddConfigurationFileDetails(query_url, api_key);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to update the application configuration file: " + ex.Message);
                base.Rollback(savedState);
                throw;
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        private void showParameters()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Context.Parameters.Count > 0)
            {
                foreach (string key in this.Context.Parameters.Keys)
                {
                    sb.AppendFormat("String={0} Value= {1}\n", key, this.Context.Parameters[key]);
                }
            }
            MessageBox.Show(sb.ToString());
        }


        /// <summary>
        /// The empty-string defaults are never used here, because both callers pass two non-empty
        /// values.
        /// </summary>
        private void AddConfigurationFileDetails(string DNSCYTEQUERYURL="", string DNSCYTEAPIKEY="")
        {
            try
            {
                // The assembly path gets ".config" appended, so X.dll becomes X.dll.config. If
                // that file is missing or is not valid XML, Load throws.
                string configFilePath = this.Context.Parameters["assemblypath"] + ".config";

                XmlDocument doc = new XmlDocument();
                doc.Load(configFilePath);
                XmlNode configurationNode = null;
                // There is no break, so if several children match, the last matching one is kept.
                // The two loops below work the same way.
                foreach (XmlNode childNode in doc.ChildNodes)
                {
                    if (childNode.Name == "configuration")
                    {
                        configurationNode = childNode;
                    }
                }
                if (configurationNode != null)
                {
                    XmlNode userSettingsNode = null;
                    foreach (XmlNode childNode in configurationNode.ChildNodes)
                    {
                        if (childNode.Name == "userSettings")
                        {
                            userSettingsNode = childNode;
                        }
                    }
                    if (userSettingsNode != null)
                    {
                        XmlNode settingsNode = null;
                        foreach (XmlNode childNode in userSettingsNode.ChildNodes)
                        {
                            if (childNode.Name == "OutlookAddIn_VSTO.Properties.Settings")
                            {
                                settingsNode = childNode;
                            }
                        }
                        // If the settings section is absent, settingsNode is null and this loop throws,
                        // which reaches the caller's catch.
                        foreach (XmlNode settingNode in settingsNode.ChildNodes)
                        {
                            if (settingNode.Attributes != null)
                            {
                                // Every attribute of the setting element is compared, not just one
                                // named attribute, so any attribute whose value equals a setting
                                // name selects that element.
                                foreach (XmlAttribute att in settingNode.Attributes)
                                {
                                    switch (att.Value)
                                    {
                                        case "DNSCyteQueryURL":
                                            // Assumes each setting element's first child is its
                                            // value element; its text replaces what it holds, so
                                            // an empty value element is filled too.
                                            settingNode.ChildNodes[0].InnerText = DNSCYTEQUERYURL;
                                            break;
                                        case "DNSCyteAPIKey":
                                            settingNode.ChildNodes[0].InnerText = DNSCYTEAPIKEY;
                                            break;
                                    }

                                }

                            }
                        }
                    }

                    // Saving depends only on finding the configuration element, so the file is
                    // rewritten even when userSettings is absent and nothing was changed.
                    doc.Save(configFilePath);
                }
            }
            catch
            {
                // Rethrowing with a bare throw keeps the original stack trace and passes the error
                // to the catch in Install or Commit.
                throw;
            }

        }

        /// <summary>
        /// Releases the component container only on an explicit dispose, then lets the base
        /// Installer dispose itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the component container that Dispose later releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
