/*
 * Offers one command that asks the configuration singleton to send the log file to support. It
 * reports the outcome to the user as an InfoMessageHelper dialog message and logs each attempt and
 * failure with log4net.
 */
using System;

using GalaSoft.MvvmLight.Command;

using static Quavelix.Domain.Tools.Messages.MessageManager;

namespace Quavelix.Domain.ViewModels
{
    public class ErrorViewModel : CustomViewModel
    {
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(typeof (ErrorViewModel));

        public ErrorViewModel() {
            SendLogCommand = new RelayCommand(OnSendLogCommand);
        }

        public RelayCommand SendLogCommand { get; private set; }

        /// <summary>
        /// Any exception from the send is caught here, so a failure never leaves the command. The
        /// user instead gets a dialog asking them to mail the log file by hand.
        /// </summary>
        private void OnSendLogCommand() {
            try {
                Log.Info("Tentative d'envoi du log au support");
                Configuration.ConfigurationManager.Instance.SendLogfileBySupport();
                InfoMessageHelper.Send(
                    new GalaSoft.MvvmLight.Messaging.DialogMessage("Les informations ont été correctement transmises.", null));
            } catch (Exception e) {
                Log.Error("Impossible d'envoyer un mail au support", e);
                InfoMessageHelper.Send(
                    new GalaSoft.MvvmLight.Messaging.DialogMessage(
                        "L'envoi du mail a échoué. Veuillez contacter le support à cette adresse : support@helpdesk.example. Merci de joindre le fichier quavelix-log.txt (il se trouve dans le répertoire d'Quavelix) à votre email.", null));
            }
        }
    }
}
