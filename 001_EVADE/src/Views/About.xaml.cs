/*
 * About window that shows the build version and closes on its button or on Escape. The version
 * comes from the entry assembly, replaced by the version attribute of a deployment manifest beside
 * the executable when one loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Xml;
using System.Net.NetworkInformation;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            try
            {
                // An exception from GetBuildNumber outside its manifest handling, such as a
                // missing entry assembly, leaves the build text blank.
                this.build.Text = "Build " + GetBuildNumber();
            }
            catch (Exception) { this.build.Text = ""; }
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private string GetBuildNumber()
        {
            string buildNumString = string.Empty;
            Assembly curAssembly = Assembly.GetEntryAssembly();

            buildNumString = AssemblyName.GetAssemblyName(curAssembly.Location).Version.ToString();

            string filePath = new Uri(curAssembly.GetName().CodeBase).LocalPath;

            try
            {
                XmlDocument manifest = new XmlDocument();
                manifest.Load(filePath + ".manifest");

                //update the version number information to show in the about box if there is a manifest
                if (manifest.HasChildNodes)
                {
                    // Takes the version attribute of the first child of the document's second
                    // top-level node; a manifest with another layout throws and falls back to the
                    // assembly version.
                    buildNumString = manifest.ChildNodes[1].ChildNodes[0].Attributes.GetNamedItem("version").Value;
                }

                // Parsing through Version normalizes the string; a malformed manifest value throws
                // here and the catch returns that unparsed string instead.
                return new Version(buildNumString).ToString();                
            }
            catch (Exception)
            {
                //not an issue if we can't find the manifest
                return buildNumString;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }

            base.OnKeyDown(e);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the default mail handler with a prefilled subject.
            Utilities.StartProcess("mailto:info@contact.example?subject=EVADE software inquiry");
        }
    }
}
