using System;
using Quavelix.Domain.Models;
using Quavelix.Domain.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Gestionnaire de messages.
    /// </summary>
    public static class MessageManager
    {

        #region Message d'erreur.

        /// <summary>
        /// Aide pour la gestion des message d'erreur.
        /// </summary>
        public static class ErrorMessageHelper
        {

            /// <summary>
            /// Envoi de messege d'erreur.
            /// </summary>
            /// <param name="ex"> </param>
            public static void Send(Exception ex)
            {
                // Sender and receiver match on the payload type and the token together, so
                // Register must use the same MessageTypes value and an Action of Exception.
                Messenger.Default.Send(ex, MessageTypes.ErrorMessage);
            }

            /// <summary>
            /// Enregistrement à la réception d'un message d'erreur.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<Exception> action)
            {
                // Only messages sent with the ErrorMessage token reach this action; a plain Send
                // of an exception without that token does not.
                Messenger.Default.Register(recipient, MessageTypes.ErrorMessage, action);
            }

        }

        #endregion

        #region Message d'information.

        /// <summary>
        /// Aide pour la gestion des messages d'information.
        /// </summary>
        public static class InfoMessageHelper
        {
            /// <summary>
            /// Envoi du message d'information.
            /// </summary>
            /// <param name="dialogMessage"> </param>
            public static void Send(DialogMessage dialogMessage)
            {
                // The InfoMessage token keeps these dialogs apart from any DialogMessage sent
                // without a token.
                Messenger.Default.Send(dialogMessage, MessageTypes.InfoMessage);
            }

            /// <summary>
            /// Enregistrement à la réception d'un message d'information.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<DialogMessage> action)
            {
                Messenger.Default.Register(recipient, MessageTypes.InfoMessage, action);
            }
        }

        #endregion

        #region Message de navigation.

        /// <summary>
        /// Aide pour le message de navigation.
        /// </summary>
        public static class NavigationMessageHelper
        {
            /// <summary>
            /// Envois du message de navigation.
            /// </summary>
            /// <param name="subjectViewModel"> </param>
            public static void Send(SubjectViewModel subjectViewModel)
            {
                // Receivers get the view model instance that was sent, which lets the target view
                // work on that same object.
                Messenger.Default.Send(subjectViewModel, MessageTypes.NavigateToSubjectViewModel);
            }
            /// <summary>
            /// Enregistrement pour la navigation vers la vue présentant l'étude de cas.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<SubjectViewModel> action)
            {
                Messenger.Default.Register(recipient, MessageTypes.NavigateToSubjectViewModel, action);
            }
        }

        #endregion

        #region Message étude de cas.

        /// <summary>
        /// Aide pour la gestion des messages d'étude de cas.
        /// </summary>
        public static class NewSubjectMessageHelper
        {
            /// <summary>
            /// Envoi du message de nouvelle étude de cas.
            /// </summary>
            /// <param name="message"> </param>
            public static void Send(NewSubjectMessage message)
            {
                // The NewSubject token must match the one used in Register below, or the message
                // is never delivered.
                Messenger.Default.Send(message, MessageTypes.NewSubject);
            }

            /// <summary>
            /// Enregistrement à la réception du message de nouvelle étude de cas.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<NewSubjectMessage> action)
            {
                Messenger.Default.Register(recipient, MessageTypes.NewSubject, action);
            }

            /// <summary>
            /// Message d'enregistrement du sujet en base.
            /// </summary>
            /// <param name="newSubject"> </param>
            public static void SendSubjectCreated(SubjectModel newSubject)
            {
                // SubjectCreated carries a SubjectModel, not a view model, so receivers must
                // register with an Action of SubjectModel.
                Messenger.Default.Send(newSubject, MessageTypes.SubjectCreated);
            }

            /// <summary>
            /// Enregistrement à la réception du message d'étude de cas enregistrée.
            /// </summary>
            /// <param name="recipient"></param>
            /// <param name="action"></param>
            public static void RegisterSubjectCreated(object recipient, Action<SubjectModel> action)
            {
                Messenger.Default.Register(recipient, MessageTypes.SubjectCreated, action);
            }

        }

        #endregion

        #region Message changement de contexte.

        /// <summary>
        /// The token and payload type must match the ones used in Register, or the message is never
        /// delivered.
        /// </summary>
        public static class ContextChangingMessageHelper
        {
            /// <summary>
            /// Envoi du message de changement de context lors de la modification d'infos d'un sujet.
            /// </summary>
            /// <param name="message"></param>
            public static void Send(ContextChangingMessage message)
            {
                Messenger.Default.Send(message, MessageTypes.ContextChanging);
            }

            /// <summary>
            /// Enregistrement à la réception du message de mise à jour de contexte.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<ContextChangingMessage> action)
            {
                Messenger.Default.Register(recipient, MessageTypes.ContextChanging, action);
            }
        }

        #endregion

        #region Message fenêtres flottantes.

        /// <summary>
        /// Helper pour l'envoi des messages de fenêtres flottantes.
        /// </summary>
        public static class FloatingWindowMessageHelper
        {
            /// <summary>
            /// Envoi du message d'ouverture de fenêtre flottante.
            /// </summary>
            /// <param name="selectedTabItemIndex"> </param>
            public static void Send(int selectedTabItemIndex)
            {
                // The payload is a plain int, so the ints are kept apart from other int messages
                // only by the FloatingWindow token.
                Messenger.Default.Send(selectedTabItemIndex, MessageTypes.FloatingWindow);
            }

            /// <summary>
            /// Enregistrement à la réception du message d'ouverture de fenêtre flottante.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<int> action)
            {
                Messenger.Default.Register(recipient, MessageTypes.FloatingWindow, action);
            }

        }

        #endregion

        #region Message modification notes item.

        /// <summary>
        /// Aide pour la gestion des messages de changement de note item.
        /// </summary>
        public static class ModifyNotesMessageHelper
        {
            /// <summary>
            /// Envoi du message de modification des notes item.
            /// </summary>
            /// <param name="message"> </param>
            public static void Send(ModifyNotesMessage message)
            {
                // The token and payload type must match the ones used in Register, or the message
                // is never delivered.
                Messenger.Default.Send(message, MessageTypes.ModifyNotes);
            }

            /// <summary>
            /// Enregistrement à la réception du message de modification des notes item.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<ModifyNotesMessage> action)
            {
                Messenger.Default.Register(recipient, MessageTypes.ModifyNotes, action);
            }

            /// <summary>
            /// Envoi du message de modification effectuées.
            /// </summary>
            /// <param name="hasChanges"> </param>
            public static void SendModified(bool hasChanges)
            {
                // The payload is a bool, and only the NotesModified token keeps it apart from the
                // OptionsModified bool.
                Messenger.Default.Send(hasChanges, MessageTypes.NotesModified);
            }

            /// <summary>
            /// Enregistrement à la réception du message de modification.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void RegisterModified(object recipient, Action<bool> action)
            {
                // Must use the NotesModified token; registering for a bool without a token would
                // not receive these messages.
                Messenger.Default.Register(recipient, MessageTypes.NotesModified, action);
            }

        }

        #endregion

        #region Message de sauvegarde.

        /// <summary>
        /// Aide pour la gestion des messages de sauvegarde de fichier.
        /// </summary>
        public static class SaveFileMessageHelper
        {
            /// <summary>
            /// Envoi du message de demande de création de dialogue pour enregistrement d'un fichier.
            /// </summary>
            /// <param name="message"> </param>
            public static void Send(SaveFileDialogMessage message)
            {
                // No token is used here, so delivery matches on the message type alone and reaches
                // every registrant for SaveFileDialogMessage.
                Messenger.Default.Send(message);
            }

            /// <summary>
            /// Enregistrement à la réception du message.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<SaveFileDialogMessage> action)
            {
                Messenger.Default.Register(recipient, action);
            }
        }

        #endregion

        #region Message d'ouverture de fichier.

        /// <summary>
        /// Aide pour la gestion des messages d'ouverture de fichier.
        /// </summary>
        public static class OpenFileDialogMessageHelper
        {
            /// <summary>
            /// Envoi du message de demande de création de dialogue pour ouverture d'un fichier.
            /// </summary>
            /// <param name="message"> </param>
            public static void Send(OpenFileDialogMessage message)
            {
                // No token is used here, so any recipient registered for OpenFileDialogMessage
                // without a token receives it.
                Messenger.Default.Send(message);
            }

            /// <summary>
            /// Enregistrement à la réception du message.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<OpenFileDialogMessage> action)
            {
                Messenger.Default.Register(recipient, action);
            }
        }

        #endregion

        #region Message traitement en cours dans un thread-background.

        /// <summary>
        /// Aide pour la gestion des messages en cours de chargement.
        /// </summary>
        public class BusyMessageHelper
        {
            /// <summary>
            /// Envoi du message d'état de chargement.
            /// </summary>
            /// <param name="message"> </param>
            public static void Send(BusyMessage message)
            {
                // No token is used here, so the type alone routes the message; every BusyMessage
                // registrant receives it.
                Messenger.Default.Send(message);
            }

            /// <summary>
            /// Enregistrement pour la réception du message.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<BusyMessage> action)
            {
                Messenger.Default.Register(recipient, action);
            }
        }

        #endregion

        #region Message de capture d'écran.

        /// <summary>
        /// Aide pour la gestion des messages de capture d'écran.
        /// </summary>
        public static class ScreenshotMessageHelper
        {
            /// <summary>
            /// No token is used, so every recipient registered for ScreenshotMessage receives each
            /// capture request.
            /// </summary>
            public static void Send(ScreenshotMessage message)
            {
                Messenger.Default.Send(message);
            }

            /// <summary>
            /// Registers without a token, to match the tokenless Send above.
            /// </summary>
            public static void Register(object recipient, Action<ScreenshotMessage> action)
            {
                Messenger.Default.Register(recipient, action);
            }
        }

        #endregion

        #region Message d'initialisation de l'application.

        /// <summary>
        /// Aide pour la gestion des messages d'initialisation de l'application.
        /// </summary>
        public static class ApplicationInitializationMessageHelper
        {
            /// <summary>
            /// Envoi du message de lancement de l'application lorsque l'initialisation commence.
            /// </summary>
            public static void SendInitializing(ApplicationInitializingMessage message)
            {
                // No token is used here, so routing is by message type alone.
                Messenger.Default.Send(message);
            }

            /// <summary>
            /// Enregistrement à la réception du message de lancement.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void RegisterInitializing(object recipient, Action<ApplicationInitializingMessage> action)
            {
                Messenger.Default.Register(recipient, action);
            }

            /// <summary>
            /// Envoi du message de lancement de l'application.
            /// </summary>
            public static void SendInitialized()
            {
                // The message carries no data: a null payload is sent and only its type routes it,
                // so handlers must not dereference the argument.
                Messenger.Default.Send<ApplicationInitializedMessage>(null);
            }

            /// <summary>
            /// Enregistrement à la réception du message de lancement.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void RegisterInitialized(object recipient, Action<ApplicationInitializedMessage> action)
            {
                // The action receives null, because SendInitialized passes no instance.
                Messenger.Default.Register(recipient, action);
            }

        }

        #endregion

        #region Message de validation de la licence de l'application.

        /// <summary>
        /// Aide pour la gestion des messages de validation de licence.
        /// </summary>
        public static class LicenceMessageHelper
        {
            /// <summary>
            /// Envoi du message de validation de licence.
            /// </summary>
            public static void SendLicenceValidated()
            {
                // A null payload is sent, so the delivery itself is the signal and handlers must
                // not read the argument.
                Messenger.Default.Send<LicenceMessage>(null);
            }

            /// <summary>
            /// Enregistrement à la réception d'un message de validation de la licence.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void RegisterLicenceValidated(object recipient, Action<LicenceMessage> action)
            {
                // The action receives null, because SendLicenceValidated passes no instance.
                Messenger.Default.Register(recipient, action);
            }
        }

        #endregion

        #region Message des options de l'application.

        /// <summary>
        /// Aide pour la gestion des messages d'options de l'application.
        /// </summary>
        public static class OptionMessageHelper
        {
            /// <summary>
            /// Envoi du message de sélection des options.
            /// </summary>
            /// <param name="message"> </param>
            public static void Send(OptionMessage message)
            {
                // No token is used here, unlike SendModified below, so routing is by the
                // OptionMessage type alone.
                Messenger.Default.Send(message);
            }

            /// <summary>
            /// Enregistrement à la réception d'un message de sélection des options.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void Register(object recipient, Action<OptionMessage> action)
            {
                Messenger.Default.Register(recipient, action);
            }

            /// <summary>
            /// Envoi du message de modification des options.
            /// </summary>
            /// <param name="hasChanges"> </param>
            public static void SendModified(bool hasChanges)
            {
                // This bool is told apart from the NotesModified bool only by the OptionsModified
                // token.
                Messenger.Default.Send(hasChanges, MessageTypes.OptionsModified);
            }

            /// <summary>
            /// Enregistrement à la réception du message de modification des options.
            /// </summary>
            /// <param name="recipient"> </param>
            /// <param name="action"> </param>
            public static void RegisterModified(object recipient, Action<bool> action)
            {
                // Must use the OptionsModified token to get only the options changes and not the
                // notes changes.
                Messenger.Default.Register(recipient, MessageTypes.OptionsModified, action);
            }

        }

        #endregion

    }
}
