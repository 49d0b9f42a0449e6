// Stand-in for Infragistics.Win.UltraWinToolbars (NetAdvantage Windows Forms, not served): only the
// members 010 uses. The ribbon's tools become buttons of a ToolStrip in the top dock area; a click
// raises the manager's ToolClick with the tool, whose caption comes from the root tool of the same key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinToolbars
{
    /// <summary>
    /// The dock area registers itself with the manager when ToolbarsManager is set, and EndInit
    /// then fills the Top area once with one strip. Each button raises ToolClick with the tool
    /// instance it came from, while the root tool of the same key gives only its caption.
    /// </summary>
    public enum DockedPosition
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public enum RibbonToolSize
    {
        ImageOnly,
        Large
    }

    public class ToolsCollection : List<ToolBase>
    {
    }

    public class AppearanceHolder
    {
        public Appearance Appearance { get; set; }
    }

    public class SharedProps
    {
        public SharedProps()
        {
            AppearancesLarge = new AppearanceHolder();
            AppearancesSmall = new AppearanceHolder();
        }

        public AppearanceHolder AppearancesLarge { get; private set; }
        public AppearanceHolder AppearancesSmall { get; private set; }
        public string Caption { get; set; }
    }

    public class InstanceProps
    {
        public RibbonToolSize MinimumSizeOnRibbon { get; set; }
        public RibbonToolSize PreferredSizeOnRibbon { get; set; }
    }

    public abstract class ToolBase
    {
        protected ToolBase(string key)
        {
            Key = key;
            SharedPropsInternal = new SharedProps();
            InstanceProps = new InstanceProps();
        }

        public string Key { get; private set; }
        public SharedProps SharedPropsInternal { get; private set; }
        public InstanceProps InstanceProps { get; private set; }
    }

    public class ButtonTool : ToolBase
    {
        public ButtonTool(string key) : base(key)
        {
        }
    }

    public class RibbonGroup
    {
        public RibbonGroup(string key)
        {
            Key = key;
            Tools = new ToolsCollection();
        }

        public string Key { get; private set; }
        public string Caption { get; set; }
        public ToolsCollection Tools { get; private set; }
    }

    public class RibbonGroupsCollection : List<RibbonGroup>
    {
    }

    public class RibbonTab
    {
        public RibbonTab(string key)
        {
            Key = key;
            Groups = new RibbonGroupsCollection();
        }

        public string Key { get; private set; }
        public string Caption { get; set; }
        public RibbonGroupsCollection Groups { get; private set; }
    }

    public class RibbonTabsCollection : List<RibbonTab>
    {
    }

    public class ToolArea
    {
        public ToolArea()
        {
            NonInheritedTools = new ToolsCollection();
        }

        public ToolsCollection NonInheritedTools { get; private set; }
    }

    public class ApplicationMenu
    {
        public ApplicationMenu()
        {
            ToolAreaLeft = new ToolArea();
        }

        public ToolArea ToolAreaLeft { get; private set; }
    }

    public class Ribbon
    {
        public Ribbon()
        {
            ApplicationMenu = new ApplicationMenu();
            QuickAccessToolbar = new ToolArea();
            NonInheritedRibbonTabs = new RibbonTabsCollection();
        }

        public ApplicationMenu ApplicationMenu { get; private set; }
        public Image ApplicationMenuButtonImage { get; set; }
        public RibbonTabsCollection NonInheritedRibbonTabs { get; private set; }
        public ToolArea QuickAccessToolbar { get; private set; }
        public bool Visible { get; set; }
    }

    public class ToolClickEventArgs : EventArgs
    {
        public ToolClickEventArgs(ToolBase tool)
        {
            Tool = tool;
        }

        public ToolBase Tool { get; private set; }
    }

    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

    /// <summary>
    /// A docked strip of the form; the top one shows the ribbon's tools.
    /// </summary>
    public class UltraToolbarsDockArea : Panel
    {
        private DockedPosition _dockedPosition;
        private UltraToolbarsManager _toolbarsManager;

        public DockedPosition DockedPosition
        {
            get { return _dockedPosition; }
            set
            {
                _dockedPosition = value;
                Dock = value == DockedPosition.Left ? DockStyle.Left : value == DockedPosition.Right ? DockStyle.Right : value == DockedPosition.Top ? DockStyle.Top : DockStyle.Bottom;
            }
        }

        public int InitialResizeAreaExtent { get; set; }
        public string StyleSetName { get; set; }

        public UltraToolbarsManager ToolbarsManager
        {
            get { return _toolbarsManager; }
            set
            {
                _toolbarsManager = value;
                value.DockAreas.Add(this);
            }
        }
    }

    public class UltraToolbarsManager : Component, ISupportInitialize
    {
        public UltraToolbarsManager(IContainer container)
        {
            container.Add(this);
            Ribbon = new Ribbon();
            Tools = new ToolsCollection();
            DockAreas = new List<UltraToolbarsDockArea>();
        }

        public int DesignerFlags { get; set; }
        public ContainerControl DockWithinContainer { get; set; }
        public Type DockWithinContainerBaseType { get; set; }
        public Ribbon Ribbon { get; private set; }
        public string StyleSetName { get; set; }
        public ToolsCollection Tools { get; private set; }
        internal List<UltraToolbarsDockArea> DockAreas { get; private set; }

        public event ToolClickEventHandler ToolClick;

        public void BeginInit()
        {
        }

        /// <summary>
        /// Puts a button for each tool of the application menu, the quick access toolbar and the
        /// ribbon groups on the top dock area.
        /// </summary>
        public void EndInit()
        {
            // Buttons are made only here and only if a Top area was attached first, so tools added
            // after EndInit get none, whereas the library's manager shows tools as they are added.
            UltraToolbarsDockArea top = DockAreas.Find(a => a.DockedPosition == DockedPosition.Top);
            if (top == null)
            {
                return;
            }
            var strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, ImageScalingSize = new Size(32, 32) };
            var tools = new List<ToolBase>(Ribbon.ApplicationMenu.ToolAreaLeft.NonInheritedTools);
            tools.AddRange(Ribbon.QuickAccessToolbar.NonInheritedTools);
            if (Ribbon.Visible)
            {
                foreach (RibbonTab tab in Ribbon.NonInheritedRibbonTabs)
                {
                    // Tab captions become labels ahead of all buttons and group captions are not
                    // shown, while the library draws each tab with its captioned groups.
                    strip.Items.Add(new ToolStripLabel(tab.Caption));
                    foreach (RibbonGroup group in tab.Groups)
                    {
                        tools.AddRange(group.Tools);
                    }
                }
            }
            foreach (ToolBase tool in tools)
            {
                ToolBase root = Tools.Find(t => t.Key == tool.Key);
                ToolBase clicked = tool;
                // Only the caption is read, so buttons show text without images or ribbon sizes,
                // unlike the library's ribbon.
                var button = new ToolStripButton(root != null && root.SharedPropsInternal.Caption != null ? root.SharedPropsInternal.Caption : tool.Key);
                button.Name = tool.Key;
                button.Click += (s, e) =>
                {
                    ToolClickEventHandler handler = ToolClick;
                    if (handler != null)
                    {
                        handler(this, new ToolClickEventArgs(clicked));
                    }
                };
                strip.Items.Add(button);
            }
            top.Controls.Add(strip);
        }
    }
}
