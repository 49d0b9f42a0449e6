/*
 * Subject's sex. None = 0 is the value an unset field holds.
 */
namespace Quavelix.Domain.Enums
{
    public enum SexeType
    {
        None = 0,
        Masculin = 1,
        Feminin = 2
    }
}
