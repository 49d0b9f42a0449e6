namespace Quavelix.Domain.Enums
{
    /// <summary>
    /// Items. Aides pour Facteurs.
    /// </summary>
    public enum IndiceState
    {
        /// <summary>
        /// Zero is the default of an unset field, so None means no strong or weak verdict has been
        /// made.
        /// </summary>
        None = 0,
        Strong = 1,
        Weak = 2
    }
}
