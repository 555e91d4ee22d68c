/*
 * Dialog over the shared LicenseManager.Instance that shows the stored code, the licensed features
 * and the machine footprint, and lets the user apply a new code, request a trial by email, release
 * the license or copy the footprint. Applying a code always ends by redrawing from the manager, so
 * the view reflects the manager's state rather than what was typed. OK closes with DialogResult
 * true only after a code was accepted, and startup reads that result to decide whether to keep
 * asking.
 */
using System.Windows;
using NLog;
using WELNEVEL.NAVIS.Commons;
using System.Windows.Controls;
using WELNEVEL.SystemEx.Localization;
using System;

namespace WELNEVEL.NAVIS
{
    public partial class LicenseManagerWindow : Window
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public LicenseManagerWindow()
        {
            InitializeComponent();
            DisplayLicensedFeatures();
        }

        /// <summary>
        /// Rebuilds the whole view from the manager: it overwrites the textbox with the stored
        /// code, replaces the list with one localised line per feature built from its name and
        /// ValidTill, and shows both fingerprint parts.
        /// </summary>
        private void DisplayLicensedFeatures()
        {
            LicenseManager lm = LicenseManager.Instance;
            licenseTxb.Text = LicenseManager.Instance.LicenseCode;
            featureListBox.Items.Clear();

            foreach (LicenseInfo li in lm.Features)
            {
                featureListBox.Items.Add(string.Format(TH.Localise("c_display_licensed_format"), li.Name, li.ValidTill));
            }
            FootPrintTxtBox.Text = "FP: " + lm.FingerPrintProcessorId + " SID: " + lm.FingerPrintMachineSid;
            FootPrintTxtBox.ToolTip = FootPrintTxtBox.Text;
        }

        private bool AcquireLicense(string licenseCode)
        {
            // Only the code's length is logged, 0 for null, so the license code itself never
            // reaches the log.
            logger.Info("+ licenseCode length=" + (licenseCode == null ? 0 : licenseCode.Length));
            bool result = false;
            try
            {
                LicenseManager lmp = LicenseManager.Instance;
                logger.Info("ChangeLicenseCode");
                // Any exception here, such as a rejected code, skips result = true and is shown to
                // the user instead of propagating.
                lmp.ChangeLicenseCode(licenseCode);
                result = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, TH.Localise("c_error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs on success and on failure alike, so a rejected code in the textbox is replaced
            // by the code the manager still holds.
            DisplayLicensedFeatures();
            logger.Info("- result=" + result);
            return result;
        }

        private void acquireBtn_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored, so Acquire applies the code and leaves the window open either
            // way.
            AcquireLicense(licenseTxb.Text);
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            if (AcquireLicense(licenseTxb.Text))
            {
                DialogResult = true;
                Close();
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void trialBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PromptWindow pw = new PromptWindow {Title = TH.Localise("c_acquire_trial_license"), PromptText = TH.Localise("c_email")};
                if (pw.ShowDialog() == true && !string.IsNullOrWhiteSpace(pw.ResponseText))
                {
                    LicenseManager lm = LicenseManager.Instance;
                    lm.RequestTrialLicense(pw.ResponseText);
                    MessageBox.Show(TH.Localise("c_trial_license_sent_to_email"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, TH.Localise("c_error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void releaseBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(TH.Localise("c_before_release"),
                TH.Localise("c_release_licence"), MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    LicenseManager lm = LicenseManager.Instance;
                    string msg;
                    bool res = lm.RequestRemoveLicence(out msg);
                    MessageBox.Show(msg);
                    // On success the whole application shuts down rather than only this dialog
                    // closing.
                    if (res)
                    {
                        logger.Info("*** Normal exit ***");
                        App.Current.Shutdown();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, TH.Localise("c_error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void CopyClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Clipboard.SetText(FootPrintTxtBox.Text);
            MessageBox.Show(FootPrintTxtBox.Text, TH.Localise("c_clipboard_msg"), MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
