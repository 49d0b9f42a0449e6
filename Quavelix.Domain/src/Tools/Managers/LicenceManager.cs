using SKGL;

namespace Quavelix.Domain.Tools.Managers
{
    /// <summary>
    /// Checks SKGL keys against a fixed secret phrase and derives the subject quota from the key's
    /// first three feature flags.
    /// </summary>
    public class LicenceManager
    {
        private static LicenceManager _instance;
        private const string SecretPhrase = "SECRET_PHRASE_PLACEHOLDER";

        private LicenceManager()
        {
        }
        
        public static LicenceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LicenceManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Number of subjects that the current licence allow
        /// 100 = Licence Premium
        /// 200 = Licence Etablissement
        /// 300 = Licence District
        /// </summary>
        public int AllowedSubjectsCount { get; private set; }
        public int LimitToShowWarning { get { return 3; } }

        /// <summary>
        /// Returns false for empty or invalid keys and leaves AllowedSubjectsCount unchanged.
        /// </summary>
        public bool Validate(string licence)
        {
            if (string.IsNullOrEmpty(licence))
            {
                return false;
            }

            Validate key = new Validate();
            key.secretPhase = SecretPhrase;
            key.Key = licence;
            
            if (!key.IsValid)
            {
                return false;
            }

            // The quota comes from this key alone, not from keys validated before it.
            AllowedSubjectsCount = 0;
            //Licence premium obtenue
            if (key.Features[0])
            {
                // Feature 0 sets the count to 100, and features 1 and 2 each add 100. So features
                // 0 and 1 give 200, and all three give 300.
                AllowedSubjectsCount = 100;
            }
            //Licence etablissement obtenue
            if (key.Features[1])
            {
                AllowedSubjectsCount += 100;
            }
            //Licence district obtenue
            if (key.Features[2])
            {
                AllowedSubjectsCount += 100;
            }

            return true;
        }
    }
}
