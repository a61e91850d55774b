/*
 * Walks every view of a grid and handles only GridView instances, skipping other view kinds. For
 * each GridView it applies the font override to every appearance object and to each column header.
 * It also replaces every column caption with its translation.
 */
using System;
using i18n;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using dortarel.Gui;
using DevExpress.Utils;

namespace dortarel.i18ntranslators
{
    public class GridControlTranslator : ITranslator
    {
        public void translate(Object p)
        {
            GridControl gc = (GridControl)p;
            for (int i = 0; i < gc.Views.Count; i++)
            {
                BaseView view = gc.Views[i];
                if (view is GridView)
                {
                    GridView gv = (GridView)view;
                    if (FontHandler.hasOverride())
                    {

                        // Runs only when an override is set. Each appearance keeps its size and
                        // style and changes family only if it is Tahoma.
                        foreach (AppearanceObject ao in gv.Appearance)
                        {
                            ao.Font = FontHandler.getFont(ao.Font);
                        }
                    }

                    for (int j = 0; j < gv.Columns.Count; j++)
                    {
                        gv.Columns[j].Caption = i18n.i18n.t(gv.Columns[j].Caption);
                        if (FontHandler.hasOverride())
                            gv.Columns[j].AppearanceHeader.Font = FontHandler.getFont(gv.Columns[j].AppearanceHeader.Font);
                    }
                }
            }
        }
    }
}
