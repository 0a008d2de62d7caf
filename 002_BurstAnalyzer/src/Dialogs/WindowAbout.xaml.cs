/*
 * Shows the application name, the licence key as a hyperlink and the licence comment from a
 * LicenseUI. Clicking the key runs the key-entry dialog, re-checks the licence when a key was
 * confirmed, and then redraws both texts. Help opens the tutorial PDF.
 */
using System.Windows;

using CalvaTo;

namespace Burst_Analyzer.Dialogs
{
    public partial class WindowAbout : Window
    {
        private LicenseUI _license;

        public WindowAbout(string appName, LicenseUI license)
        {
            InitializeComponent();

            ApplicationName.Text = appName;
            _license = license;

            UpdateLicenseInfo();
        }

        /// <summary>
        /// Rebuilds the hyperlink text from scratch on every call; an empty comment leaves whatever
        /// LicenseComment already showed.
        /// </summary>
        private void UpdateLicenseInfo()
        {        
            LicenseKey.Inlines.Clear();
            LicenseKey.Inlines.Add(_license.LicenseKey);


            if (_license.Comment != string.Empty)
            {
                LicenseComment.Text = _license.Comment;
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LicenseKey_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (_license.EnterNewLicense())
            {
                _license.CheckLicense();
            }

            UpdateLicenseInfo();
        }

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            // The PDF is looked up in the entry assembly's folder and opened with the shell's
            // default handler for that file type.
            string help = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "The Burst Analyzer Tutorial.pdf");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(help));
        }
    }
}
