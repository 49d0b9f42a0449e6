using GalaSoft.MvvmLight.Messaging;

namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent when the user asks for his licence.
    /// </summary>
    public class LicenceMessage : MessageBase
    {
    }
}
