/*
 * Builds the TeraPOS tab: a grid bound to the scale definitions, a group combo that fills a
 * checkable product list, a log box and two buttons. Changing the group reloads the list, checking
 * each product that WeighingModel marks as weighed. Checking or unchecking an item toggles that
 * mark, and teraFilling blocks the toggle during a reload. "Terazileri Kaydet" saves the grid's
 * table; "Terazilere Gönder" sends the highlighted products (not the checked ones) by name and
 * writes progress into the log box through TextLog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using dortarel.Model;
using dortarel.Weighing.terapos;

namespace lordetra.Gui
{
    /// <summary>
    /// The TeraPOS page of the settings (Feature.TeraPos): the scales (TeraPosDefs: Name, IpAddress,
    /// Port), and the products of a group; a checked product is sold by weight (WeighingModel),
    /// the selected ones are sent to the scales (TeraPosUtil.sendProducts).
    /// </summary>
    public partial class SettingsView
    {
        private DataGridView teraPosGrid;
        private ListView teraProductList;
        private TextBox teraLogText;
        private bool teraFilling;

        private TabPage teraPosPage()
        {
            TabPage page = new TabPage("TeraPOS");
            teraPosGrid = new DataGridView { Dock = DockStyle.Top, Height = 130, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            teraPosGrid.DataError += (s, e) => { e.ThrowException = false; };
            teraPosGrid.DataSource = TeraPosUtil.getTeraPosDefs();
            ComboBox groupCombo = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            teraProductList = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.List, CheckBoxes = true, MultiSelect = true, HideSelection = false };
            teraLogText = new TextBox { Dock = DockStyle.Bottom, Height = 80, Multiline = true, ScrollBars = ScrollBars.Vertical, ReadOnly = true };
            teraPosModel tera = new teraPosModel();
            groupCombo.Items.AddRange(tera.GetProductGroup().Select(g => (object)g.ProductGroup).ToArray());
            groupCombo.SelectedIndexChanged += (s, e) =>
            {
                teraFilling = true;
                teraProductList.Items.Clear();
                foreach (teraPosModel.teraProduct p in tera.GetProductList(groupCombo.Text, false))
                    teraProductList.Items.Add(new ListViewItem(p.ProductName) { Checked = WeighingModel.getInstance().isWeighing(p.ProductName) });
                teraFilling = false;
            };
            // The call toggles rather than sets, so the list and WeighingModel stay in step only
            // while each real check change passes through here exactly once.
            teraProductList.ItemChecked += (s, e) => { if (!teraFilling) WeighingModel.getInstance().toggleWeighing(e.Item.Text); };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 70 };
            TableSelectionView.addButton(buttons, "Terazileri Kaydet", (s, e) => TeraPosUtil.saveTeraPosDef((DataTable)teraPosGrid.DataSource));
            TableSelectionView.addButton(buttons, "Terazilere Gönder", (s, e) =>
            {
                // Only the product name is filled in each teraProduct, and the list comes from the
                // highlighted items, which are separate from the checkboxes.
                List<teraPosModel.teraProduct> secilen = teraProductList.SelectedItems.Cast<ListViewItem>().Select(i => new teraPosModel.teraProduct { ProductName = i.Text }).ToList();
                // Nothing is sent when no item is highlighted.
                if (secilen.Count > 0) TeraPosUtil.sendProducts(new TextLog(teraLogText), secilen);
            });
            // The Fill list is added first so it takes the space the later docked controls leave.
            // Of the two top controls the grid sits above the combo, and the log box sits below
            // the buttons.
            page.Controls.Add(teraProductList);
            page.Controls.Add(groupCombo);
            page.Controls.Add(teraPosGrid);
            page.Controls.Add(buttons);
            page.Controls.Add(teraLogText);
            return page;
        }

        /// <summary>
        /// Adapts the log box to ILogOutput, so sendProducts writes one CRLF-terminated line per
        /// log call.
        /// </summary>
        private class TextLog : lordetra.Log.ILogOutput
        {
            private readonly TextBox text;

            public TextLog(TextBox text)
            {
                this.text = text;
            }

            public void log(string p)
            {
                text.AppendText(p + "\r\n");
            }
        }
    }
}
