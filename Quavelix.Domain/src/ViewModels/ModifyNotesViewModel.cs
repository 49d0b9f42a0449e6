/*
 * Backs a notes-editing view for a SubjectModel. The End command validates the edited notes and
 * shows a dialog listing the invalid ones. Otherwise it sends a message saying whether the notes
 * differ from InitialModel. In design mode the constructor fills Model with demo data.
 */
using System.Windows;

using Quavelix.Domain.Models;
using Quavelix.Domain.Tools;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using static Quavelix.Domain.Tools.Messages.MessageManager;

namespace Quavelix.Domain.ViewModels
{
    public class ModifyNotesViewModel : CustomViewModel
    {
        #region Champs privés

        private SubjectModel _model;

        #endregion

        /// <summary>
        /// Must be set before EndCommand runs, since OnEndCommand calls HasSameNotes on it to
        /// compare it with Model.
        /// </summary>
        public SubjectModel InitialModel { get; set; }

        public ModifyNotesViewModel() {
           EndCommand = new RelayCommand(OnEndCommand);

            if (IsInDesignMode) {
                Model = new SubjectModel() { Nom = "Test nom", Prenom = "Test prénom" };
                DesignHelper.FillWithDemoData(Model);
            }
        }

        #region RelayCommands

        public RelayCommand EndCommand { get; private set; }

        #endregion

        #region Handlers des commandes

        /// <summary>
        /// Sends true when the notes differ from InitialModel and false when they are the same.
        /// Nothing is sent when validation fails.
        /// </summary>
        private void OnEndCommand() {
            if(!ValidateNotes()) {
                return;
            }

            ModifyNotesMessageHelper.SendModified(!InitialModel.HasSameNotes(Model));
        }

        #endregion

        #region Properties

        public SubjectModel Model {
            get { return _model; }
            set { _model = value;
                RaisePropertyChanged("Model"); }
        }

        #endregion

        #region Private methods

        private bool ValidateNotes() {
            if (!Model.AreNotesValid) {
                InfoMessageHelper.Send(
                    new DialogMessage(Utils.GetInvalidNotesTextMessage(Model.GetInvalidNotes()), result => { }));
                return false;
            }
            return true;
        }

        #endregion
    }
}
