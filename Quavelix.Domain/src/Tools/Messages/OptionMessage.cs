using Quavelix.Data.Entities;
using GalaSoft.MvvmLight.Messaging;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent to open the option window.
    /// </summary>
    public class OptionMessage : MessageBase
    {
        /// <summary>
        /// Keeps the user infos as they were when the options window opened; the receiver sets
        /// ModifiedUserInfos and HasChanges in return.
        /// </summary>
        public OptionMessage(UserInfos userInfos)
        {
            InitialUserInfos = userInfos;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the modified user informations has changes.
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// Gets the initial user infos.
        /// </summary>
        public UserInfos InitialUserInfos { get; private set; }

        /// <summary>
        /// Gets or sets the modified user infos.
        /// </summary>
        public UserInfos ModifiedUserInfos { get; set; }
    }
}
