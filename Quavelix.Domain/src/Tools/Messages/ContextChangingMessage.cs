using GalaSoft.MvvmLight.Messaging;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent when the page is about to change or the window is closing.
    /// </summary>
    public class ContextChangingMessage : MessageBase
    {
        #region Properties

        /// <summary>
        /// True when the window is closing rather than changing page, so listeners can tell the two
        /// cases apart.
        /// </summary>
        public bool IsApplicationClosing { get; set; }
        #endregion
    }
}
