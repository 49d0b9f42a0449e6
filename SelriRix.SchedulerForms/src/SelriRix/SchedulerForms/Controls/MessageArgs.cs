using System;
using SelriRix.Messaging;

namespace SelriRix.SchedulerForms.Controls
{
    /// <summary>
    /// EventArgs wrapper for <see cref="SelriRix.Messaging.Message"/> class.  For use with
    /// the message control.
    /// </summary>
    public class MessageArgs : EventArgs
    {
        /// <summary>
        /// Holds the reference passed to the constructor, which may be null; nothing here checks or
        /// changes it after construction.
        /// </summary>
        private Message _message;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Message that processing pertains to.</param>
        public MessageArgs(Message message)
        {
            _message = message;
        }

        /// <summary>
        /// Gets the <see cref="SelriRix.Messaging.Message"/> that processing events pertain to.
        /// </summary>
        public Message Message
        {
            get { return _message; }
        }


    }
}
