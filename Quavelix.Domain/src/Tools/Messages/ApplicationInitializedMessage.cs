namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Message sent when the splashscreen and the welcome screens are loaded.
    /// </summary>
    public class ApplicationInitializedMessage
    {
    }
}
