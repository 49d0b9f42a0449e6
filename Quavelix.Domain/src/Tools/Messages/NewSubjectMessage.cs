using Quavelix.Domain.Models;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent in order te open the new subject screen or the new subject model has been sent back.
    /// </summary>
    public class NewSubjectMessage
    {
        #region Properties

        /// <summary>
        /// Flags for the new subject screen; ActualSubjectsCount carries the subject count for the
        /// licence check and IsSubjectCreated tells the sender whether NewSubject holds a result.
        /// </summary>
        public bool ShowLicenceError { get; set; }

        public bool ShowLicenceWarning { get; set; }

        public SubjectModel NewSubject { get; set; }

        public bool IsSubjectCreated { get; set; }

        public int ActualSubjectsCount { get; set; }
        #endregion
    }
}
