/*
 * Note strength. Weak is 2 here but 1 in NormativClassType.
 */
namespace Quavelix.Domain.Enums
{
    public enum NoteState
    {
        None = 0,
        Strong = 1,
        Weak = 2
    }
}
