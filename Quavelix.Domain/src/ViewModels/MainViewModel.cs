/*
 * Runs the main window: it loads all subjects from the repository into an observable collection
 * and exposes a filtered default collection view, whose current item is the selected subject. Menu
 * commands open dialogs, export to Word or Excel, import and export XML archives, and replace the
 * database, mostly by sending MessageManager messages whose callbacks fill local variables that
 * are read right after Send returns. Moving the current item calls TrySave first (CurrentChanging)
 * and then computes indices on first selection (CurrentChanged). Long exports and the import run
 * on BackgroundWorker threads between a begin and an end BusyMessage, and the status bar shows how
 * many subjects the licence still allows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Quavelix.Data;
using Quavelix.Domain.Configuration;
using Quavelix.Domain.Enums;
using Quavelix.Domain.Exchange;
using Quavelix.Domain.Models;
using Quavelix.Domain.Properties;
using Quavelix.Domain.Repositories;
using Quavelix.Domain.Rules;
using Quavelix.Domain.Tools.Managers;
using Quavelix.Domain.Tools.Messages;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Quavelix.Domain.ViewModels
{
    public class MainViewModel : CustomViewModel
    {
        #region attributes

        /// <summary>
        /// One logger shared by all instances; it records an invalid licence at startup and the
        /// subject count once startup finishes.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(MainViewModel));

        /// <summary>
        /// All loading, saving, reverting and deleting of subjects in this class goes through this
        /// repository.
        /// </summary>
        private readonly ISubjectViewModelRepository _subjectViewModelRepository;        
                
        // tabitem preselection
        private int _selectedTabItemIndex;

        /// <summary>
        /// Read by RefreshSubjectFilter each time SubjectsView is refreshed; null or empty lets
        /// every subject through.
        /// </summary>
        private string _filterText;
        /// <summary>
        /// Stops Refresh from starting a second load: set before GetAll and cleared in its
        /// callback.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Replaced as a whole by the Subjects setter, which also rebuilds _subjectsView over it.
        /// </summary>
        private ObservableCollection<SubjectViewModel> _subjects;
        /// <summary>
        /// Default view over _subjects; its CurrentItem is the selection, so no separate
        /// selected-subject field exists.
        /// </summary>
        private ICollectionView _subjectsView;

        // screen states
        private Visibility commentExpanderVisibility;
        /// <summary>
        /// Hidden while no subject is selected (EmptyWorkspace) and Visible once a selection has
        /// been initialized.
        /// </summary>
        private Visibility workspaceVisibility;
        private string _statusBarText;
        private string _statusBarVersion;

        // activation du QIFA
        private Visibility _showQifaTextVisibility;

        #endregion

        #region initialization

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(ISubjectViewModelRepository subjectViewModelRepository)
        {
            // Must be assigned before Refresh below, which loads subjects through it.
            _subjectViewModelRepository = subjectViewModelRepository;
            // A context change asks to save the dirty subject; passing the message makes a "No"
            // answer leave the subject unreverted in TrySave.
            MessageManager.ContextChangingMessageHelper.Register(this, actionMessage =>
                                                                              TrySave(true, actionMessage));

            // Initializing decides whether welcome or new-version screens appear; initialized
            // saves settings and fills the status bar.
            MessageManager.ApplicationInitializationMessageHelper.RegisterInitializing(this, OnApplicationInitializing);
            MessageManager.ApplicationInitializationMessageHelper.RegisterInitialized(this, OnApplicationInitialized);

            // Commands are created before any subject is loaded so bindings find them in place.
            RegisterCommands();

            // Loads subjects; EmptyWorkspace below dereferences SubjectsView, so it relies on the
            // GetAll callback having already set Subjects.
            Refresh();

            // In the designer, placeholder footer text is shown and SelectedSubject returns a fake
            // subject.
            if (IsInDesignMode)
            {
                RaisePropertyChanged("SelectedSubject");
                StatusBarVersion = "X.XX- An 0";
                StatusBarText = "La licence courante permet de créer d'autres sujets";
            }
            else
            {
                // avoid dataGrid display bug at next open
                this.EmptyWorkspace();
            }

            // The QIFA text starts visible for every new instance.
            ShowQifaTextVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Each command binds an action; the ones given a CanExecute delegate are enabled only when
        /// it returns true: Save needs a dirty selection, the others only a selection.
        /// </summary>
        private void RegisterCommands()
        {
            // database
            DatabaseOverwriteCommand = new RelayCommand(OnDatabaseOverwriteCommand);
            DatabaseExportCommand = new RelayCommand(OnDatabaseExportCommand);
            DatabaseImportCommand = new RelayCommand(OnDatabaseImportCommand);

            OptionCommand = new RelayCommand(OnOptionCommand);
            DebugCommand = new RelayCommand(OnDebugCommand);

            // About, donate and contact open a web page through the shell's default handler.
            AboutCommand = new RelayCommand(() => Process.Start("http://quavelix.example"));
            ExitCommand = new RelayCommand(OnExitCommand);

            NewSubjectCommand = new RelayCommand(OnNewSubjectCommand);
            LogbookExcelExportCommand = new RelayCommand(OnLogbookExcelExportCommand);

            // Save is enabled only while the selected subject is dirty, the case shown in italics
            // in the grid.
            SaveCommand = new RelayCommand(OnSaveCommand, OnSaveCommandCanExecute);
            // Delete, notes editing and the three Word exports all use IsSomethingSelected, since
            // each reads SelectedSubject.Model.
            DeleteSubjectCommand = new RelayCommand(OnDeleteSubjectCommand, IsSomethingSelected);

            ModifyNotesCommand = new RelayCommand(OnModifyNotesCommand, IsSomethingSelected);
            WordExportCommand = new RelayCommand(OnWordExportCommand, IsSomethingSelected);
            WordExportChcCommand = new RelayCommand(OnWordExportChcCommand, IsSomethingSelected);

            WordExportLecerfCommand = new RelayCommand(OnWordExportLecerfCommand, IsSomethingSelected);

            DonateCommand = new RelayCommand(() => Process.Start("http://quavelix.example/dons/"));

            ContactCommand = new RelayCommand(() => Process.Start("http://quavelix.example/contact/"));

            // Each help command shows one fixed information text and needs no subject.
            ShowQitInfoCommand = new RelayCommand(OnShowQitInfoCommand);
            ShowIagInfoCommand = new RelayCommand(OnShowIagInfoCommand);
            ShowIccInfoCommand = new RelayCommand(OnShowIccInfoCommand);
            ShowClasseNormativeInfoCommand = new RelayCommand(OnShowClasseNormativeInfoCommand);
            ShowClasseIntraIndividuelleInfoCommand = new RelayCommand(OnShowClasseIntraIndividuelleInfoCommand);
            TabFloatCommand = new RelayCommand(OnTabFloatCommand);

            // QIFA paramétrables, hors configuration pour le moment 
            SetQifaVisibilityCommand = new RelayCommand(OnSetQifaVisibilityCommand);
        }
        #endregion        
     
        #region Properties

        #region Commands

        // database
        public RelayCommand DatabaseOverwriteCommand  { get; private set; }
        public RelayCommand DatabaseExportCommand { get; private set; }
        public RelayCommand DatabaseImportCommand { get; private set; }

        // options
        public RelayCommand OptionCommand { get; private set; }
        public RelayCommand DebugCommand { get; private set; }

        // about
        // ReSharper disable once MemberCanBePrivate.Global
        public RelayCommand AboutCommand { get; private set; }
        public RelayCommand ExitCommand { get; private set; }

        // Subject
        public RelayCommand NewSubjectCommand { get; private set; }
        public RelayCommand LogbookExcelExportCommand { get; private set; }
        public RelayCommand DeleteSubjectCommand { get; private set; }

        // tools
        public RelayCommand ModifyNotesCommand { get; private set; }
        public RelayCommand WordExportCommand { get; private set; }
        public RelayCommand WordExportChcCommand { get; private set; }
        public RelayCommand WordExportLecerfCommand { get; private set; }
        
        // donations
        // ReSharper disable once MemberCanBePrivate.Global
        public RelayCommand DonateCommand { get; private set; }

        // contact
        // ReSharper disable once MemberCanBePrivate.Global
        public RelayCommand ContactCommand { get; private set; }

        // help
        // ReSharper disable MemberCanBePrivate.Global
        public RelayCommand ShowQitInfoCommand { get; private set; }
        public RelayCommand ShowIagInfoCommand { get; private set; }
        public RelayCommand ShowIccInfoCommand { get; private set; }
        public RelayCommand ShowClasseNormativeInfoCommand { get; private set; }
        public RelayCommand ShowClasseIntraIndividuelleInfoCommand { get; private set; }
        // ReSharper restore MemberCanBePrivate.Global
    
        // Footer appli        
        public RelayCommand SaveCommand { get; private set; }

        // WINDOWING
        public RelayCommand TabFloatCommand { get; private set; }

        // QIFA
        public RelayCommand SetQifaVisibilityCommand { get; private set; }

        /// <summary>
        /// The dialog is sent with a null callback because nothing depends on the user's answer.
        /// </summary>
        public void OnShowQitInfoCommand()
        {
            MessageManager.InfoMessageHelper.Send(new DialogMessage("Bon indicateur de l'adaptabilité sociale\" Dansekin, 2010. \"Predicteur robuste de la réussite académique\" Lecerf, al." +
                                                                    "2011.", null));
        }

        private void OnShowIagInfoCommand()
        {
            // ReSharper disable once StringLiteralTypo
            MessageManager.InfoMessageHelper.Send(new DialogMessage("Indice de résolution de problème et de connaissances\" Sattler et Ryan, 2009. Bonne estimation du facteur g selon Lecerf, al.2011", null));
        }

        private void OnShowIccInfoCommand()
        {
            MessageManager.InfoMessageHelper.Send(new DialogMessage("Indice de vitesse psychomotrice et d'attention soutenue\" Sattler et Ryan, 2009. \"Indice des mécanismes de base de la cognition\", Lecerf, al.2011",null));
        }

        private void OnShowClasseNormativeInfoCommand()
        {
            MessageManager.InfoMessageHelper.Send(new DialogMessage("La classe normative correrspond à l'analyse inter-individuelle des performances du sujet par rapport à la population d'étalonnage.",null));
        }

        private void OnShowClasseIntraIndividuelleInfoCommand()
        {
            MessageManager.InfoMessageHelper.Send(new DialogMessage("La classe intra-individuelle situe l'indice du sujet par rapport à la moyenne de ses indices.",null));
        }

        /// <summary>
        /// Static, so it can be called without an instance; it only shows a fixed "not available"
        /// information dialog.
        /// </summary>
        public static void OnNotImplementedCommand()
        {
            MessageManager.InfoMessageHelper.Send(new DialogMessage("Cette fonctionnalité n'est pas disponible pour le moment", null));
        }

        /// <summary>
        /// Counts come from the current collection; the dialog reads the licence flags and reports
        /// back through IsSubjectCreated and NewSubject.
        /// </summary>
        void OnNewSubjectCommand()
        {
            // send dialog message (e.g. to create a blank MainViewModel.View subject)
            var newSubjectMessage = new NewSubjectMessage() { ActualSubjectsCount = Subjects.Count };

            // AvailableSubjectsCount is the licence maximum minus the current count; e.g. a limit
            // of 50 with 48 subjects leaves 2. Zero or less flags a licence error, and a value up
            // to LimitToShowWarning flags a warning.
            if (AvailableSubjectsCount <= 0)
            {
                // With no room left the flag is set and the dialog is still sent; it decides what
                // to show.
                newSubjectMessage.ShowLicenceError = true;
            }
            else
            {
                // A warning is set only when some room is left, e.g. limit 50, 47 subjects,
                // warning threshold 5: 3 ≤ 5 gives the warning.
                if (AvailableSubjectsCount <= LicenceManager.Instance.LimitToShowWarning)
                {
                    newSubjectMessage.ShowLicenceWarning = true;
                }
            }

            // modal
            MessageManager.NewSubjectMessageHelper.Send(newSubjectMessage);
            // The dialog fills NewSubject only when the user confirmed; otherwise nothing is
            // added.
            if (newSubjectMessage.IsSubjectCreated)
            {
                // The identity is generated here, before the subject reaches the collection or the
                // repository.
                newSubjectMessage.NewSubject.Id = Guid.NewGuid();

                SubjectViewModel viewModel = new SubjectViewModel(newSubjectMessage.NewSubject);
                Subjects.Add(viewModel);
                // Saved at once and marked clean, so moving the selection onto it does not trigger
                // a save prompt for it later.
                _subjectViewModelRepository.Save(viewModel);
                viewModel.IsDirty = false;

                // emulate "select" action so everything is initialized
                //   - don't use directly SelectedSubject = x but send message
                //     so the Initialise function is called that way and all
                //     the UI parts are displayed correctly (e.g. hidden panel displayed)
                SubjectsView.MoveCurrentTo(viewModel);

                // Index 1 is the notes tab, where a new subject's scores are entered.
                SelectedTabItemIndex = 1;                                                           // display notes tab
                // The collection grew by one, so the remaining licence count shown drops by one.
                RefreshStatusBar();
            }
        }

        /// <summary>
        /// Drives SaveCommand's enabled state; false with no selection, otherwise follows IsDirty.
        /// </summary>
        private bool OnSaveCommandCanExecute()
        {
            if (SelectedSubject == null)
            {
                return false;
            }

            // only if italic in dataGrid
            return SelectedSubject.IsDirty;
        }
        /// <summary>
        /// Saves without asking, since the user explicitly chose Save.
        /// </summary>
        private void OnSaveCommand()
        {
            TrySave(false);
        }

        /// <summary>
        /// Asks to save a dirty subject before closing; answering "No" here reverts it from the
        /// repository before the window closes.
        /// </summary>
        private void OnExitCommand()
        {
            TrySave();

            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// The dialog edits a copy built from user settings; settings are written back and saved
        /// only when it reports changes.
        /// </summary>
        private void OnOptionCommand()
        {
            // MVM to translate main model
            var optionMessage = new OptionMessage(ConfigurationManager.Instance.UserSettings.GetUserInfos());

            // modal
            MessageManager.OptionMessageHelper.Send(optionMessage);
            if (optionMessage.HasChanges)
            {
                ConfigurationManager.Instance.UserSettings.SetUserInfos(optionMessage.ModifiedUserInfos);
                ConfigurationManager.Instance.SaveSettings();
            }
        }

        /// <summary>
        /// Asks for confirmation with the subject's names, then deletes from the repository, the
        /// collection and the selection in that order.
        /// </summary>
        private void OnDeleteSubjectCommand()
        {
            if (SelectedSubject == null)
            {
                return;
            }

            // popup verification
            string text = string.Format("Voulez-vous vraiment supprimer le sujet {0} {1} ? \nCette action ne peut pas être annulée.", SelectedSubject.Model.Nom,
                            SelectedSubject.Model.Prenom);

            // ask user
            var result = MessageBoxResult.None;
            MessageManager.InfoMessageHelper.Send(new DialogMessage(text, (r) =>
            { 
                // result stays None unless this callback runs before Send returns, and None counts
                // as "not Yes", so nothing is deleted.
                result = r; // modal
            })
            {
                Icon = MessageBoxImage.Question,
                DefaultResult = MessageBoxResult.Yes,
                Button = MessageBoxButton.YesNo
            });

            // user answer
            if (result == MessageBoxResult.Yes)
            {           
                // Removed from storage first, while SelectedSubject still points at it.
                _subjectViewModelRepository.Delete(SelectedSubject);

                Subjects.Remove(SelectedSubject);
                // Clears the current item and hides the workspace panels, since the deleted
                // subject is no longer available to show.
                EmptyWorkspace();

                // One fewer subject raises the remaining licence count in the footer.
                RefreshStatusBar();
            }
        }
                
        /// <summary>
        /// Asks whether the logbook must be anonymous, then exports.
        /// </summary>
        private void OnLogbookExcelExportCommand()
        {
            // confirmation for anonymous export
            var result = MessageBoxResult.None;
            MessageManager.InfoMessageHelper.Send(new DialogMessage("Voulez-vous exporter les archives en mode anonyme (aucune information nominative ne sera exportée) ?", r =>
            {
                result = r; // modal
            })
                                                      {
                                                          Icon = MessageBoxImage.Question,
                                                          DefaultResult = MessageBoxResult.Yes,
                                                          Button = MessageBoxButton.YesNo,
                                                          Caption = "Export des archives vers Excel"
                                                      });

            // Only an explicit Yes gives an anonymous export; No or an unanswered dialog (None)
            // exports names too.
            var isAnonymous = result == MessageBoxResult.Yes;

            // exportation
            ExportLogbookToExcel(isAnonymous);
        }

        /// <summary>
        /// Asks for a target file, then on a worker thread copies the embedded workbook template
        /// there, initializes every subject and fills the workbook.
        /// </summary>
        private void ExportLogbookToExcel(bool isAnonymous)
        {
            // get filename
            string excelFilename = null;
            MessageManager.SaveFileMessageHelper.Send(new SaveFileDialogMessage(this, fileFullName =>
            {
                excelFilename = fileFullName; // modal
            })
            {
                DefaultFileName = string.Format("Export logbook.xlsx"),
                DefaultExt = ".xlsx",
                Filter = "Excel documents (.xlsx)|*.xlsx",
                AddExtension = true
            });

            // Null or empty means the save dialog was cancelled; nothing is written and no busy
            // state starts.
            if (string.IsNullOrEmpty(excelFilename))
            {
                return;
            }

            // processed asynchronously
            var busyMessage = new BusyMessage { Content = "Export vers Excel en cours...", IsBeginning = true };
            // Same BusyMessage instance is resent with IsBeginning false on completion to close
            // the busy state it opened.
            MessageManager.BusyMessageHelper.Send(busyMessage);

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, ea) =>
                {
                    // get export filename
                    var exportManager = new ExcelExportManager();

                    // The template's bytes come from embedded resources and form the starting
                    // workbook that ExportLogbook then fills.
                    var stream = new MemoryStream(Resources.LogbookTemplate);
                    string destinationFile = excelFilename;

                    // overwrite if existing
                    if (File.Exists(destinationFile))
                    {
                        // FileMode.CreateNew throws if the file exists, so an existing file must
                        // be deleted first to overwrite it.
                        File.Delete(destinationFile);
                    }
                    using (var fileStream = new FileStream(destinationFile, FileMode.CreateNew, FileAccess.Write))
                    {
                        stream.WriteTo(fileStream);
                    }

                    // Subjects never selected have no indices yet; Initialize computes them once
                    // so every row in the export has values.
                    foreach (var viewModel in Subjects)
                    {
                        Initialize(viewModel);
                    }

                    // export
                    exportManager.ExportLogbook(destinationFile, Subjects, isAnonymous);

                    // open file with default appli
                    Process.Start(destinationFile);
                };

            // Runs whether DoWork succeeded or threw, so the busy state always ends; ea.Error
            // holds any exception thrown in DoWork.
            backgroundWorker.RunWorkerCompleted += (o, ea) =>
                {
                    busyMessage.IsBeginning = false;
                    MessageManager.BusyMessageHelper.Send(busyMessage);

                    if (ea.Error != null)
                    {
                        MessageManager.ErrorMessageHelper.Send(ea.Error);
                    }
                };

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Each Word menu entry maps to one export type and the suffix used in the proposed file
        /// name.
        /// </summary>
        void OnWordExportLecerfCommand()
        {
            OnWordExportCommand(WordExportType.Lecerf, "Synthèse technique");
        }

        void OnWordExportCommand()
        {
            OnWordExportCommand(WordExportType.Standard, "Analyse classique");
        }

        void OnWordExportChcCommand()
        {
            OnWordExportCommand(WordExportType.Chc, "Analyse alternative");
        }

        /// <summary>
        /// Flow: pick a file, start the busy state, request screenshots, and export on a worker
        /// thread started from the screenshot callback.
        /// </summary>
        private void OnWordExportCommand(WordExportType exportType, string filenameSuffix)
        {
            // use controller
            if (exportType == WordExportType.None)
            {
                // None is not an exportable type and is rejected before any dialog is shown.
                throw new ArgumentException("Type d'export word inconnu");
            }

            // show filesave dlg            
            string wordFilename = null;
            MessageManager.SaveFileMessageHelper.Send(new SaveFileDialogMessage(this, fileFullName =>
            {
                wordFilename = fileFullName; // modal
            })
            {
                // Proposed name is "Nom Prenom - suffix.docx", e.g. a Standard export gives "... -
                // Analyse classique.docx".
                DefaultFileName = string.Format("{0} {1} - {2}.docx", SelectedSubject.Model.Nom,
                                                  SelectedSubject.Model.Prenom, filenameSuffix),
                DefaultExt = ".docx",
                Filter = "Word documents (.docx)|*.docx",
                AddExtension = true
            });

            // Null or empty means the dialog was cancelled; no busy state or screenshot request
            // follows.
            if (string.IsNullOrEmpty(wordFilename))
            {
                return;
            }

            // show busy indicator
            var busyMessage = new BusyMessage { Content = "Export vers Word en cours...", IsBeginning = true };
            MessageManager.BusyMessageHelper.Send(busyMessage);

            // take screenshots
            MessageManager.ScreenshotMessageHelper.Send(new ScreenshotMessage(this, screenshotDictionary =>
            {
                // Screenshots are passed in as a dictionary keyed by ScreenshotType; the worker is
                // created only once they are available.
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (o, ea) =>
                {
                    ExportToWord(wordFilename, screenshotDictionary, exportType);
                };

                // Ends the busy state opened before the screenshot request and reports any export
                // exception.
                backgroundWorker.RunWorkerCompleted += (o, ea) =>
                                                           {
                                                               busyMessage.IsBeginning = false;
                                                               MessageManager.BusyMessageHelper.Send(busyMessage);

                                                               if (ea.Error != null)
                                                               {
                                                                   MessageManager.ErrorMessageHelper.Send(ea.Error);
                                                               }
                                                           };

                // go
                backgroundWorker.RunWorkerAsync();
            })
            {
                // All screenshot types are requested; the CHC flag is set only for the Chc export.
                TargetScreenshots = ScreenshotType.All,
                IsExportForChc = (exportType == WordExportType.Chc)
            });
        }

        /// <summary>
        /// Runs on the worker thread and reads SelectedSubject at that moment, then opens the
        /// written file with its default application.
        /// </summary>
        private void ExportToWord(string wordFilename, Dictionary<ScreenshotType, string> screenshotDictionary, WordExportType exportType)
        {
            var exportManager = new WordExportManager();

            exportManager.Export(SelectedSubject, wordFilename, ConfigurationManager.Instance.UserSettings, screenshotDictionary, exportType);

            // open file with default appli
            Process.Start(wordFilename);            
        }

        /// <summary>
        /// Sends the index of the current tab so the receiver can show that tab in a floating
        /// window.
        /// </summary>
        private void OnTabFloatCommand()
        {
            MessageManager.FloatingWindowMessageHelper.Send(SelectedTabItemIndex);
        }

        /// <summary>
        /// Edits a copy of the selected subject's note values; the original model is passed too so
        /// the dialog can compare against the initial notes.
        /// </summary>
        void OnModifyNotesCommand()
        {
            // translate main model for edition
            var modifyNotesMessage = new ModifyNotesMessage();
            var cloneNoteValuesModel = new SubjectModel();
            // Only note values are copied, so computed indices on the selected subject stay
            // untouched while editing.
            cloneNoteValuesModel.ImportNoteValues(SelectedSubject.Model);   // only copy R3/R1/R2 to avoid any indices modif

            modifyNotesMessage.InitialModel = SelectedSubject.Model;      // get reference for initial notes
            modifyNotesMessage.Model = cloneNoteValuesModel;

            MessageManager.ModifyNotesMessageHelper.Send(modifyNotesMessage);
            // Copies notes back, marks dirty, saves without asking, then recomputes indices from
            // the new notes.
            if (modifyNotesMessage.HasChanges)
            {
                // process changes
                SelectedSubject.Model.ImportNoteValues(modifyNotesMessage.Model);
                SelectedSubject.IsDirty = true;

                TrySave(false);
                // Initialize would skip this subject since IsInitialized is already true, so
                // indices are recomputed directly here.
                var initier = new DomainRulesInitier(SelectedSubject);
                initier.ComputeIndices();

                // refresh dataGrid selected
                var tmpSelectedSubject = SelectedSubject;
                // Moving to null and back raises CurrentChanged twice; the null pass returns early
                // and the second redraws the workspace and the radar.
                SubjectsView.MoveCurrentTo(null);
                SubjectsView.MoveCurrentTo(tmpSelectedSubject);
            }
        }

        /// <summary>
        /// Hands the log file to the configuration manager's support sending.
        /// </summary>
        private void OnDebugCommand()
        {
            ConfigurationManager.Instance.SendLogfileBySupport();
        }

        /// <summary>
        /// Toggles QIFA display on the selected subject; with nothing selected it does nothing.
        /// </summary>
        private void OnSetQifaVisibilityCommand()
        {
            if (SelectedSubject == null)
            {
                return;
            }

            SelectedSubject.SwitchQifaVisibility();
        }
        #endregion        

        /// <summary>
        /// Raises PropertyChanged on every set, even when the index is unchanged.
        /// </summary>
        public int SelectedTabItemIndex
        {
            get { return _selectedTabItemIndex;}
            set
            {
                _selectedTabItemIndex = value;
                RaisePropertyChanged("SelectedTabItemIndex");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value changes.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
                        
        /// <summary>
        /// Null until Subjects is first set; each Subjects assignment replaces it.
        /// </summary>
        public ICollectionView SubjectsView
        {
            get { return _subjectsView; }
        }

        /// <summary>
        /// First use or an invalid licence key asks for the welcome screen and returns early, so
        /// the version check runs only with a valid licence.
        /// </summary>
        void OnApplicationInitializing(ApplicationInitializingMessage message)
        {
            if (ConfigurationManager.Instance.IsFirstUse)
            {
                message.ShowWelcome = true;
                return;
            }         

            // licence key fault tolerant validation
            var key = ConfigurationManager.Instance.UserSettings.LicenceKey;
            // Key comes from user settings; a failed validation is logged without the key itself.
            if (!LicenceManager.Instance.Validate(key))
            {
                message.ShowWelcome = true;
                Log.Info("Licence invalide");
                return;                
            }

            // The check fills IsNewVersionAvailable, which is read right after.
            ConfigurationManager.Instance.CheckNewVersionAvailable();
            if (ConfigurationManager.Instance.IsNewVersionAvailable)
            {
                message.ShowVersion = true;
            }
        }

        /// <summary>
        /// Settings are saved once startup completes, then the footer is filled from the loaded
        /// subject count.
        /// </summary>
        void OnApplicationInitialized(ApplicationInitializedMessage message)
        {
            ConfigurationManager.Instance.SaveSettings();

            RefreshStatusBar();
            Log.InfoFormat("Nombre de sujets créés = {0}", Subjects.Count);
        }

        /// <summary>
        /// Setting a new collection rebuilds SubjectsView and hooks its filter and selection
        /// events; the old view's handlers are not removed here.
        /// </summary>
        public ObservableCollection<SubjectViewModel> Subjects
        {
            get
            {
                return _subjects;
            }
            set
            {
                _subjects = value;
                RaisePropertyChanged("Subjects");

                // GetDefaultView returns the view tied to this collection instance, the same one
                // WPF uses when a control binds to Subjects.
                _subjectsView = CollectionViewSource.GetDefaultView(_subjects);
                // Filter, CurrentChanging and CurrentChanged are hooked on the new view so
                // filtering, the save prompt and index initialization follow it.
                _subjectsView.Filter += RefreshSubjectFilter;
                _subjectsView.CurrentChanging += OnSelectedSubjectChanging;
                _subjectsView.CurrentChanged += OnSelectedSubjectChanged;
            }
        }

        /// <summary>
        /// Read-only: the selection is changed only through SubjectsView.MoveCurrentTo, and it is
        /// null when the view is missing or has no current item.
        /// </summary>
        public SubjectViewModel SelectedSubject
        {
            get
            {
                // tests purposes only
                if (IsInDesignMode)
                {
                    // In design mode every read builds a new fake subject, so two reads never
                    // return the same instance.
                    var fakeModel = new SubjectModel { Nom = "Test nom", Prenom = "Test prénom" };
                    return new SubjectViewModel(fakeModel);
                }

                // Before Subjects is first set there is no view, and null is returned.
                if (SubjectsView != null)
                {
                    return SubjectsView.CurrentItem as SubjectViewModel;
                }

                return null;
            }
        }

        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                _filterText = value;
                RaisePropertyChanged("FilterText");
                // Refresh re-runs RefreshSubjectFilter on every item; it needs SubjectsView, so
                // Subjects must already be set.
                SubjectsView.Refresh();
            }
        }

        #endregion

        /// <summary>
        /// CanExecute for commands that need a subject; true exactly when SelectedSubject is not
        /// null.
        /// </summary>
        private bool IsSomethingSelected()
        {
            if (SelectedSubject == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null or empty filter keeps every row; otherwise a row is kept when its Nom or Prenom
        /// contains the filter, ignoring case.
        /// </summary>
        private bool RefreshSubjectFilter(object item)
        {
            if (string.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            var viewModel = (SubjectViewModel)item;
            // Both sides are lowercased, e.g. filter "ER" becomes "er" and keeps a Nom of
            // "Bernard".
            var filter = FilterText.ToLower();
            var viewModelNom = viewModel.Model.Nom.ToLower();
            var viewModelPrenom = viewModel.Model.Prenom.ToLower();

            return viewModelNom.Contains(filter) || viewModelPrenom.Contains(filter);
        }

        /// <summary>
        /// Loads all subjects through the repository callback; skipped while a load is already in
        /// progress.
        /// </summary>
        private void Refresh()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            // The callback replaces Subjects, which rebuilds SubjectsView, and then clears the
            // busy flag.
            _subjectViewModelRepository.GetAll(subjectViewModels =>
            {
                Subjects = new ObservableCollection<SubjectViewModel>(subjectViewModels);
                IsBusy = false;
            });
        }

        /// <summary>
        /// Before the current item moves away, a dirty subject is saved or reverted after asking
        /// the user.
        /// </summary>
        private void OnSelectedSubjectChanging(object sender, CurrentChangingEventArgs args)
        {
            TrySave();
        }

        /// <summary>
        /// Handles a new current subject: initialize it once, show the workspace, notify bindings
        /// and refresh its radar.
        /// </summary>
        private void OnSelectedSubjectChanged(object sender, EventArgs args)
        {
            // Null is reached after EmptyWorkspace or deleting; panels keep the state
            // EmptyWorkspace set.
            if (SelectedSubject == null)
            {
                // remains at current subject
                // can be caused by deleted subject
                return;
            }

            // special logics at selection, and at selection removal
            try
            {
                // A failure is reported and the workspace is left as it was, so a subject whose
                // indices failed is not displayed.
                Initialize(SelectedSubject);
            }
            catch (Exception e)
            {
                MessageManager.ErrorMessageHelper.Send(e);
                return;
            }
            
            WorkspaceVisibility = Visibility.Visible;
            CommentExpanderVisibility = Visibility.Visible;
            // SelectedSubject has no setter, so bindings learn of the new subject only through
            // this notification.
            RaisePropertyChanged("SelectedSubject");            // refresh model
            
            // refresh chc radar
            SelectedSubject.RefreshChcRadar();
        }

        /// <summary>
        /// Computes indices only the first time a subject is used; returns true when they were
        /// computed now, false when already initialized.
        /// </summary>
        private static bool Initialize(SubjectViewModel viewModel)
        {
            // need to be done only the first time for a subject
            if (!viewModel.IsInitialized)
            {
                var initier = new DomainRulesInitier(viewModel);
                initier.ComputeIndices();
                // Cleared again by TrySave when a subject is reverted, so its indices are
                // recomputed from the restored notes.
                viewModel.IsInitialized = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing without a dirty selection; otherwise saves, asks first when
        /// withConfirmation is true, and handles "No" by reverting unless a context-change message
        /// was passed.
        /// </summary>
        private void TrySave(bool withConfirmation = true, ContextChangingMessage message = null)
        {
            // Also covers SubjectsView still being null, as SelectedSubject then returns null.
            if (SelectedSubject == null)
            {
                return;
            }
            if (!SelectedSubject.IsDirty)
            {
                return;
            }

            // ask user
            MessageBoxResult result = MessageBoxResult.Yes;
            // result starts at Yes, so without confirmation, or if the callback never runs, the
            // subject is saved.
            if (withConfirmation)
            {
                // modal popup
                MessageManager.InfoMessageHelper.Send(new DialogMessage("Le sujet courant a été modifié. Voulez-vous sauvegarder vos changements ?", (r) =>
                {
                    result = r; // modal
                })
                {
                    // Yes is the default button, matching the pre-set result.
                    Icon = MessageBoxImage.Question,
                    DefaultResult = MessageBoxResult.Yes,
                    Button = MessageBoxButton.YesNo
                });
            }

            // user answer
            if (result == MessageBoxResult.Yes)
            {
                // hydratation
                _subjectViewModelRepository.Save(SelectedSubject);

                // memory
                SelectedSubject.IsDirty = false;
            }
            else
            {
                // A "No" with no message reverts from the repository and forces re-initialization;
                // with a context-change message nothing changes and the subject stays dirty.
                if (message == null)
                {
                    // hydratation
                    _subjectViewModelRepository.Revert(SelectedSubject);

                    // memory
                    SelectedSubject.IsDirty = false;
                    // Reverted notes can differ from the current indices, so they are recomputed
                    // at the next selection.
                    SelectedSubject.IsInitialized = false;
                }
            }
        }

        /// <summary>
        /// Hides the workspace panels and clears the current item, which runs TrySave through
        /// CurrentChanging and then the null case of CurrentChanged.
        /// </summary>
        private void EmptyWorkspace()
        {
            WorkspaceVisibility = Visibility.Hidden;
            CommentExpanderVisibility = Visibility.Hidden;
            // Requires SubjectsView to exist; otherwise this throws.
            SubjectsView.MoveCurrentTo(null);
        }

        #region footer

        /// <summary>
        /// Gets or sets the value of the status bar of the MainViewModel window.
        /// </summary>
        public string StatusBarText
        {
            get { return _statusBarText; }

            set
            {
                _statusBarText = value;
                RaisePropertyChanged("StatusBarText");
            }
        }

        /// <summary>
        /// Gets or sets the value of the status bar of the MainViewModel window.
        /// </summary>
        public string StatusBarVersion
        {
            get
            {
                return _statusBarVersion;
            }

            set
            {
                _statusBarVersion = value;
                RaisePropertyChanged("StatusBarVersion");
            }
        }

        /// <summary>
        /// Footer shows version and date, then a licence message built from AvailableSubjectsCount.
        /// </summary>
        private void RefreshStatusBar()
        {
            // Footer: current version info
            var version = ConfigurationManager.Instance.CurrentVersion;
            var date = ConfigurationManager.Instance.CurrentVersionDate;

            // Version and date come from configuration, e.g. "Version 2.1 - <date>".
            StatusBarVersion = string.Format("Version {0} - {1}", version, date);

            // Footer: status bar info
            if (AvailableSubjectsCount == 0)
            {
                // Exactly zero left, e.g. limit 50 with 50 subjects.
                StatusBarText = string.Format("La licence ne permet plus de créer de nouveaux sujets");
                return;
            }

            // Exactly one left, e.g. limit 50 with 49 subjects, gives the "last subject" message.
            if (AvailableSubjectsCount == 1)
            {
                StatusBarText = string.Format("La licence permet de créer un dernier sujet");
                return;
            }

            // Other counts use the general message, e.g. limit 50 with 47 subjects gives 3.
            StatusBarText = string.Format("La licence courante permet de créer {0} nouveaux sujets", AvailableSubjectsCount);
        }

        /// <summary>
        /// Computed on each read from the licence limit minus the current collection size, e.g. 50
        /// − 48 = 2.
        /// </summary>
        private int AvailableSubjectsCount
        {
            get
            {
                var max = LicenceManager.Instance.AllowedSubjectsCount;
                var current = Subjects.Count;
                return max - current;
            }
        }

        #endregion

        #region View
        // Visibility of the sub-expander included in CommentControl (left-bottom) according to WorkspaceVisibility
        // to avoid multiplication of binding sources.        
        public Visibility CommentExpanderVisibility
        {
            get { return commentExpanderVisibility; }
            set
            {
                commentExpanderVisibility = value;
                RaisePropertyChanged("CommentExpanderVisibility");
            }
        }

        // Visibility of the whole main window excepted commandbar, and of footer
        // Avoid some value converter for binding
        public Visibility WorkspaceVisibility
        {
            get { return workspaceVisibility; }

            set
            {
                workspaceVisibility = value;
                RaisePropertyChanged("WorkspaceVisibility");
            }
        }

        /// <summary>
        /// Always Collapsed, so the debug command stays hidden in the view.
        /// </summary>
        public Visibility DebugCommandVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        #endregion

        /// <summary>
        /// Raised on every set; the constructor sets it Visible.
        /// </summary>
        public Visibility ShowQifaTextVisibility
        {
            get { return _showQifaTextVisibility; }
            set
            {
                _showQifaTextVisibility = value;
                RaisePropertyChanged("ShowQifaTextVisibility");
            }
        }

        #region Database

        /// <summary>
        /// Asks for an XML file, parses it on a worker thread, then adds on completion each subject
        /// whose Id is not already in the collection.
        /// </summary>
        public void OnDatabaseImportCommand()
        {
            string importFilename = null;
            MessageManager.OpenFileDialogMessageHelper.Send(new OpenFileDialogMessage(this, fileFullName =>
            {
                importFilename = fileFullName; // modal
            })
            {
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".xml",
                Filter = "Xml documents (.xml)|*.xml",
                AddExtension = true
            });

            // Null or empty means the open dialog was cancelled.
            if (string.IsNullOrEmpty(importFilename))
            {
                return;
            }

            // processed asynchronously
            IEnumerable<SubjectModel> processedSubjects = null;
            var busyMessage = new BusyMessage {Content = "Import des archives en cours...", IsBeginning = true};
            MessageManager.BusyMessageHelper.Send(busyMessage);

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, ea) =>
            {
                var manager = new ExchangeManager();
                // Result is stored in a captured local and read only in RunWorkerCompleted, after
                // DoWork has finished.
                processedSubjects = manager.ImportDatabase(importFilename);
            };

            // RunWorkerCompleted runs on the thread that started the worker when it has a
            // synchronization context, so Subjects is changed there.
            backgroundWorker.RunWorkerCompleted += (o, ea) =>
                {
                    busyMessage.IsBeginning = false;
                    MessageManager.BusyMessageHelper.Send(busyMessage);

                    if (ea.Error != null)
                    {
                        MessageManager.ErrorMessageHelper.Send(ea.Error);
                        // On error processedSubjects was not assigned, so processing stops after
                        // reporting it.
                        return;
                    }

                    // process imported subjects
                    int count = 0;
                    var failedSubjects = new List<SubjectModel>();
                    // Duplicates are matched by Id, e.g. a file with 10 subjects of which 3 Ids
                    // exist gives 7 imported and 3 reported as not imported.
                    foreach (var processedSubject in processedSubjects)
                    {
                        if (Subjects.FirstOrDefault(i => i.Model.Id == processedSubject.Id) == null)
                        {
                            var viewModel = new SubjectViewModel(processedSubject);
                            // Flagged dirty while added and saved, then cleared so the new subject
                            // does not later trigger a save prompt.
                            viewModel.IsDirty = true;
                            Subjects.Add(viewModel);
                            _subjectViewModelRepository.Save(viewModel);
                            viewModel.IsDirty = false;
                            count++;
                        }
                        else
                        {
                            failedSubjects.Add(processedSubject);
                        }
                    }

                    // user information
                    string text;
                    // Message wording depends on whether any subject was skipped.
                    if (failedSubjects.Count == 0)
                    {
                        text = string.Format("Import terminé avec succès. Tous les sujets ont pu être importés. Nombre de sujets importés : {0}.", count);
                    }
                    else
                    {
                        text = string.Format("Import terminé. Certains sujets existaient déjà et n'ont pas été importés. Nombre de sujets importés : {0}. Nombre de sujets non-importés : {1}.", count, failedSubjects.Count);
                    }
                    // The callback ignores the answer; only the text matters.
                    MessageManager.InfoMessageHelper.Send(new DialogMessage(text, result =>
                    { var ignored = result; // non modal
                    }));
                };

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Confirms, picks a .db file, exports current subjects to the desktop as a backup,
        /// replaces the database and restarts the application.
        /// </summary>
        public void OnDatabaseOverwriteCommand()
        {
            // info
            string text = string.Format("Tous les sujets courants vont être écrasés et remplacés par ceux de la nouvelle base. Etes-vous sûrs de vouloir continuer ? \nCette action ne peut pas être annulée.");

            // ask user
            var result = MessageBoxResult.None;
            MessageManager.InfoMessageHelper.Send(new DialogMessage(text, (r) =>
            {
                result = r; // modal
            })
            {
                Icon = MessageBoxImage.Exclamation,
                DefaultResult = MessageBoxResult.Yes,
                Button = MessageBoxButton.YesNo
            });

            // Anything but an explicit Yes, including an unanswered dialog (None), stops before
            // the file dialog.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // get filename
            string newDatabaseFilename = null;
            MessageManager.OpenFileDialogMessageHelper.Send(new OpenFileDialogMessage(this, fileFullName =>
            {
                newDatabaseFilename = fileFullName; // modal
            })
            {
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".db",
                Filter = "Data Base File (.db)|*.db",
                AddExtension = true
            });

            // Null or empty means the open dialog was cancelled; no backup is made.
            if (string.IsNullOrEmpty(newDatabaseFilename))
            {
                return;
            }
            else
            {
                // export previous DB with auto-generated name
                var destinationFilename = new ExchangeManager().ExportToDesktop(Subjects);
                // The backup above is written before this call, so it exists whether or not the
                // overwrite succeeds; on false nothing else happens.
                if (DataFileManager.Instance.OverwriteDatabase(newDatabaseFilename))
                {
                    MessageManager.InfoMessageHelper.Send(new DialogMessage(string.Format("Par mesure de précaution, tous les sujets précédents ont été exportés sur votre bureau dans le fichier {0}\n\nL'application va maintenant redémarrer pour prendre en compte ces modifications", destinationFilename),
                                                                            r => { var ignored = r; /* non modal */})
                                                                            { Icon = MessageBoxImage.Asterisk, DefaultResult = MessageBoxResult.OK, Button = MessageBoxButton.OK });
                    // restart manually without closing
                    Process.Start(Application.ResourceAssembly.Location);
                    // A new process of the same executable is started first, then this one shuts
                    // down, so the new database is loaded by the new process.
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Asks for a target XML file and writes all subjects to it on a worker thread, then
        /// reports the count.
        /// </summary>
        public void OnDatabaseExportCommand()
        {
            // get filename
            string exportFilename = null;
            MessageManager.SaveFileMessageHelper.Send(new SaveFileDialogMessage(this, fileFullName =>
            {
                exportFilename = fileFullName; // modal
            })
            {
                DefaultFileName = string.Format("Quavelix-Export.xml"),
                DefaultExt = ".xml",
                Filter = "Xml documents (.xml)|*.xml",
                AddExtension = true
            });

            // Null or empty means the save dialog was cancelled.
            if (string.IsNullOrEmpty(exportFilename))
            {
                return;
            }

            // processed asynchronously
            var busyMessage = new BusyMessage { Content = "Export des archives en cours...", IsBeginning = true };
            MessageManager.BusyMessageHelper.Send(busyMessage);

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, ea) =>
            {
                var manager = new ExchangeManager();

                var destinationFilename = exportFilename;

                // overwrite or create
                if (File.Exists(destinationFilename))
                {
                    // Any existing file is deleted first, so the export always writes a new file.
                    File.Delete(destinationFilename);
                }
                // Writes the whole collection, not just the rows the filter shows.
                manager.ExportDatabase(destinationFilename, Subjects);
            };

            backgroundWorker.RunWorkerCompleted += (o, ea) =>
            {
                // Ends the busy state in every case; on error the success message is skipped.
                busyMessage.IsBeginning = false;
                MessageManager.BusyMessageHelper.Send(busyMessage);

                if (ea.Error != null)
                {
                    MessageManager.ErrorMessageHelper.Send(ea.Error);
                    return;
                }

                // information ok
                MessageManager.InfoMessageHelper.Send(new DialogMessage(string.Format("Les archives ont été exportées avec succès. Nombre de sujets exportés : {0}.", Subjects.Count),
                                                                            r => { var ignored = r; /* non modal */}));
            };

            backgroundWorker.RunWorkerAsync();
        }

        #endregion
    }
}
