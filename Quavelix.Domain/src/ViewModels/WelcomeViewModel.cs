/*
 * Drives the licence entry screen: it holds the typed key and the visibility of the
 * invalid-licence message, checks the key when Continue runs, and announces success through
 * MessageManager. Outside design mode the constructor loads the stored key and hides the message.
 * The caller must set ActualSubjectsCount before a count check.
 */
using System.Diagnostics;
using System.Windows;
using Quavelix.Domain.Configuration;
using Quavelix.Domain.Tools.Managers;
using Quavelix.Domain.Tools.Messages;
using GalaSoft.MvvmLight.Command;

namespace Quavelix.Domain.ViewModels
{
    public class WelcomeViewModel : CustomViewModel
    {
        private Visibility _invalidLicenceMessageVisibility;
        private string _licenceValue;

        public int ActualSubjectsCount { get; set; }

        public WelcomeViewModel()
        {
            ContinueCommand = new RelayCommand<string>(OnContinueCommand);
            AskLicenceCommand = new RelayCommand(OnAskCommand);

            if (IsInDesignMode)
            {
                InvalidLicenceMessageVisibility = Visibility.Visible;
            }
            else
            {
                ResetLicenceState();
            }
        }

        public RelayCommand<string> ContinueCommand { get; private set; }

        public RelayCommand AskLicenceCommand { get; private set; }

        private void OnContinueCommand(string parameter)
        {
            // A null key shows the error at once; an empty string still goes through Validate.
            if (LicenceValue == null)
            {
                InvalidLicenceMessageVisibility = Visibility.Visible;
                return;
            }

            string newLicence = LicenceValue.Trim();

            if (LicenceManager.Instance.Validate(newLicence))
            {
                // The validated key is written to the settings only on first use.
                if (ConfigurationManager.Instance.IsFirstUse)
                {
                    ConfigurationManager.Instance.UserSettings.LicenceKey = newLicence;
                }

                if (parameter == "CheckCount")
                {
                    // The command parameter CheckCount adds a quota test: the current count must
                    // stay strictly below the allowed count, so 10 allowed with 10 existing is
                    // refused.
                    if (LicenceManager.Instance.AllowedSubjectsCount <= ActualSubjectsCount)
                    {
                        InvalidLicenceMessageVisibility = Visibility.Visible;
                        return;
                    }
                }

                // Reached only when the key validates and any count check passes.
                MessageManager.LicenceMessageHelper.SendLicenceValidated();
            }
            else
            {
                InvalidLicenceMessageVisibility = Visibility.Visible;
            }
        }

        private void OnAskCommand()
        {
            Process.Start("http://licence-portal.example/licence.php");
        }

        public string LicenceValue
        {
            get
            {
                return _licenceValue;
            }
            set
            {
                _licenceValue = value;
                RaisePropertyChanged("LicenceValue");
            }
        }

        public Visibility InvalidLicenceMessageVisibility
        {
            get
            {
                return _invalidLicenceMessageVisibility;
            }
            set
            {
                _invalidLicenceMessageVisibility = value;
                RaisePropertyChanged("InvalidLicenceMessageVisibility");
            }
        }

        /// <summary>
        /// Hides the error and puts the stored key back in the entry field, discarding whatever was
        /// typed.
        /// </summary>
        public void ResetLicenceState()
        {
            InvalidLicenceMessageVisibility = Visibility.Hidden;
            LicenceValue = ConfigurationManager.Instance.UserSettings.LicenceKey;
        }
    }
}
