/*
 * Validates the product licence through the framework LicenseManager and lets the user type a new
 * key for BH.RegApp. CheckLicense stores the validated BhLicense in _license, and Comment is
 * derived only from that stored object, so it stays empty until a check has succeeded. Message
 * boxes are parented to a minimized, taskbar-less window that exists only while the check runs.
 */
using System;
using System.Windows;
using System.ComponentModel;

using CalvaTo;

namespace Burst_Analyzer
{
    public class LicenseUI : BhLicense
    {
        /// <summary>
        /// Result of the last successful Validate call; a failed check leaves the previous value in
        /// place.
        /// </summary>
        private BhLicense _license;
        private object _source;

        public LicenseUI(object source)
        {
            _source = source;
        }

        public bool CheckLicense()
        {
            //hidden wait window
            Window _owner = new Window();
            // Minimized and kept out of the taskbar, this window gives the message boxes an owner
            // without a visible frame; finally closes it on every path.
            _owner.WindowState = WindowState.Minimized;
            _owner.ShowInTaskbar = false;

            try
            {
                //check license
                _license = (BhLicense)LicenseManager.Validate(typeof(WindowMain), _source);

                // Limited licences are still accepted, but the user is told through Comment how
                // many days remain.
                if (_license.IsLimited)
                {
                    _owner.Show();
                    MessageBox.Show(_owner, Comment, "Belnetor & Ixvalio License Manager", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                
                return true;
            }
            catch (LicenseException ex)
            {
                bool _expired = false;

                //check if license is expired
                if (ex.Data.Contains("Expired"))
                {
                    _expired = (bool)ex.Data["Expired"];
                }
                
                //show always message
                _owner.Show();
                MessageBox.Show(_owner, "Your license key is expired!", "Belnetor & Ixvalio License Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                //close hidden wait window
                _owner.Close();
            }

            // Reached only after a LicenseException; any other exception propagates once the owner
            // window is closed.
            return false;
        }

        public bool EnterNewLicense()
        {
            WindowLicenseKey _licensekeyui = new WindowLicenseKey();
            _licensekeyui.Header = Comment;
            _licensekeyui.InputString = LicenseKey;
            _licensekeyui.Activate();
            _licensekeyui.Topmost = true;
            _licensekeyui.ShowDialog();

            if (_licensekeyui.DialogResult == true && _licensekeyui.InputString != null)
            {
                string _licenseString = string.Empty;
                
                // Hyphens are dropped before registration, so "AB-12-CD" is passed on as "AB12CD".
                for (int idx = 0; idx < _licensekeyui.InputString.Length; idx++)
                {
                    if (_licensekeyui.InputString[idx] != '-')
                    {
                        _licenseString += _licensekeyui.InputString[idx];
                    }
                }

                if (!BH.RegApp((BhAppTypes)8, _licenseString))
                {
                    MessageBox.Show("The entered license key is not valid!", "Belnetor & Ixvalio License Manager", MessageBoxButton.OK, MessageBoxImage.Warning); 
                }
                
                // Returns true whenever the dialog was confirmed, whether or not RegApp accepted
                // the key; WindowAbout then re-runs CheckLicense.
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null _license yields an empty string; for limited licences DaysLeft 0 maps to today, 1
        /// to tomorrow and 5 to "in 5 Days", and a negative count matches none of the checks and
        /// also stays empty.
        /// </summary>
        public string Comment
        {            
            get 
            {
                string commentMsg = string.Empty;

                if (_license != null)
                {
                    if (_license.IsLimited)
                    {
                        if (_license.DaysLeft == 0)
                        {
                            commentMsg = "Your license key will expire today!";
                        }

                        if (_license.DaysLeft == 1)
                        {
                            commentMsg = "Your license key will expire tomorrow!";
                        }

                        if (_license.DaysLeft > 1)
                        {
                            commentMsg = string.Format("Your license key will expire in {0} Days.", _license.DaysLeft);
                        }
                    }
                    else
                    {
                        commentMsg = "The license key is valid for this product.";
                    }
                }

                return commentMsg;
            }
        }

    }
}
