// Stand-in for DevExpress WinForms (DevExpress.Utils, DevExpress.Data, DevExpress.LookAndFeel):
// the appearance objects, alignments and enums that the project's forms set. DevExpress is a
// commercial UI library that runs nowhere here; these types only carry the settings that the
// stand-in controls (built on Windows Forms controls) apply to themselves.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum DefaultBoolean { True, False, Default }
    public enum FormatType { None, Numeric, DateTime, Custom }
    public enum Locations { Default, Left, Top, Right, Bottom }

    public class AppearanceOptions
    {
        internal Action Changed;
        bool useFont, useForeColor, useBackColor, useBorderColor, useTextOptions;
        public bool UseFont { get { return useFont; } set { useFont = value; Fire(); } }
        public bool UseForeColor { get { return useForeColor; } set { useForeColor = value; Fire(); } }
        public bool UseBackColor { get { return useBackColor; } set { useBackColor = value; Fire(); } }
        public bool UseBorderColor { get { return useBorderColor; } set { useBorderColor = value; Fire(); } }
        public bool UseTextOptions { get { return useTextOptions; } set { useTextOptions = value; Fire(); } }
        void Fire() { if (Changed != null) Changed(); }
    }

    public class TextOptions
    {
        internal Action Changed;
        HorzAlignment h; VertAlignment v;
        public HorzAlignment HAlignment { get { return h; } set { h = value; if (Changed != null) Changed(); } }
        public VertAlignment VAlignment { get { return v; } set { v = value; if (Changed != null) Changed(); } }
    }

    /// <summary>Font and colours of one part of a control. Setting a value marks it as used,
    /// as DevExpress does, and tells the owning control to apply it.</summary>
    public class AppearanceObject
    {
        public static Font DefaultFont { get; set; } = new Font("Tahoma", 8.25f);

        internal event Action Changed;
        Font font; Color foreColor = Color.Empty, backColor = Color.Empty, backColor2 = Color.Empty, borderColor = Color.Empty;

        public AppearanceObject()
        {
            Options = new AppearanceOptions { Changed = Fire };
            TextOptions = new TextOptions { Changed = Fire };
        }

        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }
        public Font Font { get { return font ?? DefaultFont; } set { font = value; Options.UseFont = value != null; } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; Options.UseForeColor = !value.IsEmpty; } }
        public Color BackColor { get { return backColor; } set { backColor = value; Options.UseBackColor = !value.IsEmpty; } }
        public Color BackColor2 { get { return backColor2; } set { backColor2 = value; Fire(); } }
        public Color BorderColor { get { return borderColor; } set { borderColor = value; Options.UseBorderColor = !value.IsEmpty; } }

        void Fire() { var c = Changed; if (c != null) c(); }

        internal static System.Drawing.ContentAlignment ToContentAlignment(TextOptions t, System.Drawing.ContentAlignment dflt)
        {
            if (t.HAlignment == HorzAlignment.Default && t.VAlignment == VertAlignment.Default) return dflt;
            int col = t.HAlignment == HorzAlignment.Near ? 0 : t.HAlignment == HorzAlignment.Far ? 2 : 1;
            int row = t.VAlignment == VertAlignment.Top ? 0 : t.VAlignment == VertAlignment.Bottom ? 2 : 1;
            return (System.Drawing.ContentAlignment)(1 << (row * 4 + col));
        }

        /// <summary>Puts the used values on a Windows Forms control.</summary>
        internal void ApplyTo(System.Windows.Forms.Control c)
        {
            if (Options.UseFont && font != null) c.Font = font;
            if (Options.UseForeColor && !foreColor.IsEmpty) c.ForeColor = foreColor;
            if (Options.UseBackColor && !backColor.IsEmpty) c.BackColor = backColor;
        }
    }

    /// <summary>Display format of an editor or grid column (FormatString used with
    /// string.Format or ToString).</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";

        internal string Format(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            if (string.IsNullOrEmpty(FormatString)) return Convert.ToString(value);
            if (FormatString.Contains("{0")) return string.Format(FormatString, value);
            var f = value as IFormattable;
            return f != null ? f.ToString(FormatString, null) : value.ToString();
        }
    }
}

namespace DevExpress.Data
{
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public bool UseDefaultLookAndFeel { get; set; } = true;
        public void SetDefaultStyle() { UseDefaultLookAndFeel = true; }
    }
}
