// Namespaces imported by callers that hold no types of their own; a type-less namespace of
// a referenced assembly cannot be imported, so each holds one placeholder.
namespace SelriRix.Share.Network
{
    public static class NamespaceDoc { }
}
