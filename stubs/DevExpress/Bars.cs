// Stand-in for DevExpress WinForms (DevExpress.XtraBars, DevExpress.XtraBars.Ribbon,
// DevExpress.XtraTab): a BarManager puts each of its Bars as a ToolStrip into the
// BarDockControl of the bar's side, one button per item (a click raises the item's ItemClick);
// RibbonControl holds pages, groups and item links; XtraTabControl is a TabControl.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
        public BarItem Item { get; private set; }
        public BarItemLink Link { get; private set; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : Component
    {
        string caption = "";
        internal ToolStripItem button;
        public string Caption { get { return caption; } set { caption = value ?? ""; if (button != null) button.Text = caption; } }
        public string Name { get; set; }
        public int Id { get; set; }
        public bool Enabled { get { return button == null || button.Enabled; } set { if (button != null) button.Enabled = value; enabled = value; } }
        internal bool enabled = true;
        public BarManager Manager { get; internal set; }
        public event ItemClickEventHandler ItemClick;
        public void PerformClick()
        {
            var h = ItemClick;
            if (h != null) h(this, new ItemClickEventArgs(this, new BarItemLink(this)));
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) { Caption = caption; if (manager != null) manager.Items.Add(this); }
    }

    public class BarItemLink
    {
        string caption;
        public BarItemLink(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
        public string Caption { get { return caption ?? Item.Caption; } set { caption = value; Item.Caption = value; } }
    }

    public class BarItemLinkCollection : Collection<BarItemLink>
    {
        public BarItemLink Add(BarItem item) { var l = new BarItemLink(item); Add(l); return l; }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; private set; }
        public bool BeginGroup { get; private set; }
    }

    public class LinksInfo : Collection<LinkPersistInfo>
    {
        public void AddRange(LinkPersistInfo[] links) { foreach (var l in links) Add(l); }
    }

    public class BarItems : Collection<BarItem>
    {
        public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
    }

    public class BarOptions
    {
        public bool UseWholeRow { get; set; }
        public bool DrawDragBorder { get; set; } = true;
        public bool MultiLine { get; set; }
    }

    public class Bar
    {
        public Bar() { }
        public Bar(BarManager manager, string name) { BarName = name; Text = name; if (manager != null) manager.Bars.Add(this); }
        public string BarName { get; set; }
        public string Text { get; set; }
        public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public BarOptions OptionsBar { get; } = new BarOptions();
        public BarItemLink AddItem(BarItem item) { LinksPersistInfo.Add(new LinkPersistInfo(item)); return ItemLinks.Add(item); }
    }

    public class Bars : Collection<Bar>
    {
        public void AddRange(Bar[] bars) { foreach (var b in bars) Add(b); }
    }

    public class BarDockControls : Collection<BarDockControl>
    {
    }

    /// <summary>One side of a form where bars dock: a Panel that holds the bars' ToolStrips.</summary>
    public class BarDockControl : Panel
    {
        public BarDockControl() { AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; }
        public BarManager Manager { get; set; }
    }

    /// <summary>
    /// In this stub the manager draws nothing itself. EndInit turns each bar into a WinForms
    /// ToolStrip inside a BarDockControl, whereas DevExpress paints and lays out its bars itself.
    /// MainMenu, StatusBar and MaxItemId are only stored here and have no effect.
    /// </summary>
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { }
        public BarManager(IContainer container) { if (container != null) container.Add(this); }

        public Control Form { get; set; }
        public Bars Bars { get; } = new Bars();
        public BarItems Items { get; } = new BarItems();
        public BarDockControls DockControls { get; } = new BarDockControls();
        public int MaxItemId { get; set; }
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }

        public void BeginInit() { }

        /// <summary>Builds a ToolStrip for each bar in the dock control of its side.</summary>
        public void EndInit()
        {
            foreach (var item in Items) item.Manager = this;
            foreach (var bar in Bars)
            {
                var dock = DockControls.FirstOrDefault(d => (bar.DockStyle == BarDockStyle.Top && d.Dock == DockStyle.Top) || (bar.DockStyle == BarDockStyle.Bottom && d.Dock == DockStyle.Bottom)
                    || (bar.DockStyle == BarDockStyle.Left && d.Dock == DockStyle.Left) || (bar.DockStyle == BarDockStyle.Right && d.Dock == DockStyle.Right))
                    ?? DockControls.FirstOrDefault(d => d.Dock == DockStyle.Top);
                if (dock == null) continue;
                var strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Text = bar.Text };
                var links = bar.LinksPersistInfo.Select(l => l.Item).Concat(bar.ItemLinks.Select(l => l.Item)).Distinct();
                foreach (var item in links)
                {
                    var it = item;
                    var b = new ToolStripButton(it.Caption) { Name = it.Name, Enabled = it.enabled };
                    b.Click += (s, e) => it.PerformClick();
                    it.button = b;
                    strip.Items.Add(b);
                }
                dock.Controls.Add(strip);
            }
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonPageGroup
    {
        public RibbonPageGroup() { }
        public RibbonPageGroup(string text) { Text = text; }
        public string Text { get; set; } = "";
        public string Name { get; set; }
        public DevExpress.XtraBars.BarItemLinkCollection ItemLinks { get; } = new DevExpress.XtraBars.BarItemLinkCollection();
    }

    public class RibbonPageGroupCollection : Collection<RibbonPageGroup>
    {
        public void AddRange(RibbonPageGroup[] groups) { foreach (var g in groups) Add(g); }
    }

    public class RibbonPage
    {
        public RibbonPage() { }
        public RibbonPage(string text) { Text = text; }
        public string Text { get; set; } = "";
        public string Name { get; set; }
        public RibbonPageGroupCollection Groups { get; } = new RibbonPageGroupCollection();
    }

    public class RibbonPageCollection : Collection<RibbonPage>
    {
        public void AddRange(RibbonPage[] pages) { foreach (var p in pages) Add(p); }
    }

    /// <summary>A ribbon: its pages, groups and item links, shown as one ToolStrip of the
    /// selected page's items.</summary>
    public class RibbonControl : ToolStrip
    {
        /// <summary>
        /// This stub only stores the pages, their groups and their links; nothing shows them on the
        /// strip. DevExpress, by contrast, displays a ribbon's pages as tabs with their groups.
        /// </summary>
        public RibbonPageCollection Pages { get; } = new RibbonPageCollection();
        public DevExpress.XtraBars.BarItems BarItems { get; } = new DevExpress.XtraBars.BarItems();
    }
}

namespace DevExpress.XtraTab
{
    public class PageAppearance
    {
        public AppearanceObject Header { get; } = new AppearanceObject();
        public AppearanceObject PageClient { get; } = new AppearanceObject();
    }

    public class XtraTabPage : TabPage
    {
    }

    public class XtraTabControl : TabControl
    {
        /// <summary>
        /// The header font, when UseFont is set, becomes the Font of the whole TabControl, which
        /// WinForms also passes on to page controls that set no font of their own. In DevExpress
        /// the header appearance styles only the tab headers. PageClient is never applied here.
        /// </summary>
        public XtraTabControl() { AppearancePage.Header.Changed += () => { if (AppearancePage.Header.Options.UseFont) Font = AppearancePage.Header.Font; }; }
        public PageAppearance AppearancePage { get; } = new PageAppearance();
    }
}
