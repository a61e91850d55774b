// Stand-in for DevExpress WinForms (DevExpress.XtraEditors): each editor is built on the
// matching Windows Forms control (TextEdit on TextBox, ComboBoxEdit on ComboBox, CheckEdit and
// ToggleSwitch on CheckBox, SimpleButton on Button, LabelControl on Label, PanelControl on Panel,
// PictureEdit on PictureBox, XtraForm on Form, XtraUserControl on UserControl), with the
// DevExpress members the project calls: Properties, EditValue, Appearance, Value, ErrorText ...
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel();
    }

    public class XtraUserControl : UserControl
    {
        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel();
    }

    static class EditorHelper
    {
        internal static HorizontalAlignment ToHorizontal(HorzAlignment h)
        {
            return h == HorzAlignment.Far ? HorizontalAlignment.Right : h == HorzAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        }

        internal static decimal ParseDecimal(string text)
        {
            decimal d;
            if (string.IsNullOrWhiteSpace(text)) return 0;
            var s = text.Trim();
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return d;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            return 0;
        }
    }

    /// <summary>A text editor on a TextBox. EditValue is the text.</summary>
    public class TextEdit : TextBox
    {
        RepositoryItemTextEdit properties;
        string errorText = "";
        Color normalBack = Color.Empty;

        public TextEdit() { SetProperties(CreateProperties()); }

        internal virtual RepositoryItemTextEdit CreateProperties() { return new RepositoryItemTextEdit(); }
        internal void SetProperties(RepositoryItemTextEdit p)
        {
            properties = p;
            p.Changed += ApplyProperties;
            ApplyProperties();
        }

        public RepositoryItemTextEdit Properties { get { return properties; } }
        /// <summary>
        /// Only stored here. In DevExpress a StyleController supplies the editor's appearance, but
        /// this stub never reads it.
        /// </summary>
        public object StyleController { get; set; }
        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel();

        /// <summary>
        /// The getter returns the displayed text, so an assigned int or decimal comes back as a
        /// string and null comes back as an empty string. DevExpress keeps the assigned object as
        /// the EditValue.
        /// </summary>
        public virtual object EditValue
        {
            get { return Text; }
            set { Text = value == null || value == DBNull.Value ? "" : FormatValue(value); }
        }

        internal virtual string FormatValue(object value)
        {
            return properties.DisplayFormat.FormatType != FormatType.None ? properties.DisplayFormat.Format(value) : Convert.ToString(value);
        }

        public event EventHandler EditValueChanged;
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            var h = EditValueChanged;
            if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>An error text tints the editor until the text changes.</summary>
        public string ErrorText
        {
            get { return errorText; }
            // DevExpress shows a non-empty ErrorText as an error icon, with the text as its
            // tooltip. This stub only tints the back colour, and restores the saved colour when an
            // empty or null text is set.
            set
            {
                errorText = value ?? "";
                if (errorText.Length > 0) { if (normalBack.IsEmpty) normalBack = BackColor; BackColor = Color.MistyRose; }
                else if (!normalBack.IsEmpty) { BackColor = normalBack; normalBack = Color.Empty; }
            }
        }

        protected virtual void ApplyProperties()
        {
            var p = properties;
            p.Appearance.ApplyTo(this);
            if (p.Appearance.Options.UseTextOptions || p.Appearance.TextOptions.HAlignment != HorzAlignment.Default)
                TextAlign = EditorHelper.ToHorizontal(p.Appearance.TextOptions.HAlignment);
            ReadOnly = p.ReadOnly;
            if (p.MaxLength > 0) MaxLength = p.MaxLength;
        }
    }

    public class ButtonEdit : TextEdit
    {
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemButtonEdit(); }
        public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }
    }

    /// <summary>A numeric editor; Value is the text read as a number.</summary>
    public class CalcEdit : TextEdit
    {
        public CalcEdit() { TextAlign = HorizontalAlignment.Right; }
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemCalcEdit(); }
        public new RepositoryItemCalcEdit Properties { get { return (RepositoryItemCalcEdit)base.Properties; } }
        public decimal Value
        {
            get { return EditorHelper.ParseDecimal(Text); }
            set { EditValue = value; }
        }
    }

    public class SpinEdit : TextEdit
    {
        public SpinEdit() { TextAlign = HorizontalAlignment.Right; }
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemSpinEdit(); }
        public new RepositoryItemSpinEdit Properties { get { return (RepositoryItemSpinEdit)base.Properties; } }
        public decimal Value
        {
            get { return EditorHelper.ParseDecimal(Text); }
            set { EditValue = value; }
        }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() { Multiline = true; ScrollBars = ScrollBars.Vertical; WordWrap = true; }
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemMemoEdit(); }
        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }
    }

    /// <summary>A combo box editor on a ComboBox; Properties.Items are its items and the text can
    /// be typed.</summary>
    public class ComboBoxEdit : ComboBox
    {
        RepositoryItemComboBox properties;
        string errorText = "";
        Color normalBack = Color.Empty;

        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
            properties = CreateProperties();
            properties.Changed += ApplyProperties;
            properties.Items.Changed += SyncItems;
        }

        internal virtual RepositoryItemComboBox CreateProperties() { return new RepositoryItemComboBox(); }
        public RepositoryItemComboBox Properties { get { return properties; } }
        public object StyleController { get; set; }

        public object EditValue
        {
            get { return SelectedItem ?? Text; }
            set { Text = value == null || value == DBNull.Value ? "" : Convert.ToString(value); }
        }

        public event EventHandler EditValueChanged;
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            var h = EditValueChanged;
            if (h != null) h(this, EventArgs.Empty);
        }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value ?? "";
                if (errorText.Length > 0) { if (normalBack.IsEmpty) normalBack = BackColor; BackColor = Color.MistyRose; }
                else if (!normalBack.IsEmpty) { BackColor = normalBack; normalBack = Color.Empty; }
            }
        }

        void SyncItems()
        {
            var text = Text;
            BeginUpdate();
            Items.Clear();
            foreach (var i in properties.Items) Items.Add(i);
            EndUpdate();
            Text = text;
        }

        void ApplyProperties()
        {
            properties.Appearance.ApplyTo(this);
            if (properties.Sorted != Sorted) Sorted = properties.Sorted;
        }
    }

    /// <summary>A combo box that remembers the texts entered in it (added to Properties.Items
    /// when the editor is left).</summary>
    public class MRUEdit : ComboBoxEdit
    {
        internal override RepositoryItemComboBox CreateProperties() { return new RepositoryItemMRUEdit(); }
        public new RepositoryItemMRUEdit Properties { get { return (RepositoryItemMRUEdit)base.Properties; } }
        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            var t = Text;
            if (!string.IsNullOrEmpty(t) && Properties.Items.IndexOf(t) < 0) Properties.Items.Add(t);
        }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties.Changed += () => { if (!string.IsNullOrEmpty(Properties.Caption)) Text = Properties.Caption; AutoCheck = !Properties.ReadOnly; };
        }
        public RepositoryItemCheckEdit Properties { get; } = new RepositoryItemCheckEdit();
        public object StyleController { get; set; }
        public object EditValue { get { return Checked; } set { Checked = ToBool(value); } }
        internal static bool ToBool(object value)
        {
            if (value == null || value == DBNull.Value) return false;
            if (value is bool) return (bool)value;
            var s = value.ToString();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>An on/off switch on a CheckBox drawn as a button; its text is OnText or OffText.</summary>
    public class ToggleSwitch : CheckBox
    {
        public ToggleSwitch()
        {
            Properties.Changed += Refresh2;
            Refresh2();
        }
        public RepositoryItemToggleSwitch Properties { get; } = new RepositoryItemToggleSwitch();
        public object StyleController { get; set; }
        public bool IsOn { get { return Checked; } set { Checked = value; } }
        public object EditValue { get { return Checked; } set { Checked = CheckEdit.ToBool(value); } }
        protected override void OnCheckedChanged(EventArgs e) { base.OnCheckedChanged(e); Refresh2(); }
        void Refresh2()
        {
            Text = Checked ? Properties.OnText : Properties.OffText;
            AutoCheck = !Properties.ReadOnly;
        }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            Appearance.Changed += () =>
            {
                Appearance.ApplyTo(this);
                TextAlign = AppearanceObject.ToContentAlignment(Appearance.TextOptions, ContentAlignment.MiddleLeft);
            };
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public object StyleController { get; set; }
    }

    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            Appearance.Changed += () =>
            {
                if (Appearance.Options.UseFont) Font = Appearance.Font;
                if (Appearance.Options.UseForeColor) ForeColor = Appearance.ForeColor; else ResetForeColor();
                if (Appearance.Options.UseBackColor) BackColor = Appearance.BackColor; else ResetBackColor();
                TextAlign = AppearanceObject.ToContentAlignment(Appearance.TextOptions, ContentAlignment.MiddleCenter);
            };
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public object StyleController { get; set; }
        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel();
    }

    public class CheckButton : SimpleButton
    {
        bool isChecked;
        public bool Checked { get { return isChecked; } set { isChecked = value; FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard; } }
        protected override void OnClick(EventArgs e) { Checked = !Checked; base.OnClick(e); }
    }

    public class PanelControl : Panel, System.ComponentModel.ISupportInitialize
    {
        public PanelControl() { BorderStyle = BorderStyle.FixedSingle; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupControl : GroupBox
    {
        public GroupControl() { AppearanceCaption.Changed += () => { if (AppearanceCaption.Options.UseFont) Font = AppearanceCaption.Font; }; }
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
    }

    /// <summary>An image editor on a PictureBox; EditValue is the image (or its bytes).</summary>
    public class PictureEdit : PictureBox
    {
        public PictureEdit()
        {
            BorderStyle = BorderStyle.FixedSingle;
            SizeMode = PictureBoxSizeMode.Zoom;
            Properties.Changed += () =>
            {
                switch (Properties.SizeMode)
                {
                    case PictureSizeMode.Clip: SizeMode = PictureBoxSizeMode.Normal; break;
                    case PictureSizeMode.Stretch: SizeMode = PictureBoxSizeMode.StretchImage; break;
                    default: SizeMode = PictureBoxSizeMode.Zoom; break;
                }
            };
        }
        public RepositoryItemPictureEdit Properties { get; } = new RepositoryItemPictureEdit();
        public object StyleController { get; set; }
        public object EditValue
        {
            // Returns the Image even when a byte array was assigned. DevExpress returns the byte
            // array it was given.
            get { return Image; }
            set
            {
                var bytes = value as byte[];
                if (bytes != null && bytes.Length > 0)
                    Image = Image.FromStream(new System.IO.MemoryStream(bytes));
                else
                    Image = value as Image;
            }
        }
        public event EventHandler EditValueChanged;
        public new Image Image
        {
            get { return base.Image; }
            set { base.Image = value; var h = EditValueChanged; if (h != null) h(this, EventArgs.Empty); }
        }
    }
}
