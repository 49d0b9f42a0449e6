// Stand-in for the Infragistics WPF tab control (xmlns http://infragistics.com/Windows): XamTabControl and
// TabItemEx as the plain WPF TabControl and TabItem.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/Windows", "Infragistics.Windows.Controls")]

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl
    {
    }

    public class TabItemEx : TabItem
    {
    }
}
