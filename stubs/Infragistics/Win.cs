// Stand-in for Infragistics.Win and Infragistics.Win.Misc (NetAdvantage Windows Forms, not served):
// Appearance, DefaultableBoolean and UltraPanel, plain, with only the members 010 uses.
using System.Windows.Forms;

namespace Infragistics.Win
{
    public class Appearance
    {
        public object Image { get; set; }
    }

    public enum DefaultableBoolean
    {
        False
    }
}

namespace Infragistics.Win.Misc
{
    /// <summary>
    /// A panel whose child controls go into its ClientArea.
    /// </summary>
    public class UltraPanel : Panel
    {
        public UltraPanel()
        {
            ClientArea = new Panel { Dock = DockStyle.Fill };
            Controls.Add(ClientArea);
        }

        public Panel ClientArea { get; private set; }
    }
}
