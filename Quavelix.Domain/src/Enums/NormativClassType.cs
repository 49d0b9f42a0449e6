/*
 * Strength classes. The numbers do not follow strength order, since Medium is 3, after Strong.
 */
namespace Quavelix.Domain.Enums
{
    public enum NormativClassType
    {
        None = 0,
        Weak= 1,
        Strong = 2,
        Medium = 3
    }
}
