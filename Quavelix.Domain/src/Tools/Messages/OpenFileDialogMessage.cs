using System;
using GalaSoft.MvvmLight.Messaging;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent to show the open dialog.
    /// </summary>
    public class OpenFileDialogMessage : NotificationMessageAction<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenFileDialogMessage"/> class.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public OpenFileDialogMessage(object sender, Action<string> callback)
            : base(sender, Consts.SaveDialog, callback)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating the file selected must already exist.
        /// </summary>
        public bool CheckFileExists { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the file path must already exist.
        /// </summary>
        public bool CheckPathExists { get; set; }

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
