using System;
using System.Collections.Generic;
using Quavelix.Domain.Enums;
using GalaSoft.MvvmLight.Messaging;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent to get screenshots of the page.
    /// </summary>
    public class ScreenshotMessage : NotificationMessageAction<Dictionary<ScreenshotType, string>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenshotMessage"/> class.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public ScreenshotMessage(object sender, Action<Dictionary<ScreenshotType, string>> callback)
            : base(sender, Consts.ScreenshotAction, callback)
        {
        }

        /// <summary>
        /// Gets or sets the type of screenshots which must be returned.
        /// </summary>
        public ScreenshotType TargetScreenshots { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the screenshots are for exporting in a xml export file.
        /// </summary>
        public bool IsExportForChc { get; set; }
    }
}
