/*
 * Sets up translation by registering each translator with the i18n library under the keys of the
 * control types it handles. Forms use the key "form", while the others use full type names from
 * typeof. One translator can serve several types, as ButtonTranslator does for four button
 * classes. Before registering, the DevExpress default font is switched to the override family when
 * one is configured.
 */
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraLayout;
using DevExpress.XtraTab;
using i18n;
using System;
using System.Drawing;
using System.Windows.Forms;
using dortarel.Gui;

namespace dortarel.i18ntranslators
{
    public class RegUtil
    {
        public static void regAll()
        {
            // The first hasOverride call already sets this same 8.5pt default inside
            // getOverrideFont, so this line assigns the same value again.
            if (FontHandler.hasOverride())
                DevExpress.Utils.AppearanceObject.DefaultFont = new Font(FontHandler.getOverrideFont(), 8.5f);
            // The "form" key is a plain string, unlike the type-name keys below.
            i18n.i18n.register(new ControlTranslator(), new String[] { "form" });
            i18n.i18n.register(new ButtonTranslator(), new String[] { typeof(SefButton).FullName, typeof(SimpleButton).FullName, typeof(SefStateButton).FullName, typeof(CheckButton).FullName });
            i18n.i18n.register(new LabelTranslator(), new String[] { typeof(Label).FullName });
            i18n.i18n.register(new LabelControlTranslator(), new String[] { typeof(LabelControl).FullName });
            i18n.i18n.register(new ContextMenuTranslator(), new String[] { typeof(ContextMenuStrip).FullName });
            i18n.i18n.register(new GroupControlTranslator(), new String[] { typeof(GroupControl).FullName });
            i18n.i18n.register(new LayoutControlTranslator(), new String[] { typeof(LayoutControl).FullName });
            i18n.i18n.register(new RibbonControllerTranslator(), new String[] { typeof(DevExpress.XtraBars.Ribbon.RibbonControl).FullName });
            i18n.i18n.register(new GridControlTranslator(), new String[] {typeof(GridControl).FullName });
            i18n.i18n.register(new CheckEditTranslator(), new String[] {typeof(CheckEdit).FullName });
            // Bar item captions are reached through their dock controls, and
            // BarDockControlTranslator limits this to once per manager.
            i18n.i18n.register(new BarDockControlTranslator(), new String[] { typeof(DevExpress.XtraBars.BarDockControl).FullName });
            i18n.i18n.register(new XtraTabControlTranslator(), new String[] { typeof(XtraTabControl).FullName });
        }
    }
}
