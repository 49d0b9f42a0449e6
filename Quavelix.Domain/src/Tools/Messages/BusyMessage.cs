namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent when a busy process is beginning or is ending.
    /// </summary>
    public class BusyMessage
    {
        /// <summary>
        /// Gets or sets a value indicating whether a busy process is beginning or is ending by a external request.
        /// </summary>
        public bool IsBeginning { get; set; }

        /// <summary>
        /// Gets or sets a value containing the content of the busy process.
        /// </summary>
        public string Content { get; set; }
    }
}
