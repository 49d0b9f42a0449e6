using System;
using GalaSoft.MvvmLight.Messaging;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent to show the save dialog.
    /// </summary>
    public class SaveFileDialogMessage : NotificationMessageAction<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveFileDialogMessage"/> class.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public SaveFileDialogMessage(object sender, Action<string> callback)
            : base(sender, Consts.SaveDialog, callback)
        {
        }

        /// <summary>
        /// Gets or sets the default file name.
        /// </summary>
        public string DefaultFileName { get; set; }

        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        public string DefaultExt { get; set; }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an extension must be added.
        /// </summary>
        public bool AddExtension { get; set; }
    }
}
