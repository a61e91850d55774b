/*
 * Provides touch-screen GUI helpers built on DevExpress controls. A toggle button recolors itself
 * on each click, and another button paints up to five short notification strings over its normal
 * rendering. GuiUtils keeps one static stack of forms: viewForm and viewForm_useclose push a form
 * when it is shown and pop it when it is hidden or closed, then showTopForm shows again whatever
 * form is now on top, dropping disposed ones first. The class also pages grids by their visible
 * row count, sets appearance colors, applies a configured background color to panels, copies a
 * grid's filtered and sorted rows into a new DataSet, and switches the screen saver on or off
 * through Win32.
 */
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using i18n;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using lordetra.Log;

namespace dortarel.Gui
{

    /// <summary>
    /// The checked state starts false and is changed only by setChecked and by clicks. Checked
    /// shows as a blue gradient with white text, and unchecked shows as white with black text.
    /// </summary>
    public class SefStateButton : DevExpress.XtraEditors.SimpleButton
    {
        bool ischecked = false;
        public SefStateButton()
        {
            setChecked(false);
        }

        protected override void OnClick(EventArgs e)
        {
            // The state flips before base.OnClick raises Click, so Click handlers already see the
            // new state.
            setChecked(!getChecked());
            base.OnClick(e);
        }

        public void setChecked(bool p)
        {
            ischecked = p;
            if (ischecked)
            {
                this.Appearance.BackColor = Color.LightBlue;
                this.Appearance.BackColor2 = Color.Blue;
                this.Appearance.ForeColor = Color.White;
            }
            else
            {
                this.Appearance.BackColor = Color.White;
                this.Appearance.BackColor2 = Color.White;
                this.Appearance.ForeColor = Color.Black;
            }
        }

        public bool getChecked()
        {
            return ischecked;
        }
    }


    /// <summary>
    /// Draws notification texts in fixed spots after the normal button painting: top-left,
    /// top-right, bottom-left, bottom-right and middle of the right edge. A null or empty string is
    /// not drawn.
    /// </summary>
    public class SefButton : DevExpress.XtraEditors.SimpleButton
    {
        /// <summary>
        /// All five texts share this brush. It is red until setNotificationColor replaces it.
        /// </summary>
        Brush notificationBrush = Brushes.Red;

        string notificationString_topLeft = null;
        string notificationString_topRight = null;
        string notificationString_bottomLeft = null;
        string notificationString_bottomRight = null;
        string notificationString_middleRight = null;

        Image buttonImage = null;

        /// <summary>
        /// Created on first use by getNotificationFont from a 10pt Tahoma base passed through
        /// FontHandler, then reused for every later paint.
        /// </summary>
        Font notificationFont;

        public int reservationId { get; set; }

        private Font getNotificationFont()
        {
            if (notificationFont == null)
            {
                notificationFont = dortarel.i18ntranslators.FontHandler.getFont(new Font("Tahoma", 10, FontStyle.Regular));
            }
            return notificationFont;
        }

        /// <summary>
        /// The base paint runs first so the texts sit on top of it. Right and bottom positions
        /// subtract the measured text size from the client size. Example: a 100x40 button with text
        /// measuring 30x16 puts bottom-right text at (70,24) and middle-right text at (70,12).
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!string.IsNullOrEmpty(notificationString_topLeft))
            {
                e.Graphics.DrawString(notificationString_topLeft, getNotificationFont(), notificationBrush, 1, 1);
            }

            if (!string.IsNullOrEmpty(notificationString_middleRight))
            {
                SizeF size = e.Graphics.MeasureString(notificationString_middleRight, getNotificationFont());
                e.Graphics.DrawString(notificationString_middleRight, getNotificationFont(), notificationBrush, this.ClientRectangle.Width - size.Width, (this.ClientRectangle.Height - size.Height) / 2);
            }

            if (!string.IsNullOrEmpty(notificationString_bottomLeft))
            {
                SizeF size = e.Graphics.MeasureString(notificationString_bottomLeft, getNotificationFont());
                e.Graphics.DrawString(notificationString_bottomLeft, getNotificationFont(), notificationBrush, 1, this.ClientRectangle.Height - size.Height);
            }


            if (!string.IsNullOrEmpty(notificationString_bottomRight))
            {
                SizeF size = e.Graphics.MeasureString(notificationString_bottomRight, getNotificationFont());
                e.Graphics.DrawString(notificationString_bottomRight, getNotificationFont(), notificationBrush, this.ClientRectangle.Width - size.Width, this.ClientRectangle.Height - size.Height);
            }


            if (!string.IsNullOrEmpty(notificationString_topRight))
            {
                SizeF size = e.Graphics.MeasureString(notificationString_topRight, getNotificationFont());
                e.Graphics.DrawString(notificationString_topRight, getNotificationFont(), notificationBrush, this.ClientRectangle.Width - size.Width, 1);
            }
        }

        /// <summary>
        /// Returning true marks Enter as handled, so the base class never processes it for this
        /// button. Every other key follows normal processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Takes effect at the next repaint, like the text setters below.
        /// </summary>
        public void setNotificationColor(Color color)
        {
            notificationBrush = new SolidBrush(color);
        }
        public void setNotificationString_topLeft(string p)
        {
            notificationString_topLeft = p;
        }
        public void setNotificationString_bottomLeft(string p)
        {
            notificationString_bottomLeft = p;
        }
        /// <summary>
        /// Despite its name, this sets the text drawn at the middle of the right edge.
        /// </summary>
        public void setNotificationString_middleLeft(string p)
        {
            notificationString_middleRight = p;
        }


        public void setNotificationString_bottomRight(string p)
        {
            notificationString_bottomRight = p;
        }
        public void setNotificationString_topRight(string p)
        {
            notificationString_topRight = p;
        }

        /// <summary>
        /// Only resets the stored texts to null. The button shows nothing until it is next
        /// repainted.
        /// </summary>
        public void clearNotifications()
        {
            notificationString_bottomLeft = null;
            notificationString_bottomRight = null;
            notificationString_middleRight = null;
            notificationString_topLeft = null;
            notificationString_topRight = null;

        }

        public string getNotificationString_topRight()
        {
            return notificationString_topRight;
        }

        public string getNotificationString_bottomRight()
        {
            return notificationString_bottomRight;
        }

        /// <summary>
        /// OnPaint does not draw this image. It is only kept so callers can read it back with
        /// getButtonImage.
        /// </summary>
        public void setButtonImage(Image img)
        {
            buttonImage = img;
        }

        public Image getButtonImage()
        {
            return buttonImage;
        }



        /// <summary> 
        /// Kullanılan tüm kaynakları temizleyin.
        /// </summary>
        /// <param name="disposing">yönetilen kaynaklar atılmalıysa doğru; aksi durumda yanlıştır.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Bileşen Tasarımcısı üretimi kodu

        /// <summary> 
        /// Tasarımcı desteği için gerekli metot - bu metodun 
        /// içeriğini kod düzenleyicisiyle değiştirmeyin.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SefButton
            // 
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ResumeLayout(false);

        }

        #endregion
        private System.ComponentModel.IContainer components = null;
    }



    /// <summary>
    /// Static helpers whose form stack state is shared by every caller in the process.
    /// </summary>
    public class GuiUtils
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_APPWINDOW = 0X40000;
        /// <summary>
        /// Stack enumeration runs from the most recently pushed item, so formStack.First() returns
        /// the same form as Peek().
        /// </summary>
        private static Stack<Form> formStack = new Stack<Form>();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool SystemParametersInfo(int uAction, int uParam, ref int lpvParam, int flags);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr window, int index, int value);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr window, int index);

        private const int SPI_GETSCREENSAVERACTIVE = 16;
        private const int SPI_SETSCREENSAVERACTIVE = 17;
        private const int SPI_GETSCREENSAVERTIMEOUT = 14;
        private const int SPI_SETSCREENSAVERTIMEOUT = 15;
        private const int SPI_GETSCREENSAVERRUNNING = 114;
        /* this parameter can be added in the Windows.h file*/
        private const int SPIF_SENDWININICHANGE = 0x02;

        private const uint DESKTOP_WRITEOBJECTS = 0x0080;
        private const uint DESKTOP_READOBJECTS = 0x0001;
        private const int WM_CLOSE = 0x10;


        /// <summary>
        /// Counts rows forward from TopRowIndex while they are fully visible, stopping at RowCount.
        /// Example: top row 10 with rows 10 to 17 visible gives 18-10=8. If the top row itself is
        /// not visible, the result is 0.
        /// </summary>
        public static int getGridPageSize(GridView grid)
        {
            int firstIndex = grid.TopRowIndex;
            int lastIndex = firstIndex;

            while(grid.IsRowVisible(lastIndex) == RowVisibleState.Visible)
            {
                lastIndex++;
                if (lastIndex >= grid.RowCount)
                {
                    break;
                }
            }
            return (lastIndex - firstIndex);
        }

        /// <summary>
        /// Reads the BackgroundColor app setting. When it is missing, nothing changes. Only
        /// PanelControl instances are colored, but the walk recurses through every child control.
        /// An unparseable color string makes ColorConverter throw.
        /// </summary>
        public static void applyBackgroundColor(Control bf)
        {
            string colorString = ConfigurationManager.AppSettings["BackgroundColor"];

            if (colorString == null)
                return;

            if (bf is DevExpress.XtraEditors.PanelControl)
            {
                bf.BackColor = (Color)new ColorConverter().ConvertFromString(colorString);
            }

            foreach (Control c in bf.Controls)
            {
                applyBackgroundColor(c);
            }
        }

        /// <summary>
        /// Moves down by one page, measured from the current top row.
        /// </summary>
        public static void scrollDown(GridView grid)
        {
            int pageSize = getGridPageSize(grid);
            grid.TopRowIndex += pageSize;
        }
        public static void scrollUp(GridView grid)
        {
            int pageSize = getGridPageSize(grid);
            // The step is the number of rows visible from the current top, not from the page above
            // it.
            grid.TopRowIndex -= pageSize;
        }

        public static void setDisabled(AppearanceObject appearanceObject)
        {
            appearanceObject.BackColor = Color.DimGray;
            appearanceObject.BackColor2 = Color.SlateGray;
            appearanceObject.Options.UseBackColor = true;
        }

        public static void applySelectedColor(AppearanceObject appearanceObject)
        {
            appearanceObject.BackColor = Color.YellowGreen;
            appearanceObject.BackColor2 = Color.GreenYellow;
            appearanceObject.Options.UseBackColor = true;
        }

        /// <summary>
        /// Turning off the Use flags and resetting the colors lets the button fall back to its
        /// default look-and-feel style.
        /// </summary>
        public static void applyNormalColor(DevExpress.XtraEditors.SimpleButton btn)
        {
            btn.Appearance.Options.UseBackColor = false;
            btn.Appearance.Options.UseForeColor = false;
            btn.ResetBackColor();
            btn.ResetForeColor();
            btn.LookAndFeel.SetDefaultStyle();
        }

        public static void quitApp()
        {
            // Only Yes exits the application. Any other answer does nothing.
            if (YesNoCancelMessageBox.Show(i18n.i18n.t("Programdan çıkmak istiyor musunuz ?"), i18n.i18n.t("ÇIKIŞ")) == DialogResult.Yes)
                Application.Exit();
        }

        public static void setupGrid(GridView gr)
        {
            gr.Appearance.Row.Font = TouchScreenPresenter.defaultButtonFontLarge;
            
            // Each call adds another handler. Repeated handlers give the same height because the
            // handler only raises it with Math.Max.
            gr.CalcRowHeight += new RowHeightEventHandler(gr_CalcRowHeight);
        }

        static void gr_CalcRowHeight(object sender, RowHeightEventArgs e)
        {
            // Keeps every row at least as tall as a default touch-screen button.
            e.RowHeight = Math.Max(TouchScreenPresenter.getDefaultButtonSize().Height, e.RowHeight);
        }

        public static void showTopForm()
        {
            if (formStack.Count == 0)
                return;

            // Before showing the top form, disposed forms are popped until a live one is on top.
            // The method stops if the stack empties.
            if (formStack.First() != null)
            {


                while (formStack.First().IsDisposed)
                {
                    formStack.Pop();
                    if (formStack.Count == 0)
                        return;
                }

                // DoEvents between Show and BringToFront lets pending window messages run before
                // the next step.
                Application.DoEvents();
                formStack.First().Show();
                Application.DoEvents();
                formStack.First().BringToFront();
                Application.DoEvents();
            }
        }

        /******
         * Gets the dataset attached to the grid, and applies the alteration done over the grid: sorting and filtering operations. 
         */
        public static DataSet ExtractDatasetFromGrid(GridControl gridControl1)
        {
            // Accepts a DataSet or a DataTable as the grid's data source. Anything else, or a
            // DataTable that belongs to no DataSet, returns null.
            if (gridControl1.DataSource != null)
            {
                DataSet ds = null;

                if (gridControl1.DataSource is DataSet)
                    ds = gridControl1.DataSource as DataSet;

                if (gridControl1.DataSource is DataTable)
                {
                    ds = (gridControl1.DataSource as DataTable).DataSet;
                }

                if (ds == null)
                    return null;

                // For a DataSet source, the first table is the one exported.
                DataTable table = (gridControl1.DataSource as DataTable) ?? ds.Tables[0];

                GridView mainView = gridControl1.Views[0] as GridView;
                
                // The grid's filter string is written into the source table's own DefaultView, so
                // that view stays filtered after this call.
                table.DefaultView.RowFilter = mainView.RowFilter;      
                 // Only the first sorted column's name is passed to the view, so its default
                 // ascending order applies whatever direction the grid shows.
                 if (mainView.SortedColumns.Count > 0)
                    table.DefaultView.Sort = mainView.SortedColumns[0].FieldName;

                DataSet resultDs = new DataSet();
                // ToTable copies the filtered and sorted rows into a new table with the same name,
                // so the returned DataSet is independent of the grid's data.
                resultDs.Tables.Add(table.DefaultView.ToTable(table.TableName));
                return resultDs;
            }

            else
                return null;
        }

        public static void SetScreenSaverActive(int Active)
        {
            int nullVar = 0;
            // The Active value is passed as the uiParam for SPI_SETSCREENSAVERACTIVE: nonzero
            // turns the screen saver on and zero turns it off. SPIF_SENDWININICHANGE broadcasts
            // the change.
            SystemParametersInfo(SPI_SETSCREENSAVERACTIVE, Active, ref nullVar, SPIF_SENDWININICHANGE);
        }


        public static void applyAttentionColor(AppearanceObject appearanceObject)
        {
            appearanceObject.BackColor = Color.BlanchedAlmond;
            appearanceObject.BackColor2 = Color.White;
            appearanceObject.Options.UseBackColor = true;
        }

        public static void launchPhoneOrder()
        {
            // Focuses a running copy of this program or starts it from the application's startup
            // folder.
            ApplicationActivator.launch("PaketServisi.exe", Application.StartupPath);
        }

        /// <summary>
        /// Showing pushes the form and lets showTopForm make it visible. Hiding pops the form only
        /// if it is on top, so a form hidden from lower down stays in the stack and is shown again
        /// once it reaches the top. Hiding with an empty stack makes First() throw.
        /// </summary>
        public static void viewForm(Form frm, bool visible)
        {
            if (visible)
            {
                formStack.Push(frm);
                // Reading frm.Handle creates the window handle if it does not exist yet.
                LogManager.log("Form shown " + frm.Name + " Id " + frm.Handle.ToString());
                
            }
            else
            {
                if (formStack.First() == frm)
                    formStack.Pop();
                frm.Hide();
                LogManager.log("Form hide " + frm.Name + " Id " + frm.Handle.ToString());
            }

            showTopForm();
        }


        /// <summary>
        /// Works like viewForm, but closing disposes the form. A closed form that was not on top
        /// stays in the stack until showTopForm pops it as disposed.
        /// </summary>
        public static void viewForm_useclose(Form frm, bool visible)
        {
            if (visible)
            {
                formStack.Push(frm);
                LogManager.log("Form shown " + frm.Name + " Id " + frm.Handle.ToString());
            }
            else
            {
                if (formStack.First() == frm)
                {
                    formStack.Pop();
                }
                LogManager.log("Form close " + frm.Name + " Id " + frm.Handle.ToString());
                frm.Close();
                frm.Dispose();
            }

            showTopForm();
        }
    }
}
