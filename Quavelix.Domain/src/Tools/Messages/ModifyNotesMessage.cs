using Quavelix.Domain.Models;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent to open the modify notes screen.
    /// </summary>
    public class ModifyNotesMessage
    {
        /// <summary>
        /// Gets or sets the initial model.
        /// </summary>
        public SubjectModel InitialModel { get; set; }

        /// <summary>
        /// Gets or sets the modified model.
        /// </summary>
        public SubjectModel Model { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the modified model has changes.
        /// </summary>
        public bool HasChanges { get; set; }
    }
}
