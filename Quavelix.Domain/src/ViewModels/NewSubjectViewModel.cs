/*
 * Drives a two-page form that creates a new SubjectModel: a properties page followed by a notes
 * page, switched by the Previous and Next commands. The single flag _isAtNotesPage decides which
 * page shows and which commands are enabled, and RefreshAllBindings re-raises every derived
 * property after the flag changes. Next checks the model's Error text; End also checks the notes
 * and then sends the created model through NewSubjectMessageHelper. Changes to the model's Nom and
 * Prenom refresh the empty-field warnings, and Reset returns to the first page with a fresh model.
 */
using System.ComponentModel;
using System.Windows;

using Quavelix.Domain.Models;
using Quavelix.Domain.Tools;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using static Quavelix.Domain.Tools.Messages.MessageManager;

namespace Quavelix.Domain.ViewModels
{
    public class NewSubjectViewModel : CustomViewModel
    {
        #region Fields

        /// <summary>
        /// False shows the properties page and true the notes page. The page visibilities and the
        /// command-enabled properties below are all derived from it.
        /// </summary>
        private bool _isAtNotesPage;
        private SubjectModel _model;
        #endregion

        #region Constructors

        public NewSubjectViewModel() {
            RegisterCommands();

            if (IsInDesignMode) {
                Model = new SubjectModel() { Nom = "Test nom" };
            }
        }

        private void RegisterCommands() {
            PreviousCommand = new RelayCommand(OnPreviousCommand);
            NextCommand = new RelayCommand(OnNextCommand);
            EndCommand = new RelayCommand(OnEndCommand);
        }

        #endregion

        #region RelayCommands

        public RelayCommand PreviousCommand { get; private set; }

        public RelayCommand NextCommand { get; private set; }

        public RelayCommand EndCommand { get; private set; }
        #endregion

        #region Handlers de commandes

        /// <summary>
        /// Moving forward checks only the model's Error and not the notes, so a subject with
        /// invalid notes can still reach the notes page.
        /// </summary>
        private void OnNextCommand() {
            if (!ValidateInput()) { return;}
            _isAtNotesPage = true;
            RefreshAllBindings();
        }

        /// <summary>
        /// Going back needs no validation; it only flips the flag and refreshes the bindings.
        /// </summary>
        private void OnPreviousCommand() {
            _isAtNotesPage = false;
            RefreshAllBindings();
        }

        private void OnEndCommand() {
            if (! ValidateInput(true))
            {
                return;
            }
            NewSubjectMessageHelper.SendSubjectCreated(Model);
        }

        #endregion

        #region View bindings

        /// <summary>
        /// The handler is detached from the old model before it is attached to the new one, so a
        /// replaced model no longer refreshes this view model's warnings. The equality check keeps
        /// a repeated assignment from subscribing twice. The value must not be null, since the
        /// handler is attached through Model.
        /// </summary>
        public SubjectModel Model {
            get { return _model; }
            set {
                if (_model == value) {return;}

                if (_model != null) {
                    Model.PropertyChanged -= OnModelPropertyChanged;
                }
                _model = value;
                RaisePropertyChanged("Model");
                Model.PropertyChanged += OnModelPropertyChanged;
            }
        }

        private void OnModelPropertyChanged(object s, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Nom" || e.PropertyName == "Prenom") {
                RefreshNomPrenomWarningVisibility();
            }
        }

        /// <summary>
        /// IsPropertiesPageVisible and IsNotesControlVisible always return opposite values, so
        /// exactly one page shows at a time.
        /// </summary>
        public Visibility IsPropertiesPageVisible {
            get {
                if (_isAtNotesPage) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public Visibility IsNotesControlVisible {
            get {
                if (_isAtNotesPage) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Previous and End are enabled only on the notes page, and Next only on the properties
        /// page.
        /// </summary>
        public bool IsPreviousCommandEnabled {
            get { return _isAtNotesPage;  }
        }

        public bool IsNextCommandEnabled {
            get { return !_isAtNotesPage; }
        }
        public bool IsEndCommandEnabled {
            get { return _isAtNotesPage; }
        }

        /// <summary>
        /// Returns Hidden rather than Collapsed, so the warning keeps its layout space and the form
        /// does not shift when it appears. A null Model also gives Hidden.
        /// </summary>
        public Visibility NomWarningVisibility {
            get {
                if (Model != null && Model.IsNomEmpty) {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public Visibility PrenomWarningVisibility {
            get {
                if (Model != null && Model.IsPrenomEmpty) {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        private void RefreshNomPrenomWarningVisibility() {
            RaisePropertyChanged("NomWarningVisibility");
            RaisePropertyChanged("PrenomWarningVisibility");
        }

        #endregion

        #region private methods

        private void RefreshAllBindings() {
            RaisePropertyChanged("IsPropertiesPageVisible");
            RaisePropertyChanged("IsNotesControlVisible");
            RaisePropertyChanged("IsPreviousCommandEnabled");
            RaisePropertyChanged("IsNextCommandEnabled");
            RaisePropertyChanged("IsEndCommandEnabled");
            RefreshNomPrenomWarningVisibility();
        }

        /// <summary>
        /// Shows a dialog and returns false at the first failed check. A non-empty Model.Error is
        /// shown with an error icon; only when withNotes is true are the notes then checked. Next
        /// calls this with withNotes false, and End calls it with true.
        /// </summary>
        public bool ValidateInput(bool withNotes = false) {
            if (!string.IsNullOrEmpty(Model.Error)) {
                InfoMessageHelper.Send(new DialogMessage(
                                           Model.Error, result => { })
                {
                    Icon = MessageBoxImage.Error
                });
                return false;
            }
            if (withNotes && !Model.AreNotesValid) {
                InfoMessageHelper.Send(
                    new DialogMessage(Utils.GetInvalidNotesTextMessage(Model.GetInvalidNotes()), result => { }));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The page flag is reset and the bindings refreshed before the model is replaced. The
        /// Model setter then moves the Nom/Prenom handler to the new model, and the warnings are
        /// refreshed again so they reflect the new, empty model.
        /// </summary>
        public void Reset() {
            _isAtNotesPage = false;
            RefreshAllBindings();
            Model = new SubjectModel();
            RefreshNomPrenomWarningVisibility();
        }
        #endregion
    }
}
