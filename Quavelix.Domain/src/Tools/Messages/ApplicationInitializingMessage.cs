/*
 * Carries three flags that the sender sets and receivers read: ShowWelcome, ShowLicence and
 * ShowVersion.
 */
namespace Quavelix.Domain.Tools.Messages
{
    public class ApplicationInitializingMessage
    {
        #region Properties

        public bool ShowWelcome { get; set; }

        public bool ShowLicence { get; set; }

        public bool ShowVersion { get; set; }
        #endregion
    }
}
