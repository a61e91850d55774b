// Stand-in for DevExpress WinForms (DevExpress.XtraEditors.Repository, .Controls, .Mask):
// the "Properties" objects of the editors and the editor buttons. Each repository item keeps the
// settings the project's code sets and hands them to the Windows Forms control that owns it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Ellipsis, Close, Right, Left, Up, Down, OK, Plus, Minus, Undo, Redo, Delete, Search, Clear, Separator, Glyph, Combo, SpinUp, SpinDown, SpinRight, SpinLeft, DropDown }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum PictureSizeMode { Clip, Stretch, Zoom, Squeeze, StretchHorizontal, StretchVertical }

    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    /// <summary>Items of a combo box editor; the owning ComboBox is refreshed on each change.</summary>
    public class ComboBoxItemCollection : Collection<object>
    {
        internal event Action Changed;
        public void AddRange(object[] items) { foreach (var i in items) base.Add(i); }
        public void AddRange(System.Collections.ICollection items) { foreach (var i in items) base.Add(i); }
        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); Fire(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Fire(); }
        protected override void SetItem(int index, object item) { base.SetItem(index, item); Fire(); }
        protected override void ClearItems() { base.ClearItems(); Fire(); }
        void Fire() { var c = Changed; if (c != null) c(); }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom }
    public class MaskProperties
    {
        public string EditMask { get; set; } = "";
        public MaskType MaskType { get; set; }
        public bool UseMaskAsDisplayFormat { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor, shared by a stand-alone editor and a grid column.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        internal event Action Changed;
        bool readOnly;
        public RepositoryItem()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += Fire;
        }
        public AppearanceObject Appearance { get; private set; }
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; Fire(); } }
        public bool AutoHeight { get; set; } = true;
        public string Name { get; set; }
        public void BeginInit() { }
        public void EndInit() { Fire(); }
        internal void Fire() { var c = Changed; if (c != null) c(); }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        int maxLength;
        public int MaxLength { get { return maxLength; } set { maxLength = value; Fire(); } }
        public DevExpress.XtraEditors.Mask.MaskProperties Mask { get; } = new DevExpress.XtraEditors.Mask.MaskProperties();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        public string NullText { get; set; } = "";
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get; set; }
        public event ButtonPressedEventHandler ButtonClick;
        /// <summary>Raises ButtonClick, as pressing one of the editor's buttons does.</summary>
        public void PerformClick(object sender, EditorButton button)
        {
            var h = ButtonClick;
            if (h != null) h(sender, new ButtonPressedEventArgs(button ?? (Buttons.Count > 0 ? Buttons[0] : new EditorButton())));
        }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public RepositoryItemComboBox() { Items.Changed += Fire; }
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public bool Sorted { get; set; }
    }

    public class RepositoryItemMRUEdit : RepositoryItemComboBox { }
    public class RepositoryItemCalcEdit : RepositoryItemButtonEdit { }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        /// <summary>
        /// MinValue and MaxValue are only stored and, unlike ReadOnly or MaxLength, raise no
        /// Changed when set. In DevExpress, leaving both at 0 means the value has no range limit,
        /// and changing either updates the editor.
        /// </summary>
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public bool IsFloatValue { get; set; } = true;
    }

    public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
    {
        public object DataSource { get; set; }
        public string DisplayMember { get; set; } = "";
        public string ValueMember { get; set; } = "";
    }

    public class RepositoryItemImageEdit : RepositoryItemButtonEdit { }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public string Caption { get; set; } = "";
    }

    public class RepositoryItemToggleSwitch : RepositoryItem
    {
        string onText = "On", offText = "Off";
        public string OnText { get { return onText; } set { onText = value; Fire(); } }
        public string OffText { get { return offText; } set { offText = value; Fire(); } }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        PictureSizeMode sizeMode;
        public PictureSizeMode SizeMode { get { return sizeMode; } set { sizeMode = value; Fire(); } }
        public bool ShowMenu { get; set; } = true;
    }
}
