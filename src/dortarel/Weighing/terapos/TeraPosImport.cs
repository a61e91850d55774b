/*
 * Shows pending sale lines from a CSV file as one button per order number and turns a chosen order
 * into items on the given OrderModel. The constructor picks the file path, loads any lines left
 * from earlier, loads product names and builds the buttons. onSale appends lines from another
 * file, saves the whole list and rebuilds the buttons on the UI thread. Choosing an order by click
 * or by typing its number adds its lines to the model, removes them from the list, rewrites the
 * file and closes the form. Both paths lock the shared line list.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using i18n;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using static dortarel.Weighing.terapos.TeraPosDll;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;

namespace dortarel.Weighing.terapos
{
    public class TeraPosImport:Form,ILogOutput,ISaleConsumer
    {
        private delegate void LogMethod(string p);
        private OrderModel model;

        private delegate void FillMethod();

        private MemoEdit memoEdit1;
        private FlowLayoutPanel flowLayoutPanel1;
        private LayoutControl TeraPosImportConvertedLayout;
        private LayoutControlGroup layoutControlGroup1;
        private LayoutControlItem lcfLOWpANEL;
        private LayoutControlItem lcLog;
        private TextEdit textEdit1;
        private LayoutControlItem layoutControlItem3;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem sHOWLOGSToolStripMenuItem;
        private IContainer components = null;

        private bool isConnectionFtp()
        {
            DataTable def = TeraPosUtil.getTeraPosDefs();
            if (def.Rows.Count > 0)
            {
                foreach (DataRow dr in def.Rows)
                {
                    String name = DataService.getString(dr["Name"]);
                    String ipAdresi = DataService.getString(dr["IpAddress"]);

                    UInt32 port = (UInt32)DataService.getInt(dr["Port"], 0);

                    if (port > 0 && ipAdresi != null && ipAdresi.Length > 6)
                    {
                        if (port == 21)
                        {
                             fileName=String.Format("{0}\\Upload\\{1}\\terapossales.csv",ipAdresi,name);
                              return true;
                        }
                    }
                   
                }
            }
            return false;
        }
        /// <summary>
        /// Raw CSV lines still waiting to be accepted. The same list is written back to fileName
        /// whenever it changes.
        /// </summary>
        private List<String> lastcontent = new List<string>();


        private string fileName = DataService.getAppDir()+ "terapossales.csv";

        /// <summary>
        /// Maps an order number to its button. Each button's Tag holds the raw lines of that order.
        /// </summary>
        private Dictionary<string, SimpleButton> buttons = new Dictionary<string, SimpleButton>();
        private Dictionary<int, string> productNames = new Dictionary<int, string>();
        private Font boldFont = new System.Drawing.Font("Arial", 10F, FontStyle.Bold);
        public TeraPosImport(OrderModel model)
        {
            InitializeComponent();
            this.model = model;
             // Called for its effect on fileName, so the saved lines are read from the right
             // place.
             isConnectionFtp();
            if (File.Exists(fileName))
            {
                lastcontent .AddRange(File.ReadAllLines(fileName));
            }

            DataTable products = TeraPosUtil.getProducts(null);
            foreach (DataRow row in products.Rows)
            {
                // The casts need an int Id and a string ProductName. A repeated Id makes Add
                // throw.
                productNames.Add((int)row["Id"], (string)row["ProductName"]);
            }
         

            fillButtons();


        }

        /// <summary>
        /// The first pass makes sure every order number has a button and resets the text and line
        /// list of buttons that already exist. The second pass appends one "quantity x product" row
        /// per line, so rebuilding does not repeat rows. Lines with fewer than four fields are
        /// skipped in both passes. Example: "1001,5,a,2" and "1001,7,a,1" give one button "1001"
        /// with rows "2 x" name 5 and "1 x" name 7.
        /// </summary>
        private void fillButtons()
        {
            foreach (var s in lastcontent)
            {
                string[] ss = s.Split(',');
                if (ss.Length <= 3)
                {
                    //invalid record
                    continue;
                }
                string orderno = ss[0];
                if (!buttons.ContainsKey(orderno))
                {
                    SimpleButton sb = new SimpleButton();
                    sb.AutoSize = true;
                    sb.Text = orderno;
                    sb.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                    sb.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                    sb.Appearance.BackColor = Color.OrangeRed;
                    sb.Appearance.BackColor2 = Color.Orange;
                    sb.Appearance.ForeColor = Color.White;

                    
                    sb.Appearance.Font = boldFont;
                    
                    sb.Click += acceptBill;
                    sb.Tag = new List<string>();
                    // Setting Parent places the button in the flow panel.
                    sb.Parent = flowLayoutPanel1;
                    buttons.Add(orderno, sb);
                }
                else
                {
                    buttons[orderno].Text = orderno;
                    ((List<string>)buttons[orderno].Tag).Clear();
                }

            }

            foreach (var s in lastcontent)
            {
                string[] ss = s.Split(',');
                if (ss.Length <= 3)
                {
                    //invalid record
                    continue;
                }
                // Field 1 must be a product id that is present in productNames, or the lookup
                // throws.
                string pname =productNames[DataService.getInt(ss[1],0) ];
                SimpleButton sb = buttons[ss[0]];
                sb.Text += "\r\n" + ss[3]+" x "+pname;
                var l = (List<string>)buttons[ss[0]].Tag;
                l.Add(s);
            }

        }

        /// <summary>
        /// Under the lock, each line of the order is added to the model and one equal entry is
        /// removed from the list. The remaining lines are then saved before the form closes.
        /// </summary>
        private void acceptBill(object sender, EventArgs e)
        {
            SimpleButton sb = (SimpleButton)sender;
            var litems = (List<string>)sb.Tag;
            lock (lastcontent)
            {
                foreach (var s in litems)
                {
                    addOrder(s);
                    lastcontent.Remove(s);
                }
                File.WriteAllLines(fileName, lastcontent.ToArray());
            }
           
            Close();
        }

        /// <summary>
        /// Field 1 is the product id and field 3 is the quantity. The line is ignored unless both
        /// are positive. The quantity is set on the model before Add is called.
        /// </summary>
        private void addOrder(string s)
        {
            string[] ss = s.Split(',');
            int pid = DataService.getInt(ss[1], 0);
            decimal amount = DataService.getDecimal(ss[3], 0);
            if (amount > 0 && pid > 0)
            {
                string pname = productNames[pid];
                model.setAddingQuantity(amount);
                model.Add(0, 0, pid, -1, -1, new string[0], "", "",false,false);
            }
        }
        /// <summary>
        /// Calls from other threads are re-run on the UI thread through Invoke. Each message goes
        /// on a new line and the caret moves to the end so the newest text stays in view.
        /// </summary>
        public void log(string p)
        {
            if (InvokeRequired)
            {
                Invoke(new LogMethod(log),p);
                return;
            }

            memoEdit1.Text += "\r\n";
            memoEdit1.Text += p;
            memoEdit1.SelectionStart = memoEdit1.Text.Length - 1;
            memoEdit1.ScrollToCaret();
        }

        private void simpleButton1_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// The file name is read under the lock and the whole list is saved. fillButtons is then
        /// run on the UI thread, because it creates controls.
        /// </summary>
        public void onSale(String filename)
        {
          
         
            log("Reading :" + filename);
            lock (lastcontent)
            {
                lastcontent.AddRange(File.ReadAllLines(filename));
                File.WriteAllLines(fileName, lastcontent.ToArray());
            }
            if (InvokeRequired)
            {
             
                Invoke(new FillMethod(fillButtons));
            }
            else
            {
                fillButtons();
            }
          
        }

        /// <summary>
        /// Sales are fetched only when no port-21 definition exists. The wait cursor is reset even
        /// if the fetch throws.
        /// </summary>
        private void TeraPosImport_Shown(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
               if (!isConnectionFtp()) TeraPosUtil.getAllSales(this);
            }
            finally
            {
                Cursor.Current = Cursors.Arrow;
            }
          
        }

        /// <summary>
        /// On Enter, the typed text must match an order number exactly. That order is then accepted
        /// as if its button were clicked.
        /// </summary>
        private void textEdit1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
             
                if (buttons.ContainsKey(textEdit1.Text))
                {
                    acceptBill(buttons[textEdit1.Text], null);
                }
                else
                {
                    MsgBox.Show(i18n.i18n.t("Pusula bulunamadi!"));
                }
            }
            
        }

        /// <summary>
        /// The log item starts hidden (see InitializeComponent). This brings it back into the
        /// layout with a height of 220.
        /// </summary>
        private void sHOWLOGSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lcLog.RestoreFromCustomization();
            lcLog.Height = 220;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            memoEdit1 = new MemoEdit();
            TeraPosImportConvertedLayout = new LayoutControl();
            textEdit1 = new TextEdit();
            flowLayoutPanel1 = new FlowLayoutPanel();
            lcLog = new LayoutControlItem();
            layoutControlGroup1 = new LayoutControlGroup();
            lcfLOWpANEL = new LayoutControlItem();
            layoutControlItem3 = new LayoutControlItem();
            contextMenuStrip1 = new ContextMenuStrip(components);
            sHOWLOGSToolStripMenuItem = new ToolStripMenuItem();
            ((ISupportInitialize)memoEdit1.Properties).BeginInit();
            ((ISupportInitialize)TeraPosImportConvertedLayout).BeginInit();
            TeraPosImportConvertedLayout.SuspendLayout();
            ((ISupportInitialize)textEdit1.Properties).BeginInit();
            ((ISupportInitialize)lcLog).BeginInit();
            ((ISupportInitialize)layoutControlGroup1).BeginInit();
            ((ISupportInitialize)lcfLOWpANEL).BeginInit();
            ((ISupportInitialize)layoutControlItem3).BeginInit();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();
            // memoEdit1
            memoEdit1.Location = new Point(12, 359);
            memoEdit1.Name = "memoEdit1";
            memoEdit1.Properties.Appearance.ForeColor = Color.FromArgb(128, 128, 255);
            memoEdit1.Properties.Appearance.Options.UseForeColor = true;
            memoEdit1.Size = new Size(760, 141);
            memoEdit1.StyleController = TeraPosImportConvertedLayout;
            memoEdit1.TabIndex = 6;
            // TeraPosImportConvertedLayout
            TeraPosImportConvertedLayout.Controls.Add(textEdit1);
            TeraPosImportConvertedLayout.Controls.Add(flowLayoutPanel1);
            TeraPosImportConvertedLayout.Controls.Add(memoEdit1);
            TeraPosImportConvertedLayout.Dock = DockStyle.Fill;
            TeraPosImportConvertedLayout.HiddenItems.AddRange(new BaseLayoutItem[] { lcLog });
            TeraPosImportConvertedLayout.Location = new Point(0, 0);
            TeraPosImportConvertedLayout.Name = "TeraPosImportConvertedLayout";
            TeraPosImportConvertedLayout.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new Rectangle(472, 90, 367, 378);
            TeraPosImportConvertedLayout.Root = layoutControlGroup1;
            TeraPosImportConvertedLayout.Size = new Size(784, 512);
            TeraPosImportConvertedLayout.TabIndex = 9;
            // textEdit1
            textEdit1.Location = new Point(47, 5);
            textEdit1.Name = "textEdit1";
            textEdit1.Size = new Size(732, 20);
            textEdit1.StyleController = TeraPosImportConvertedLayout;
            textEdit1.TabIndex = 0;
            textEdit1.KeyUp += textEdit1_KeyUp;
            // flowLayoutPanel1
            flowLayoutPanel1.Location = new Point(5, 35);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new Size(774, 472);
            flowLayoutPanel1.TabIndex = 8;
            // lcLog
            lcLog.Control = memoEdit1;
            lcLog.Location = new Point(0, 347);
            lcLog.Name = "lcLog";
            lcLog.Size = new Size(764, 145);
            lcLog.TextSize = new Size(0, 0);
            lcLog.TextVisible = false;
            // layoutControlGroup1
            layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            layoutControlGroup1.GroupBordersVisible = false;
            layoutControlGroup1.Items.AddRange(new BaseLayoutItem[] { lcfLOWpANEL, layoutControlItem3 });
            layoutControlGroup1.Name = "Root";
            layoutControlGroup1.Size = new Size(784, 512);
            layoutControlGroup1.TextVisible = false;
            // lcfLOWpANEL
            lcfLOWpANEL.Control = flowLayoutPanel1;
            lcfLOWpANEL.Location = new Point(0, 30);
            lcfLOWpANEL.Name = "lcfLOWpANEL";
            lcfLOWpANEL.Size = new Size(784, 482);
            lcfLOWpANEL.TextSize = new Size(0, 0);
            lcfLOWpANEL.TextVisible = false;
            // layoutControlItem3
            layoutControlItem3.Control = textEdit1;
            layoutControlItem3.Location = new Point(0, 0);
            layoutControlItem3.Name = "layoutControlItem3";
            layoutControlItem3.Size = new Size(784, 30);
            layoutControlItem3.Text = "Barcode";
            layoutControlItem3.TextSize = new Size(39, 13);
            // contextMenuStrip1
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { sHOWLOGSToolStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(142, 26);
            // sHOWLOGSToolStripMenuItem
            sHOWLOGSToolStripMenuItem.Name = "sHOWLOGSToolStripMenuItem";
            sHOWLOGSToolStripMenuItem.Size = new Size(141, 22);
            sHOWLOGSToolStripMenuItem.Text = "SHOW LOGS";
            sHOWLOGSToolStripMenuItem.Click += sHOWLOGSToolStripMenuItem_Click;
            // TeraPosImport
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 512);
            ContextMenuStrip = contextMenuStrip1;
            Controls.Add(TeraPosImportConvertedLayout);
            Name = "TeraPosImport";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Tera POS";
            Shown += TeraPosImport_Shown;
            ((ISupportInitialize)memoEdit1.Properties).EndInit();
            ((ISupportInitialize)TeraPosImportConvertedLayout).EndInit();
            TeraPosImportConvertedLayout.ResumeLayout(false);
            ((ISupportInitialize)textEdit1.Properties).EndInit();
            ((ISupportInitialize)lcLog).EndInit();
            ((ISupportInitialize)layoutControlGroup1).EndInit();
            ((ISupportInitialize)lcfLOWpANEL).EndInit();
            ((ISupportInitialize)layoutControlItem3).EndInit();
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
