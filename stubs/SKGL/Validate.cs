// Stand-in for SKGL (Serial Key Generating Library), class SKGL.Validate: only the members
// Quavelix.Domain's LicenceManager calls. No secret or key algorithm is known here, so every key
// is refused and the licence check stays in force.
namespace SKGL
{
    public class Validate
    {
        private string _key;

        /// <summary>
        /// The secret phrase the key was made with; kept, never used to accept a key.
        /// </summary>
        public string secretPhase { get; set; }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// Always false: this stand-in cannot check a key, so it accepts none.
        /// </summary>
        public bool IsValid
        {
            get { return false; }
        }

        /// <summary>
        /// The eight feature flags of a key; all false, as for an invalid key.
        /// </summary>
        public bool[] Features { get; } = new bool[8];
    }
}
