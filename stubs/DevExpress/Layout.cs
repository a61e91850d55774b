// Stand-in for DevExpress WinForms (DevExpress.XtraLayout and DevExpress.XtraLayout.Utils):
// LayoutControl is a Panel whose controls keep the positions the designer gives them; each
// LayoutControlItem shows or hides its control (Visibility, ContentVisible, HideToCustomization,
// RestoreFromCustomization, HiddenItems) and draws its caption as a Label beside (or above) the
// control. Groups with a visible caption get a frame; a TabbedControlGroup shows the items of its
// selected page, with a strip of page buttons above them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }
}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }

    public class OptionsCustomizationForm
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    public class BaseLayoutItem : Component, ISupportInitialize
    {
        LayoutVisibility visibility = LayoutVisibility.Always;
        string text = "";
        bool textVisible = true;
        internal bool hidden;
        internal LayoutControl directOwner;
        Size size;

        public BaseLayoutItem()
        {
            AppearanceItemCaption.Changed += Changed;
        }

        public string Name { get; set; }
        public string Text { get { return text; } set { text = value ?? ""; Changed(); } }
        public bool TextVisible { get { return textVisible; } set { textVisible = value; Changed(); } }
        public string CustomizationFormText { get; set; }
        /// <summary>
        /// The layout in this stub does not place any control from an item's Location. The
        /// DevExpress layout does: it positions each item's control from the item's location and
        /// size.
        /// </summary>
        public Point Location { get; set; }
        public virtual Size Size { get { return size; } set { size = value; } }
        public int Height { get { return Size.Height; } set { Size = new Size(Size.Width, value); } }
        public int Width { get { return Size.Width; } set { Size = new Size(value, Size.Height); } }
        /// <summary>
        /// MinSize, MaxSize and SizeConstraintsType are only stored here and are never applied. In
        /// DevExpress they constrain the item's size when SizeConstraintsType is Custom.
        /// </summary>
        public Size MinSize { get; set; }
        public Size MaxSize { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Size TextSize { get; set; }
        public Locations TextLocation { get; set; }
        public bool AllowHotTrack { get; set; } = true;
        public AppearanceObject AppearanceItemCaption { get; } = new AppearanceObject();
        public LayoutVisibility Visibility { get { return visibility; } set { visibility = value; Changed(); } }
        public LayoutControlGroup Parent { get; internal set; }
        public bool IsHidden { get { return hidden; } }

        public LayoutControl Owner
        {
            get
            {
                if (directOwner != null) return directOwner;
                return Parent != null ? Parent.Owner : null;
            }
        }

        /// <summary>Shown at run time: not hidden to customization and not Never.</summary>
        internal bool IsShown
        {
            get
            {
                if (hidden || visibility == LayoutVisibility.Never || visibility == LayoutVisibility.OnlyInCustomization) return false;
                return Parent == null || Parent.IsShown && Parent.ShowsChild(this);
            }
        }

        public void HideToCustomization() { hidden = true; Changed(); }
        public void RestoreFromCustomization() { hidden = false; Changed(); }

        public void BeginInit() { }
        public void EndInit() { Changed(); }

        protected void Changed()
        {
            var o = Owner;
            if (o != null) o.ApplyLayout();
        }

        internal virtual IEnumerable<BaseLayoutItem> SelfAndDescendants() { yield return this; }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
        public EmptySpaceItem() { TextVisible = false; }
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        Control control;
        bool contentVisible = true;

        public Control Control
        {
            get { return control; }
            set { control = value; Changed(); }
        }

        public bool ContentVisible { get { return contentVisible; } set { contentVisible = value; Changed(); } }

        /// <summary>Resizing the item resizes its control by the same amount.</summary>
        public override Size Size
        {
            get { return base.Size; }
            set
            {
                var old = base.Size;
                base.Size = value;
                // The DevExpress layout fits the control to the item's area, less its caption.
                // This stub only shifts the control's size by the change in item size, keeping at
                // least 10 pixels each way. It does so only once the owning LayoutControl has been
                // created and the old size was non-zero. So the first sizes set while the designer
                // code runs leave the control as placed. For example, growing an item from 100x20
                // to 150x20 widens an 80-pixel control to 130.
                if (control != null && old.Height > 0 && old.Width > 0 && Owner != null && Owner.created)
                    control.Size = new Size(Math.Max(10, control.Width + value.Width - old.Width), Math.Max(10, control.Height + value.Height - old.Height));
            }
        }
    }

    public class LayoutGroupItemCollection : Collection<BaseLayoutItem>
    {
        readonly LayoutControlGroup group;
        internal LayoutGroupItemCollection(LayoutControlGroup group) { this.group = group; }
        public void AddRange(BaseLayoutItem[] items) { foreach (var i in items) Add(i); }
        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            item.Parent = group;
            base.InsertItem(index, item);
        }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public LayoutControlGroup() { Items = new LayoutGroupItemCollection(this); }
        public LayoutGroupItemCollection Items { get; private set; }
        public bool GroupBordersVisible { get; set; } = true;
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public AppearanceObject AppearanceGroup { get; } = new AppearanceObject();
        public BaseLayoutItem AddItem(BaseLayoutItem item) { Items.Add(item); return item; }
        internal virtual bool ShowsChild(BaseLayoutItem child) { return true; }
        internal override IEnumerable<BaseLayoutItem> SelfAndDescendants()
        {
            yield return this;
            foreach (var i in Items)
                foreach (var d in i.SelfAndDescendants()) yield return d;
        }
    }

    public class TabbedControlGroup : LayoutControlGroup
    {
        int selected;
        public TabbedControlGroup() { TabPages = new LayoutGroupItemCollection(this); }
        public new LayoutGroupItemCollection TabPages { get; private set; }
        public int SelectedTabPageIndex
        {
            get { return selected; }
            set { selected = value; Changed(); }
        }
        public LayoutControlGroup SelectedTabPage
        {
            get { return selected >= 0 && selected < TabPages.Count ? TabPages[selected] as LayoutControlGroup : null; }
            set { int i = TabPages.IndexOf(value); if (i >= 0) SelectedTabPageIndex = i; }
        }
        internal override bool ShowsChild(BaseLayoutItem child)
        {
            int i = TabPages.IndexOf(child);
            return i < 0 || i == selected;
        }
        internal override IEnumerable<BaseLayoutItem> SelfAndDescendants()
        {
            yield return this;
            foreach (var p in TabPages)
                foreach (var d in p.SelfAndDescendants()) yield return d;
        }
    }

    public class LayoutItemCollection : Collection<BaseLayoutItem>
    {
        public void AddRange(BaseLayoutItem[] items) { foreach (var i in items) Add(i); }
    }

    /// <summary>The layout: a scrolling Panel holding the controls at their designer positions.</summary>
    public class LayoutControl : Panel, ISupportInitialize
    {
        LayoutControlGroup root;
        internal bool created;
        bool applying;
        readonly Dictionary<BaseLayoutItem, Label> captions = new Dictionary<BaseLayoutItem, Label>();
        readonly Dictionary<TabbedControlGroup, ToolStrip> tabStrips = new Dictionary<TabbedControlGroup, ToolStrip>();

        public LayoutControl()
        {
            AutoScroll = true;
            HiddenItems = new LayoutItemCollection();
        }

        public LayoutControlGroup Root
        {
            get { return root; }
            set { root = value; if (value != null) value.directOwner = this; ApplyLayout(); }
        }

        /// <summary>Every item of the layout, the hidden ones included.</summary>
        public ReadOnlyCollection<BaseLayoutItem> Items
        {
            get
            {
                var list = root != null ? root.SelfAndDescendants().ToList() : new List<BaseLayoutItem>();
                foreach (var h in HiddenItems) if (!list.Contains(h)) list.Add(h);
                return list.AsReadOnly();
            }
        }

        public LayoutItemCollection HiddenItems { get; private set; }
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();

        public void BeginInit() { }
        public void EndInit()
        {
            foreach (var h in HiddenItems) { h.hidden = true; h.directOwner = this; }
            ApplyLayout();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            created = true;
            ApplyLayout();
        }

        /// <summary>Shows or hides each item's control and caption as its visibility says.</summary>
        internal void ApplyLayout()
        {
            if (applying) return;
            applying = true;
            try
            {
                foreach (var item in Items)
                {
                    var lci = item as LayoutControlItem;
                    if (lci != null && lci.Control != null) ApplyItem(lci);
                    var tabs = item as TabbedControlGroup;
                    if (tabs != null) ApplyTabs(tabs);
                }
                Invalidate();
            }
            finally { applying = false; }
        }

        void ApplyItem(LayoutControlItem item)
        {
            var c = item.Control;
            bool shown = item.IsShown;
            c.Visible = shown && item.ContentVisible;
            Label label;
            captions.TryGetValue(item, out label);
            bool wantsCaption = item.TextVisible && !string.IsNullOrEmpty(item.Text);
            if (!wantsCaption)
            {
                if (label != null) label.Visible = false;
                return;
            }
            if (label == null)
            {
                label = new Label { AutoSize = false, BackColor = Color.Transparent };
                captions[item] = label;
                Controls.Add(label);
            }
            label.Text = item.Text;
            label.Font = item.AppearanceItemCaption.Options.UseFont ? item.AppearanceItemCaption.Font : Font;
            var measured = TextRenderer.MeasureText(item.Text, label.Font);
            // DevExpress sizes the caption area from TextSize together with its text alignment
            // settings. This stub takes the larger of TextSize.Width and the measured text width,
            // so a caption is never cut short.
            int w = item.TextSize.Width > 0 ? Math.Max(item.TextSize.Width, measured.Width) : measured.Width;
            int h = measured.Height;
            if (item.TextLocation == Locations.Top)
            {
                label.TextAlign = ContentAlignment.BottomLeft;
                label.SetBounds(c.Left, Math.Max(0, c.Top - h - 2), Math.Max(w, c.Width), h);
            }
            else
            {
                label.TextAlign = ContentAlignment.MiddleLeft;
                label.SetBounds(Math.Max(0, c.Left - w - 5), c.Top + Math.Max(0, Math.Min(c.Height, 30) - h) / 2, w, h);
            }
            label.Visible = shown;
        }

        void ApplyTabs(TabbedControlGroup tabs)
        {
            ToolStrip strip;
            if (!tabStrips.TryGetValue(tabs, out strip))
            {
                strip = new ToolStrip { Dock = DockStyle.None, GripStyle = ToolStripGripStyle.Hidden, AutoSize = true, RenderMode = ToolStripRenderMode.System };
                tabStrips[tabs] = strip;
                Controls.Add(strip);
            }
            strip.Items.Clear();
            for (int i = 0; i < tabs.TabPages.Count; i++)
            {
                int index = i;
                var b = new ToolStripButton(tabs.TabPages[i].Text) { Checked = i == tabs.SelectedTabPageIndex, CheckOnClick = false };
                b.Click += (s, e) => tabs.SelectedTabPageIndex = index;
                strip.Items.Add(b);
            }
            var page = tabs.SelectedTabPage;
            var controls = page == null ? new List<Control>() : page.SelfAndDescendants().OfType<LayoutControlItem>().Where(x => x.Control != null).Select(x => x.Control).ToList();
            int top = controls.Count > 0 ? controls.Min(x => x.Top) : 0;
            int left = controls.Count > 0 ? controls.Min(x => x.Left) : 0;
            var firstCaption = page == null ? null : page.SelfAndDescendants().OfType<LayoutControlItem>().Where(x => captions.ContainsKey(x) && captions[x].Visible).Select(x => captions[x]).ToList();
            if (firstCaption != null && firstCaption.Count > 0) { top = Math.Min(top, firstCaption.Min(l => l.Top)); left = Math.Min(left, firstCaption.Min(l => l.Left)); }
            strip.Location = new Point(Math.Max(0, left), Math.Max(0, top - strip.Height - 2));
            strip.Visible = tabs.IsShown;
            strip.BringToFront();
        }

        /// <summary>Groups with a visible caption get a frame around their shown controls.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (root == null) return;
            foreach (var g in Items.OfType<LayoutControlGroup>())
            {
                if (g == root || g is TabbedControlGroup || g.Parent is TabbedControlGroup || !g.GroupBordersVisible || !g.TextVisible || !g.IsShown) continue;
                var rects = g.SelfAndDescendants().OfType<LayoutControlItem>().Where(x => x.Control != null && x.Control.Visible)
                    .Select(x => captions.ContainsKey(x) && captions[x].Visible ? Rectangle.Union(x.Control.Bounds, captions[x].Bounds) : x.Control.Bounds).ToList();
                if (rects.Count == 0) continue;
                var r = rects.Aggregate(Rectangle.Union);
                r.Inflate(5, 5);
                r.Y -= 14; r.Height += 14;
                if (r.Y < 0) { r.Height += r.Y; r.Y = 0; }
                r.Offset(AutoScrollPosition);
                e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
                TextRenderer.DrawText(e.Graphics, g.Text, Font, new Point(r.X + 4, r.Y + 1), ForeColor);
            }
        }
    }
}
