namespace lordetra.Gui.Debit
{
    partial class DebitCardView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            DevExpress.XtraGrid.GridLevelNode gridLevelNode1 = new DevExpress.XtraGrid.GridLevelNode();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.btnTurmobSorgula = new DevExpress.XtraEditors.SimpleButton();
            this.btnPuan = new DevExpress.XtraEditors.SimpleButton();
            this.txtSoyadi = new DevExpress.XtraEditors.TextEdit();
            this.txtAdi = new DevExpress.XtraEditors.TextEdit();
            this.txtTicariSicilNo = new DevExpress.XtraEditors.TextEdit();
            this.txtEPosta = new DevExpress.XtraEditors.TextEdit();
            this.cbxEFauraUser = new DevExpress.XtraEditors.ToggleSwitch();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btnOdemeAl = new DevExpress.XtraEditors.SimpleButton();
            this.chckAvans = new System.Windows.Forms.CheckBox();
            this.discountKalan = new DevExpress.XtraEditors.SimpleButton();
            this.ticketKalan = new DevExpress.XtraEditors.SimpleButton();
            this.creditKalan = new DevExpress.XtraEditors.SimpleButton();
            this.cashKalan = new DevExpress.XtraEditors.SimpleButton();
            this.cbCredit = new DevExpress.XtraEditors.CalcEdit();
            this.cbCategory = new DevExpress.XtraEditors.MRUEdit();
            this.simpleButton2 = new DevExpress.XtraEditors.SimpleButton();
            this.edDescription = new DevExpress.XtraEditors.TextEdit();
            this.discountText = new DevExpress.XtraEditors.CalcEdit();
            this.txtFullName = new DevExpress.XtraEditors.TextEdit();
            this.customerCodeText = new DevExpress.XtraEditors.TextEdit();
            this.simpleButton7 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton6 = new DevExpress.XtraEditors.SimpleButton();
            this.balanceLabel = new DevExpress.XtraEditors.LabelControl();
            this.totalDebitLabel = new DevExpress.XtraEditors.LabelControl();
            this.totalPaymetLabel = new DevExpress.XtraEditors.LabelControl();
            this.gridPayments = new DevExpress.XtraGrid.GridControl();
            this.gridViewPayments = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn15 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn10 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn11 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn13 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn14 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridBill = new DevExpress.XtraGrid.GridControl();
            this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn5 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn6 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn12 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridDebit = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.adressText1 = new DevExpress.XtraEditors.TextEdit();
            this.addressText2 = new DevExpress.XtraEditors.TextEdit();
            this.taxNoText = new DevExpress.XtraEditors.TextEdit();
            this.customerNameText = new DevExpress.XtraEditors.TextEdit();
            this.phoneText = new DevExpress.XtraEditors.TextEdit();
            this.taxOfficeText = new DevExpress.XtraEditors.TextEdit();
            this.calcEditCash = new DevExpress.XtraEditors.CalcEdit();
            this.calcEditCredit = new DevExpress.XtraEditors.CalcEdit();
            this.calcEditTicket = new DevExpress.XtraEditors.CalcEdit();
            this.calcEditDiscount = new DevExpress.XtraEditors.CalcEdit();
            this.openTablesLabel = new DevExpress.XtraEditors.LabelControl();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlGroup2 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem11 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroup4 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem12 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem21 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem9 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlGroup5 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem13 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem14 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem15 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutitem123 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem19 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem18 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem7 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem8 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem23 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem26 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem27 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem28 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem29 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem30 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem31 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem16 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem7 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroup6 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem17 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroup3 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem6 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem9 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem10 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem25 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem33 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem36 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem34 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem20 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem35 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layTurmobSorgula = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem22 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem24 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem32 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem37 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtSoyadi.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAdi.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtTicariSicilNo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEPosta.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxEFauraUser.Properties)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbCredit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCategory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.edDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.discountText.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFullName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.customerCodeText.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPayments)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPayments)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridBill)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDebit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.adressText1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.addressText2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.taxNoText.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.customerNameText.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.phoneText.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.taxOfficeText.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditCash.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditCredit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditTicket.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditDiscount.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem21)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutitem123)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem19)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem18)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem23)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem26)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem27)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem28)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem29)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem30)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem31)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem17)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem25)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem33)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem36)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem34)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem20)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem35)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layTurmobSorgula)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem22)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem24)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem32)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem37)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.Controls.Add(this.btnTurmobSorgula);
            this.layoutControl1.Controls.Add(this.btnPuan);
            this.layoutControl1.Controls.Add(this.txtSoyadi);
            this.layoutControl1.Controls.Add(this.txtAdi);
            this.layoutControl1.Controls.Add(this.txtTicariSicilNo);
            this.layoutControl1.Controls.Add(this.txtEPosta);
            this.layoutControl1.Controls.Add(this.cbxEFauraUser);
            this.layoutControl1.Controls.Add(this.tableLayoutPanel1);
            this.layoutControl1.Controls.Add(this.discountKalan);
            this.layoutControl1.Controls.Add(this.ticketKalan);
            this.layoutControl1.Controls.Add(this.creditKalan);
            this.layoutControl1.Controls.Add(this.cashKalan);
            this.layoutControl1.Controls.Add(this.cbCredit);
            this.layoutControl1.Controls.Add(this.cbCategory);
            this.layoutControl1.Controls.Add(this.simpleButton2);
            this.layoutControl1.Controls.Add(this.edDescription);
            this.layoutControl1.Controls.Add(this.discountText);
            this.layoutControl1.Controls.Add(this.txtFullName);
            this.layoutControl1.Controls.Add(this.customerCodeText);
            this.layoutControl1.Controls.Add(this.simpleButton7);
            this.layoutControl1.Controls.Add(this.simpleButton6);
            this.layoutControl1.Controls.Add(this.balanceLabel);
            this.layoutControl1.Controls.Add(this.totalDebitLabel);
            this.layoutControl1.Controls.Add(this.totalPaymetLabel);
            this.layoutControl1.Controls.Add(this.gridPayments);
            this.layoutControl1.Controls.Add(this.gridBill);
            this.layoutControl1.Controls.Add(this.gridDebit);
            this.layoutControl1.Controls.Add(this.simpleButton1);
            this.layoutControl1.Controls.Add(this.adressText1);
            this.layoutControl1.Controls.Add(this.addressText2);
            this.layoutControl1.Controls.Add(this.taxNoText);
            this.layoutControl1.Controls.Add(this.customerNameText);
            this.layoutControl1.Controls.Add(this.phoneText);
            this.layoutControl1.Controls.Add(this.taxOfficeText);
            this.layoutControl1.Controls.Add(this.calcEditCash);
            this.layoutControl1.Controls.Add(this.calcEditCredit);
            this.layoutControl1.Controls.Add(this.calcEditTicket);
            this.layoutControl1.Controls.Add(this.calcEditDiscount);
            this.layoutControl1.Controls.Add(this.openTablesLabel);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(1212, 871);
            this.layoutControl1.TabIndex = 0;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // btnTurmobSorgula
            // 
            this.btnTurmobSorgula.Location = new System.Drawing.Point(556, 67);
            this.btnTurmobSorgula.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnTurmobSorgula.Name = "btnTurmobSorgula";
            this.btnTurmobSorgula.Size = new System.Drawing.Size(54, 23);
            this.btnTurmobSorgula.StyleController = this.layoutControl1;
            this.btnTurmobSorgula.TabIndex = 39;
            this.btnTurmobSorgula.Text = "Turmob";
            this.btnTurmobSorgula.Click += new System.EventHandler(this.btnTurmobSorgula_Click);
            // 
            // btnPuan
            // 
            this.btnPuan.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F);
            this.btnPuan.Appearance.Options.UseFont = true;
            this.btnPuan.Location = new System.Drawing.Point(382, 828);
            this.btnPuan.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnPuan.Name = "btnPuan";
            this.btnPuan.Size = new System.Drawing.Size(204, 36);
            this.btnPuan.StyleController = this.layoutControl1;
            this.btnPuan.TabIndex = 38;
            this.btnPuan.Text = "Puan";
            this.btnPuan.Click += new System.EventHandler(this.btnPuan_Click);
            // 
            // txtSoyadi
            // 
            this.txtSoyadi.Location = new System.Drawing.Point(333, 141);
            this.txtSoyadi.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtSoyadi.Name = "txtSoyadi";
            this.txtSoyadi.Size = new System.Drawing.Size(277, 22);
            this.txtSoyadi.StyleController = this.layoutControl1;
            this.txtSoyadi.TabIndex = 37;
            this.txtSoyadi.Tag = "Currency.InvoiceFullName";
            // 
            // txtAdi
            // 
            this.txtAdi.Location = new System.Drawing.Point(171, 141);
            this.txtAdi.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtAdi.Name = "txtAdi";
            this.txtAdi.Size = new System.Drawing.Size(150, 22);
            this.txtAdi.StyleController = this.layoutControl1;
            this.txtAdi.TabIndex = 36;
            this.txtAdi.Tag = "Currency.InvoiceFullName";
            // 
            // txtTicariSicilNo
            // 
            this.txtTicariSicilNo.Location = new System.Drawing.Point(1076, 104);
            this.txtTicariSicilNo.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtTicariSicilNo.Name = "txtTicariSicilNo";
            this.txtTicariSicilNo.Size = new System.Drawing.Size(80, 22);
            this.txtTicariSicilNo.StyleController = this.layoutControl1;
            this.txtTicariSicilNo.TabIndex = 35;
            this.txtTicariSicilNo.Tag = "Currency.CommercialRegistryNumber";
            // 
            // txtEPosta
            // 
            this.txtEPosta.Location = new System.Drawing.Point(783, 141);
            this.txtEPosta.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtEPosta.Name = "txtEPosta";
            this.txtEPosta.Size = new System.Drawing.Size(373, 22);
            this.txtEPosta.StyleController = this.layoutControl1;
            this.txtEPosta.TabIndex = 34;
            this.txtEPosta.Tag = "Currency.Email";
            // 
            // cbxEFauraUser
            // 
            this.cbxEFauraUser.Location = new System.Drawing.Point(7, 828);
            this.cbxEFauraUser.Margin = new System.Windows.Forms.Padding(2);
            this.cbxEFauraUser.Name = "cbxEFauraUser";
            this.cbxEFauraUser.Properties.OffText = "Normal Fatura Kullanıcısı";
            this.cbxEFauraUser.Properties.OnText = "E Fatura / E Arşiv Kulanıcısı";
            this.cbxEFauraUser.Properties.ReadOnly = true;
            this.cbxEFauraUser.Size = new System.Drawing.Size(239, 24);
            this.cbxEFauraUser.StyleController = this.layoutControl1;
            this.cbxEFauraUser.TabIndex = 32;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.btnOdemeAl, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.chckAvans, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(691, 585);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(511, 228);
            this.tableLayoutPanel1.TabIndex = 31;
            // 
            // btnOdemeAl
            // 
            this.btnOdemeAl.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F);
            this.btnOdemeAl.Appearance.Options.UseFont = true;
            this.btnOdemeAl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnOdemeAl.Location = new System.Drawing.Point(258, 4);
            this.btnOdemeAl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnOdemeAl.Name = "btnOdemeAl";
            this.btnOdemeAl.Size = new System.Drawing.Size(250, 49);
            this.btnOdemeAl.TabIndex = 0;
            this.btnOdemeAl.Text = "Ödeme Al";
            this.btnOdemeAl.Click += new System.EventHandler(this.simpleButton4_Click);
            // 
            // chckAvans
            // 
            this.chckAvans.AutoSize = true;
            this.chckAvans.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.chckAvans.Location = new System.Drawing.Point(3, 4);
            this.chckAvans.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.chckAvans.Name = "chckAvans";
            this.chckAvans.Size = new System.Drawing.Size(246, 25);
            this.chckAvans.TabIndex = 1;
            this.chckAvans.Text = "Yazar Kasa Avans Kullan ";
            this.chckAvans.UseVisualStyleBackColor = true;
            // 
            // discountKalan
            // 
            this.discountKalan.Location = new System.Drawing.Point(1051, 516);
            this.discountKalan.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.discountKalan.Name = "discountKalan";
            this.discountKalan.Size = new System.Drawing.Size(151, 23);
            this.discountKalan.StyleController = this.layoutControl1;
            this.discountKalan.TabIndex = 28;
            this.discountKalan.Text = "Kalan";
            this.discountKalan.Click += new System.EventHandler(this.discountKalan_Click);
            // 
            // ticketKalan
            // 
            this.ticketKalan.Location = new System.Drawing.Point(1051, 481);
            this.ticketKalan.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.ticketKalan.Name = "ticketKalan";
            this.ticketKalan.Size = new System.Drawing.Size(151, 23);
            this.ticketKalan.StyleController = this.layoutControl1;
            this.ticketKalan.TabIndex = 27;
            this.ticketKalan.Text = "Kalan";
            this.ticketKalan.Click += new System.EventHandler(this.ticketKalan_Click);
            // 
            // creditKalan
            // 
            this.creditKalan.Location = new System.Drawing.Point(1051, 446);
            this.creditKalan.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.creditKalan.Name = "creditKalan";
            this.creditKalan.Size = new System.Drawing.Size(151, 23);
            this.creditKalan.StyleController = this.layoutControl1;
            this.creditKalan.TabIndex = 26;
            this.creditKalan.Text = "Kalan";
            this.creditKalan.Click += new System.EventHandler(this.creditKalan_Click);
            // 
            // cashKalan
            // 
            this.cashKalan.Location = new System.Drawing.Point(1051, 411);
            this.cashKalan.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cashKalan.Name = "cashKalan";
            this.cashKalan.Size = new System.Drawing.Size(151, 23);
            this.cashKalan.StyleController = this.layoutControl1;
            this.cashKalan.TabIndex = 16;
            this.cashKalan.Text = "Kalan";
            this.cashKalan.Click += new System.EventHandler(this.cashKalan_Click);
            // 
            // cbCredit
            // 
            this.cbCredit.Location = new System.Drawing.Point(567, 585);
            this.cbCredit.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cbCredit.Name = "cbCredit";
            this.cbCredit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbCredit.Size = new System.Drawing.Size(112, 22);
            this.cbCredit.StyleController = this.layoutControl1;
            this.cbCredit.TabIndex = 19;
            // 
            // cbCategory
            // 
            this.cbCategory.Location = new System.Drawing.Point(783, 104);
            this.cbCategory.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cbCategory.Name = "cbCategory";
            this.cbCategory.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbCategory.Properties.Sorted = true;
            this.cbCategory.Size = new System.Drawing.Size(120, 22);
            this.cbCategory.StyleController = this.layoutControl1;
            this.cbCategory.TabIndex = 10;
            this.cbCategory.Tag = "Currency.Category";
            // 
            // simpleButton2
            // 
            this.simpleButton2.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.simpleButton2.Appearance.Options.UseFont = true;
            this.simpleButton2.Location = new System.Drawing.Point(598, 828);
            this.simpleButton2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Size = new System.Drawing.Size(212, 30);
            this.simpleButton2.StyleController = this.layoutControl1;
            this.simpleButton2.TabIndex = 23;
            this.simpleButton2.Text = "Ödeme Fişi Yazdır";
            this.simpleButton2.Click += new System.EventHandler(this.simpleButton2_Click);
            // 
            // edDescription
            // 
            this.edDescription.Location = new System.Drawing.Point(852, 551);
            this.edDescription.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.edDescription.Name = "edDescription";
            this.edDescription.Size = new System.Drawing.Size(350, 22);
            this.edDescription.StyleController = this.layoutControl1;
            this.edDescription.TabIndex = 21;
            // 
            // discountText
            // 
            this.discountText.Location = new System.Drawing.Point(1076, 67);
            this.discountText.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.discountText.Name = "discountText";
            this.discountText.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.discountText.Size = new System.Drawing.Size(80, 22);
            this.discountText.StyleController = this.layoutControl1;
            this.discountText.TabIndex = 9;
            this.discountText.Tag = "Currency.DiscountRatio";
            // 
            // txtFullName
            // 
            this.txtFullName.Location = new System.Drawing.Point(783, 30);
            this.txtFullName.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtFullName.Name = "txtFullName";
            this.txtFullName.Size = new System.Drawing.Size(373, 22);
            this.txtFullName.StyleController = this.layoutControl1;
            this.txtFullName.TabIndex = 3;
            this.txtFullName.Tag = "Currency.FullName";
            // 
            // customerCodeText
            // 
            this.customerCodeText.Location = new System.Drawing.Point(783, 67);
            this.customerCodeText.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.customerCodeText.Name = "customerCodeText";
            this.customerCodeText.Size = new System.Drawing.Size(120, 22);
            this.customerCodeText.StyleController = this.layoutControl1;
            this.customerCodeText.TabIndex = 6;
            this.customerCodeText.Tag = "Currency.CardNo";
            // 
            // simpleButton7
            // 
            this.simpleButton7.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.simpleButton7.Appearance.Options.UseFont = true;
            this.simpleButton7.Location = new System.Drawing.Point(822, 828);
            this.simpleButton7.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.simpleButton7.Name = "simpleButton7";
            this.simpleButton7.Size = new System.Drawing.Size(213, 30);
            this.simpleButton7.StyleController = this.layoutControl1;
            this.simpleButton7.TabIndex = 24;
            this.simpleButton7.Text = "Müşteri Kartını Yazdır";
            this.simpleButton7.Click += new System.EventHandler(this.simpleButton7_Click);
            // 
            // simpleButton6
            // 
            this.simpleButton6.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.simpleButton6.Appearance.Options.UseFont = true;
            this.simpleButton6.Location = new System.Drawing.Point(323, 783);
            this.simpleButton6.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.simpleButton6.Name = "simpleButton6";
            this.simpleButton6.Size = new System.Drawing.Size(65, 30);
            this.simpleButton6.StyleController = this.layoutControl1;
            this.simpleButton6.TabIndex = 14;
            this.simpleButton6.Text = "Yazdır";
            this.simpleButton6.Click += new System.EventHandler(this.simpleButton6_Click);
            // 
            // balanceLabel
            // 
            this.balanceLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.balanceLabel.Appearance.Options.UseFont = true;
            this.balanceLabel.Appearance.Options.UseTextOptions = true;
            this.balanceLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.balanceLabel.Location = new System.Drawing.Point(567, 481);
            this.balanceLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.balanceLabel.Name = "balanceLabel";
            this.balanceLabel.Size = new System.Drawing.Size(112, 23);
            this.balanceLabel.StyleController = this.layoutControl1;
            this.balanceLabel.TabIndex = 1;
            this.balanceLabel.Text = "...";
            // 
            // totalDebitLabel
            // 
            this.totalDebitLabel.Appearance.Options.UseTextOptions = true;
            this.totalDebitLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.totalDebitLabel.Location = new System.Drawing.Point(567, 411);
            this.totalDebitLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.totalDebitLabel.Name = "totalDebitLabel";
            this.totalDebitLabel.Size = new System.Drawing.Size(112, 23);
            this.totalDebitLabel.StyleController = this.layoutControl1;
            this.totalDebitLabel.TabIndex = 1;
            this.totalDebitLabel.Text = "...";
            // 
            // totalPaymetLabel
            // 
            this.totalPaymetLabel.Appearance.Options.UseTextOptions = true;
            this.totalPaymetLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.totalPaymetLabel.Location = new System.Drawing.Point(567, 446);
            this.totalPaymetLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.totalPaymetLabel.Name = "totalPaymetLabel";
            this.totalPaymetLabel.Size = new System.Drawing.Size(112, 23);
            this.totalPaymetLabel.StyleController = this.layoutControl1;
            this.totalPaymetLabel.TabIndex = 1;
            this.totalPaymetLabel.Text = "...";
            // 
            // gridPayments
            // 
            // 
            // gridPayments.EmbeddedNavigator
            // 
            this.gridPayments.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this.gridPayments.Location = new System.Drawing.Point(261, 201);
            this.gridPayments.MainView = this.gridViewPayments;
            this.gridPayments.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridPayments.Name = "gridPayments";
            this.gridPayments.Size = new System.Drawing.Size(941, 172);
            this.gridPayments.TabIndex = 12;
            this.gridPayments.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPayments});
            // 
            // gridViewPayments
            // 
            this.gridViewPayments.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn15,
            this.gridColumn8,
            this.gridColumn9,
            this.gridColumn10,
            this.gridColumn11,
            this.gridColumn13,
            this.gridColumn14});
            this.gridViewPayments.DetailHeight = 431;
            this.gridViewPayments.FixedLineWidth = 1;
            this.gridViewPayments.GridControl = this.gridPayments;
            this.gridViewPayments.Name = "gridViewPayments";
            this.gridViewPayments.OptionsBehavior.Editable = false;
            this.gridViewPayments.OptionsView.ShowFooter = true;
            this.gridViewPayments.OptionsView.ShowGroupPanel = false;
            // 
            // gridColumn15
            // 
            this.gridColumn15.Caption = "Id";
            this.gridColumn15.FieldName = "Id";
            this.gridColumn15.MinWidth = 24;
            this.gridColumn15.Name = "gridColumn15";
            this.gridColumn15.Visible = true;
            this.gridColumn15.VisibleIndex = 0;
            this.gridColumn15.Width = 94;
            // 
            // gridColumn8
            // 
            this.gridColumn8.Caption = "Tarih";
            this.gridColumn8.FieldName = "Date";
            this.gridColumn8.MinWidth = 23;
            this.gridColumn8.Name = "gridColumn8";
            this.gridColumn8.Visible = true;
            this.gridColumn8.VisibleIndex = 1;
            this.gridColumn8.Width = 87;
            // 
            // gridColumn9
            // 
            this.gridColumn9.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumn9.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumn9.Caption = "Nakit";
            this.gridColumn9.FieldName = "CashPayment";
            this.gridColumn9.MinWidth = 23;
            this.gridColumn9.Name = "gridColumn9";
            this.gridColumn9.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Sum)});
            this.gridColumn9.Visible = true;
            this.gridColumn9.VisibleIndex = 2;
            this.gridColumn9.Width = 87;
            // 
            // gridColumn10
            // 
            this.gridColumn10.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumn10.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumn10.Caption = "Kredi K.";
            this.gridColumn10.FieldName = "CreditPayment";
            this.gridColumn10.MinWidth = 23;
            this.gridColumn10.Name = "gridColumn10";
            this.gridColumn10.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Sum)});
            this.gridColumn10.Visible = true;
            this.gridColumn10.VisibleIndex = 3;
            this.gridColumn10.Width = 87;
            // 
            // gridColumn11
            // 
            this.gridColumn11.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumn11.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumn11.Caption = "Y.Çeki";
            this.gridColumn11.FieldName = "TicketPayment";
            this.gridColumn11.MinWidth = 23;
            this.gridColumn11.Name = "gridColumn11";
            this.gridColumn11.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Sum)});
            this.gridColumn11.Visible = true;
            this.gridColumn11.VisibleIndex = 4;
            this.gridColumn11.Width = 87;
            // 
            // gridColumn13
            // 
            this.gridColumn13.Caption = "İndirim";
            this.gridColumn13.FieldName = "Discount";
            this.gridColumn13.MinWidth = 23;
            this.gridColumn13.Name = "gridColumn13";
            this.gridColumn13.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Sum)});
            this.gridColumn13.Visible = true;
            this.gridColumn13.VisibleIndex = 5;
            this.gridColumn13.Width = 87;
            // 
            // gridColumn14
            // 
            this.gridColumn14.Caption = "Açıklama";
            this.gridColumn14.FieldName = "Description";
            this.gridColumn14.MinWidth = 23;
            this.gridColumn14.Name = "gridColumn14";
            this.gridColumn14.Visible = true;
            this.gridColumn14.VisibleIndex = 6;
            this.gridColumn14.Width = 87;
            // 
            // gridBill
            // 
            // 
            // gridBill.EmbeddedNavigator
            // 
            this.gridBill.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            gridLevelNode1.RelationName = "Level1";
            this.gridBill.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] {
            gridLevelNode1});
            this.gridBill.Location = new System.Drawing.Point(10, 411);
            this.gridBill.MainView = this.gridView2;
            this.gridBill.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridBill.Name = "gridBill";
            this.gridBill.Size = new System.Drawing.Size(378, 360);
            this.gridBill.TabIndex = 13;
            this.gridBill.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView2});
            // 
            // gridView2
            // 
            this.gridView2.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn5,
            this.gridColumn6,
            this.gridColumn7,
            this.gridColumn12});
            this.gridView2.DetailHeight = 431;
            this.gridView2.FixedLineWidth = 1;
            this.gridView2.GridControl = this.gridBill;
            this.gridView2.Name = "gridView2";
            this.gridView2.OptionsBehavior.Editable = false;
            this.gridView2.OptionsView.ShowGroupPanel = false;
            // 
            // gridColumn5
            // 
            this.gridColumn5.Caption = "Ürün";
            this.gridColumn5.FieldName = "ProductName";
            this.gridColumn5.MinWidth = 23;
            this.gridColumn5.Name = "gridColumn5";
            this.gridColumn5.Visible = true;
            this.gridColumn5.VisibleIndex = 0;
            this.gridColumn5.Width = 87;
            // 
            // gridColumn6
            // 
            this.gridColumn6.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumn6.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumn6.Caption = "Miktar";
            this.gridColumn6.DisplayFormat.FormatString = "n2";
            this.gridColumn6.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumn6.FieldName = "Quantity";
            this.gridColumn6.MinWidth = 23;
            this.gridColumn6.Name = "gridColumn6";
            this.gridColumn6.Visible = true;
            this.gridColumn6.VisibleIndex = 1;
            this.gridColumn6.Width = 87;
            // 
            // gridColumn7
            // 
            this.gridColumn7.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumn7.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumn7.Caption = "Fiyat";
            this.gridColumn7.DisplayFormat.FormatString = "n2";
            this.gridColumn7.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumn7.FieldName = "Price";
            this.gridColumn7.MinWidth = 23;
            this.gridColumn7.Name = "gridColumn7";
            this.gridColumn7.Visible = true;
            this.gridColumn7.VisibleIndex = 2;
            this.gridColumn7.Width = 87;
            // 
            // gridColumn12
            // 
            this.gridColumn12.Caption = "Tutar";
            this.gridColumn12.DisplayFormat.FormatString = "n2";
            this.gridColumn12.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumn12.FieldName = "Total";
            this.gridColumn12.MinWidth = 23;
            this.gridColumn12.Name = "gridColumn12";
            this.gridColumn12.Visible = true;
            this.gridColumn12.VisibleIndex = 3;
            this.gridColumn12.Width = 87;
            // 
            // gridDebit
            // 
            // 
            // gridDebit.EmbeddedNavigator
            // 
            this.gridDebit.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this.gridDebit.Location = new System.Drawing.Point(10, 201);
            this.gridDebit.MainView = this.gridView1;
            this.gridDebit.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridDebit.Name = "gridDebit";
            this.gridDebit.Size = new System.Drawing.Size(233, 172);
            this.gridDebit.TabIndex = 11;
            this.gridDebit.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn1,
            this.gridColumn4,
            this.gridColumn3,
            this.gridColumn2});
            this.gridView1.DetailHeight = 431;
            this.gridView1.FixedLineWidth = 1;
            this.gridView1.GridControl = this.gridDebit;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.RowClick += new DevExpress.XtraGrid.Views.Grid.RowClickEventHandler(this.gridView1_RowClick);
            // 
            // gridColumn1
            // 
            this.gridColumn1.Caption = "Tarih";
            this.gridColumn1.FieldName = "Date";
            this.gridColumn1.MinWidth = 23;
            this.gridColumn1.Name = "gridColumn1";
            this.gridColumn1.Visible = true;
            this.gridColumn1.VisibleIndex = 0;
            this.gridColumn1.Width = 87;
            // 
            // gridColumn4
            // 
            this.gridColumn4.Caption = "Masa No";
            this.gridColumn4.FieldName = "TableNo";
            this.gridColumn4.MinWidth = 23;
            this.gridColumn4.Name = "gridColumn4";
            this.gridColumn4.Visible = true;
            this.gridColumn4.VisibleIndex = 1;
            this.gridColumn4.Width = 87;
            // 
            // gridColumn3
            // 
            this.gridColumn3.Caption = "İşlemi Yapan";
            this.gridColumn3.FieldName = "UserName";
            this.gridColumn3.MinWidth = 23;
            this.gridColumn3.Name = "gridColumn3";
            this.gridColumn3.Visible = true;
            this.gridColumn3.VisibleIndex = 2;
            this.gridColumn3.Width = 87;
            // 
            // gridColumn2
            // 
            this.gridColumn2.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumn2.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumn2.Caption = "Tutar";
            this.gridColumn2.DisplayFormat.FormatString = "n2";
            this.gridColumn2.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumn2.FieldName = "Total";
            this.gridColumn2.MinWidth = 23;
            this.gridColumn2.Name = "gridColumn2";
            this.gridColumn2.Visible = true;
            this.gridColumn2.VisibleIndex = 3;
            this.gridColumn2.Width = 87;
            // 
            // simpleButton1
            // 
            this.simpleButton1.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.simpleButton1.Appearance.Options.UseFont = true;
            this.simpleButton1.Location = new System.Drawing.Point(1047, 828);
            this.simpleButton1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(158, 30);
            this.simpleButton1.StyleController = this.layoutControl1;
            this.simpleButton1.TabIndex = 25;
            this.simpleButton1.Text = "Kaydet&&Kapat";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // 
            // adressText1
            // 
            this.adressText1.Location = new System.Drawing.Point(171, 104);
            this.adressText1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.adressText1.Name = "adressText1";
            this.adressText1.Size = new System.Drawing.Size(150, 22);
            this.adressText1.StyleController = this.layoutControl1;
            this.adressText1.TabIndex = 7;
            this.adressText1.Tag = "Currency.Adress1";
            // 
            // addressText2
            // 
            this.addressText2.Location = new System.Drawing.Point(333, 104);
            this.addressText2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.addressText2.Name = "addressText2";
            this.addressText2.Size = new System.Drawing.Size(277, 22);
            this.addressText2.StyleController = this.layoutControl1;
            this.addressText2.TabIndex = 8;
            this.addressText2.Tag = "Currency.Adress2";
            // 
            // taxNoText
            // 
            this.taxNoText.Location = new System.Drawing.Point(171, 67);
            this.taxNoText.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.taxNoText.Name = "taxNoText";
            this.taxNoText.Properties.MaxLength = 11;
            this.taxNoText.Size = new System.Drawing.Size(150, 22);
            this.taxNoText.StyleController = this.layoutControl1;
            this.taxNoText.TabIndex = 4;
            this.taxNoText.Tag = "Currency.TaxId";
            // 
            // customerNameText
            // 
            this.customerNameText.Location = new System.Drawing.Point(171, 30);
            this.customerNameText.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.customerNameText.Name = "customerNameText";
            this.customerNameText.Properties.MaxLength = 200;
            this.customerNameText.Size = new System.Drawing.Size(150, 22);
            this.customerNameText.StyleController = this.layoutControl1;
            this.customerNameText.TabIndex = 0;
            this.customerNameText.Tag = "Currency.CustomerName";
            // 
            // phoneText
            // 
            this.phoneText.Location = new System.Drawing.Point(333, 30);
            this.phoneText.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.phoneText.Name = "phoneText";
            this.phoneText.Size = new System.Drawing.Size(211, 22);
            this.phoneText.StyleController = this.layoutControl1;
            this.phoneText.TabIndex = 2;
            this.phoneText.Tag = "Currency.Phone";
            // 
            // taxOfficeText
            // 
            this.taxOfficeText.Location = new System.Drawing.Point(333, 67);
            this.taxOfficeText.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.taxOfficeText.Name = "taxOfficeText";
            this.taxOfficeText.Size = new System.Drawing.Size(211, 22);
            this.taxOfficeText.StyleController = this.layoutControl1;
            this.taxOfficeText.TabIndex = 5;
            this.taxOfficeText.Tag = "Currency.TaxHouse";
            // 
            // calcEditCash
            // 
            this.calcEditCash.Location = new System.Drawing.Point(852, 411);
            this.calcEditCash.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.calcEditCash.Name = "calcEditCash";
            this.calcEditCash.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.calcEditCash.Properties.DisplayFormat.FormatString = "0.00";
            this.calcEditCash.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.calcEditCash.Properties.Mask.EditMask = "n";
            this.calcEditCash.Size = new System.Drawing.Size(187, 22);
            this.calcEditCash.StyleController = this.layoutControl1;
            this.calcEditCash.TabIndex = 15;
            this.calcEditCash.EditValueChanged += new System.EventHandler(this.edCash_EditValueChanged);
            // 
            // calcEditCredit
            // 
            this.calcEditCredit.Location = new System.Drawing.Point(852, 446);
            this.calcEditCredit.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.calcEditCredit.Name = "calcEditCredit";
            this.calcEditCredit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.calcEditCredit.Properties.DisplayFormat.FormatString = "0.00";
            this.calcEditCredit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.calcEditCredit.Properties.Mask.EditMask = "n";
            this.calcEditCredit.Size = new System.Drawing.Size(187, 22);
            this.calcEditCredit.StyleController = this.layoutControl1;
            this.calcEditCredit.TabIndex = 17;
            this.calcEditCredit.EditValueChanged += new System.EventHandler(this.edCash_EditValueChanged);
            this.calcEditCredit.Click += new System.EventHandler(this.calcEditCredit_Click);
            // 
            // calcEditTicket
            // 
            this.calcEditTicket.Location = new System.Drawing.Point(852, 481);
            this.calcEditTicket.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.calcEditTicket.Name = "calcEditTicket";
            this.calcEditTicket.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.calcEditTicket.Properties.DisplayFormat.FormatString = "0.00";
            this.calcEditTicket.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.calcEditTicket.Properties.Mask.EditMask = "n";
            this.calcEditTicket.Size = new System.Drawing.Size(187, 22);
            this.calcEditTicket.StyleController = this.layoutControl1;
            this.calcEditTicket.TabIndex = 18;
            this.calcEditTicket.EditValueChanged += new System.EventHandler(this.edCash_EditValueChanged);
            this.calcEditTicket.Click += new System.EventHandler(this.calcEditTicket_Click);
            // 
            // calcEditDiscount
            // 
            this.calcEditDiscount.Location = new System.Drawing.Point(852, 516);
            this.calcEditDiscount.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.calcEditDiscount.Name = "calcEditDiscount";
            this.calcEditDiscount.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.calcEditDiscount.Properties.DisplayFormat.FormatString = "0.00";
            this.calcEditDiscount.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.calcEditDiscount.Properties.Mask.EditMask = "n";
            this.calcEditDiscount.Size = new System.Drawing.Size(187, 22);
            this.calcEditDiscount.StyleController = this.layoutControl1;
            this.calcEditDiscount.TabIndex = 20;
            this.calcEditDiscount.EditValueChanged += new System.EventHandler(this.edCash_EditValueChanged);
            // 
            // openTablesLabel
            // 
            this.openTablesLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.openTablesLabel.Appearance.ForeColor = System.Drawing.Color.Red;
            this.openTablesLabel.Appearance.Options.UseFont = true;
            this.openTablesLabel.Appearance.Options.UseForeColor = true;
            this.openTablesLabel.Appearance.Options.UseTextOptions = true;
            this.openTablesLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.openTablesLabel.Location = new System.Drawing.Point(567, 516);
            this.openTablesLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.openTablesLabel.Name = "openTablesLabel";
            this.openTablesLabel.Size = new System.Drawing.Size(112, 57);
            this.openTablesLabel.StyleController = this.layoutControl1;
            this.openTablesLabel.TabIndex = 1;
            this.openTablesLabel.Text = "...";
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.CustomizationFormText = "layoutControlGroup1";
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlGroup2,
            this.layoutControlGroup4,
            this.layoutControlGroup5,
            this.emptySpaceItem1,
            this.layoutControlItem7,
            this.layoutControlGroup6,
            this.layoutControlGroup3,
            this.layoutControlItem22,
            this.layoutControlItem24,
            this.layoutControlItem32,
            this.layoutControlItem37});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(1212, 871);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlGroup2
            // 
            this.layoutControlGroup2.CustomizationFormText = "layoutControlGroup2";
            this.layoutControlGroup2.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem11});
            this.layoutControlGroup2.Location = new System.Drawing.Point(0, 171);
            this.layoutControlGroup2.Name = "layoutControlGroup2";
            this.layoutControlGroup2.Size = new System.Drawing.Size(251, 210);
            this.layoutControlGroup2.Text = "Detay";
            // 
            // layoutControlItem11
            // 
            this.layoutControlItem11.Control = this.gridDebit;
            this.layoutControlItem11.CustomizationFormText = "layoutControlItem11";
            this.layoutControlItem11.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem11.MinSize = new System.Drawing.Size(129, 38);
            this.layoutControlItem11.Name = "layoutControlItem11";
            this.layoutControlItem11.Size = new System.Drawing.Size(245, 184);
            this.layoutControlItem11.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem11.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem11.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem11.TextVisible = false;
            // 
            // layoutControlGroup4
            // 
            this.layoutControlGroup4.CustomizationFormText = "Adisyon Detayı";
            this.layoutControlGroup4.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem12,
            this.layoutControlItem21,
            this.emptySpaceItem9});
            this.layoutControlGroup4.Location = new System.Drawing.Point(0, 381);
            this.layoutControlGroup4.Name = "layoutControlGroup4";
            this.layoutControlGroup4.Size = new System.Drawing.Size(396, 440);
            this.layoutControlGroup4.Text = "Adisyon Detayı";
            // 
            // layoutControlItem12
            // 
            this.layoutControlItem12.Control = this.gridBill;
            this.layoutControlItem12.CustomizationFormText = "layoutControlItem12";
            this.layoutControlItem12.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem12.Name = "layoutControlItem12";
            this.layoutControlItem12.Size = new System.Drawing.Size(390, 372);
            this.layoutControlItem12.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem12.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem12.TextVisible = false;
            // 
            // layoutControlItem21
            // 
            this.layoutControlItem21.Control = this.simpleButton6;
            this.layoutControlItem21.CustomizationFormText = "layoutControlItem21";
            this.layoutControlItem21.Location = new System.Drawing.Point(313, 372);
            this.layoutControlItem21.MaxSize = new System.Drawing.Size(77, 42);
            this.layoutControlItem21.MinSize = new System.Drawing.Size(77, 42);
            this.layoutControlItem21.Name = "layoutControlItem21";
            this.layoutControlItem21.Size = new System.Drawing.Size(77, 42);
            this.layoutControlItem21.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem21.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem21.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem21.TextVisible = false;
            // 
            // emptySpaceItem9
            // 
            this.emptySpaceItem9.AllowHotTrack = false;
            this.emptySpaceItem9.CustomizationFormText = "emptySpaceItem9";
            this.emptySpaceItem9.Location = new System.Drawing.Point(0, 372);
            this.emptySpaceItem9.Name = "emptySpaceItem9";
            this.emptySpaceItem9.Size = new System.Drawing.Size(313, 42);
            this.emptySpaceItem9.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlGroup5
            // 
            this.layoutControlGroup5.CustomizationFormText = "Ödeme";
            this.layoutControlGroup5.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem13,
            this.layoutControlItem14,
            this.layoutControlItem15,
            this.layoutitem123,
            this.layoutControlItem19,
            this.layoutControlItem18,
            this.emptySpaceItem7,
            this.layoutControlItem8,
            this.layoutControlItem23,
            this.layoutControlItem26,
            this.layoutControlItem27,
            this.layoutControlItem28,
            this.layoutControlItem29,
            this.layoutControlItem30,
            this.layoutControlItem31,
            this.layoutControlItem16});
            this.layoutControlGroup5.Location = new System.Drawing.Point(396, 381);
            this.layoutControlGroup5.Name = "layoutControlGroup5";
            this.layoutControlGroup5.Size = new System.Drawing.Size(814, 440);
            this.layoutControlGroup5.Text = "Ödeme";
            // 
            // layoutControlItem13
            // 
            this.layoutControlItem13.Control = this.calcEditCash;
            this.layoutControlItem13.CustomizationFormText = "Nakit:";
            this.layoutControlItem13.Location = new System.Drawing.Point(285, 0);
            this.layoutControlItem13.MinSize = new System.Drawing.Size(50, 26);
            this.layoutControlItem13.Name = "layoutControlItem13";
            this.layoutControlItem13.Size = new System.Drawing.Size(360, 35);
            this.layoutControlItem13.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem13.Text = "Nakit:";
            this.layoutControlItem13.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem13.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem14
            // 
            this.layoutControlItem14.Control = this.calcEditCredit;
            this.layoutControlItem14.CustomizationFormText = "layoutControlItem14";
            this.layoutControlItem14.Location = new System.Drawing.Point(285, 35);
            this.layoutControlItem14.MinSize = new System.Drawing.Size(50, 26);
            this.layoutControlItem14.Name = "layoutControlItem14";
            this.layoutControlItem14.Size = new System.Drawing.Size(360, 35);
            this.layoutControlItem14.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem14.Text = "K.K:";
            this.layoutControlItem14.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem14.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem15
            // 
            this.layoutControlItem15.Control = this.calcEditTicket;
            this.layoutControlItem15.CustomizationFormText = "layoutControlItem15";
            this.layoutControlItem15.Location = new System.Drawing.Point(285, 70);
            this.layoutControlItem15.MinSize = new System.Drawing.Size(50, 26);
            this.layoutControlItem15.Name = "layoutControlItem15";
            this.layoutControlItem15.Size = new System.Drawing.Size(360, 35);
            this.layoutControlItem15.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem15.Text = "Y. Çeki:";
            this.layoutControlItem15.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem15.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutitem123
            // 
            this.layoutitem123.Control = this.totalPaymetLabel;
            this.layoutitem123.CustomizationFormText = "Toplam Ödeme:";
            this.layoutitem123.Location = new System.Drawing.Point(0, 35);
            this.layoutitem123.MaxSize = new System.Drawing.Size(285, 0);
            this.layoutitem123.MinSize = new System.Drawing.Size(285, 33);
            this.layoutitem123.Name = "layoutitem123";
            this.layoutitem123.Size = new System.Drawing.Size(285, 35);
            this.layoutitem123.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutitem123.Text = "Toplam Ödeme:";
            this.layoutitem123.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutitem123.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem19
            // 
            this.layoutControlItem19.Control = this.totalDebitLabel;
            this.layoutControlItem19.CustomizationFormText = "Toplam Borç:";
            this.layoutControlItem19.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem19.MaxSize = new System.Drawing.Size(285, 0);
            this.layoutControlItem19.MinSize = new System.Drawing.Size(285, 33);
            this.layoutControlItem19.Name = "layoutControlItem19";
            this.layoutControlItem19.Size = new System.Drawing.Size(285, 35);
            this.layoutControlItem19.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem19.Text = "Toplam Borç:";
            this.layoutControlItem19.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem19.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem18
            // 
            this.layoutControlItem18.Control = this.balanceLabel;
            this.layoutControlItem18.CustomizationFormText = "Bakiye:";
            this.layoutControlItem18.Location = new System.Drawing.Point(0, 70);
            this.layoutControlItem18.MaxSize = new System.Drawing.Size(285, 0);
            this.layoutControlItem18.MinSize = new System.Drawing.Size(285, 33);
            this.layoutControlItem18.Name = "layoutControlItem18";
            this.layoutControlItem18.Size = new System.Drawing.Size(285, 35);
            this.layoutControlItem18.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem18.Text = "Bakiye:";
            this.layoutControlItem18.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem18.TextSize = new System.Drawing.Size(158, 16);
            // 
            // emptySpaceItem7
            // 
            this.emptySpaceItem7.AllowHotTrack = false;
            this.emptySpaceItem7.CustomizationFormText = "emptySpaceItem7";
            this.emptySpaceItem7.Location = new System.Drawing.Point(0, 208);
            this.emptySpaceItem7.MaxSize = new System.Drawing.Size(285, 0);
            this.emptySpaceItem7.MinSize = new System.Drawing.Size(285, 12);
            this.emptySpaceItem7.Name = "emptySpaceItem7";
            this.emptySpaceItem7.Size = new System.Drawing.Size(285, 206);
            this.emptySpaceItem7.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem7.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem8
            // 
            this.layoutControlItem8.Control = this.calcEditDiscount;
            this.layoutControlItem8.CustomizationFormText = "İndirim:";
            this.layoutControlItem8.Location = new System.Drawing.Point(285, 105);
            this.layoutControlItem8.MinSize = new System.Drawing.Size(50, 26);
            this.layoutControlItem8.Name = "layoutControlItem8";
            this.layoutControlItem8.Size = new System.Drawing.Size(360, 35);
            this.layoutControlItem8.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem8.Text = "İndirim:";
            this.layoutControlItem8.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem8.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem23
            // 
            this.layoutControlItem23.Control = this.edDescription;
            this.layoutControlItem23.CustomizationFormText = "Not";
            this.layoutControlItem23.Location = new System.Drawing.Point(285, 140);
            this.layoutControlItem23.Name = "layoutControlItem23";
            this.layoutControlItem23.Size = new System.Drawing.Size(523, 34);
            this.layoutControlItem23.Text = "Not";
            this.layoutControlItem23.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem23.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem26
            // 
            this.layoutControlItem26.Control = this.cbCredit;
            this.layoutControlItem26.Location = new System.Drawing.Point(0, 174);
            this.layoutControlItem26.Name = "layoutControlItem26";
            this.layoutControlItem26.Size = new System.Drawing.Size(285, 34);
            this.layoutControlItem26.Text = "Kredi";
            this.layoutControlItem26.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem27
            // 
            this.layoutControlItem27.Control = this.cashKalan;
            this.layoutControlItem27.Location = new System.Drawing.Point(645, 0);
            this.layoutControlItem27.Name = "layoutControlItem27";
            this.layoutControlItem27.Size = new System.Drawing.Size(163, 35);
            this.layoutControlItem27.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem27.TextVisible = false;
            this.layoutControlItem27.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItem28
            // 
            this.layoutControlItem28.Control = this.creditKalan;
            this.layoutControlItem28.Location = new System.Drawing.Point(645, 35);
            this.layoutControlItem28.Name = "layoutControlItem28";
            this.layoutControlItem28.Size = new System.Drawing.Size(163, 35);
            this.layoutControlItem28.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem28.TextVisible = false;
            this.layoutControlItem28.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItem29
            // 
            this.layoutControlItem29.Control = this.ticketKalan;
            this.layoutControlItem29.Location = new System.Drawing.Point(645, 70);
            this.layoutControlItem29.Name = "layoutControlItem29";
            this.layoutControlItem29.Size = new System.Drawing.Size(163, 35);
            this.layoutControlItem29.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem29.TextVisible = false;
            this.layoutControlItem29.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItem30
            // 
            this.layoutControlItem30.Control = this.discountKalan;
            this.layoutControlItem30.Location = new System.Drawing.Point(645, 105);
            this.layoutControlItem30.Name = "layoutControlItem30";
            this.layoutControlItem30.Size = new System.Drawing.Size(163, 35);
            this.layoutControlItem30.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem30.TextVisible = false;
            this.layoutControlItem30.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItem31
            // 
            this.layoutControlItem31.Control = this.tableLayoutPanel1;
            this.layoutControlItem31.Location = new System.Drawing.Point(285, 174);
            this.layoutControlItem31.Name = "layoutControlItem31";
            this.layoutControlItem31.Size = new System.Drawing.Size(523, 240);
            this.layoutControlItem31.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem31.TextVisible = false;
            // 
            // layoutControlItem16
            // 
            this.layoutControlItem16.Control = this.openTablesLabel;
            this.layoutControlItem16.CustomizationFormText = "Bakiye:";
            this.layoutControlItem16.Location = new System.Drawing.Point(0, 105);
            this.layoutControlItem16.MaxSize = new System.Drawing.Size(285, 0);
            this.layoutControlItem16.MinSize = new System.Drawing.Size(285, 33);
            this.layoutControlItem16.Name = "layoutControlItem16";
            this.layoutControlItem16.Size = new System.Drawing.Size(285, 69);
            this.layoutControlItem16.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem16.Text = "Açık Masa:";
            this.layoutControlItem16.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem16.TextSize = new System.Drawing.Size(158, 16);
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
            this.emptySpaceItem1.Location = new System.Drawing.Point(251, 821);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(124, 48);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem7
            // 
            this.layoutControlItem7.Control = this.simpleButton1;
            this.layoutControlItem7.CustomizationFormText = "layoutControlItem7";
            this.layoutControlItem7.Location = new System.Drawing.Point(1040, 821);
            this.layoutControlItem7.MaxSize = new System.Drawing.Size(170, 42);
            this.layoutControlItem7.MinSize = new System.Drawing.Size(170, 42);
            this.layoutControlItem7.Name = "layoutControlItem7";
            this.layoutControlItem7.Size = new System.Drawing.Size(170, 48);
            this.layoutControlItem7.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem7.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem7.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem7.TextVisible = false;
            // 
            // layoutControlGroup6
            // 
            this.layoutControlGroup6.CustomizationFormText = "Ödemeler";
            this.layoutControlGroup6.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem17});
            this.layoutControlGroup6.Location = new System.Drawing.Point(251, 171);
            this.layoutControlGroup6.Name = "layoutControlGroup6";
            this.layoutControlGroup6.Size = new System.Drawing.Size(959, 210);
            this.layoutControlGroup6.Text = "Ödemeler";
            // 
            // layoutControlItem17
            // 
            this.layoutControlItem17.Control = this.gridPayments;
            this.layoutControlItem17.CustomizationFormText = "layoutControlItem17";
            this.layoutControlItem17.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem17.MinSize = new System.Drawing.Size(129, 38);
            this.layoutControlItem17.Name = "layoutControlItem17";
            this.layoutControlItem17.Size = new System.Drawing.Size(953, 184);
            this.layoutControlItem17.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem17.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem17.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem17.TextVisible = false;
            // 
            // layoutControlGroup3
            // 
            this.layoutControlGroup3.CustomizationFormText = "Müşteri Kartı";
            this.layoutControlGroup3.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem4,
            this.layoutControlItem6,
            this.layoutControlItem2,
            this.layoutControlItem5,
            this.layoutControlItem1,
            this.layoutControlItem3,
            this.layoutControlItem9,
            this.layoutControlItem10,
            this.layoutControlItem25,
            this.emptySpaceItem2,
            this.layoutControlItem33,
            this.layoutControlItem36,
            this.layoutControlItem34,
            this.layoutControlItem20,
            this.layoutControlItem35,
            this.layTurmobSorgula});
            this.layoutControlGroup3.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup3.Name = "layoutControlGroup3";
            this.layoutControlGroup3.Size = new System.Drawing.Size(1210, 171);
            this.layoutControlGroup3.Text = "Müşteri Kartı";
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this.customerNameText;
            this.layoutControlItem4.CustomizationFormText = "Adı:";
            this.layoutControlItem4.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem4.MaxSize = new System.Drawing.Size(323, 37);
            this.layoutControlItem4.MinSize = new System.Drawing.Size(323, 37);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new System.Drawing.Size(323, 37);
            this.layoutControlItem4.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem4.Text = "Kod - Ad /Telefon:";
            this.layoutControlItem4.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem4.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem6
            // 
            this.layoutControlItem6.Control = this.adressText1;
            this.layoutControlItem6.CustomizationFormText = "Adres:";
            this.layoutControlItem6.Location = new System.Drawing.Point(0, 74);
            this.layoutControlItem6.MaxSize = new System.Drawing.Size(323, 37);
            this.layoutControlItem6.MinSize = new System.Drawing.Size(323, 37);
            this.layoutControlItem6.Name = "layoutControlItem6";
            this.layoutControlItem6.Size = new System.Drawing.Size(323, 37);
            this.layoutControlItem6.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem6.Text = "Adres:";
            this.layoutControlItem6.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem6.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this.addressText2;
            this.layoutControlItem2.CustomizationFormText = " ";
            this.layoutControlItem2.Location = new System.Drawing.Point(323, 74);
            this.layoutControlItem2.MinSize = new System.Drawing.Size(63, 31);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new System.Drawing.Size(289, 37);
            this.layoutControlItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem2.Text = "sadfa";
            this.layoutControlItem2.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem2.TextVisible = false;
            // 
            // layoutControlItem5
            // 
            this.layoutControlItem5.Control = this.taxNoText;
            this.layoutControlItem5.CustomizationFormText = "Vergi No:";
            this.layoutControlItem5.Location = new System.Drawing.Point(0, 37);
            this.layoutControlItem5.MaxSize = new System.Drawing.Size(323, 37);
            this.layoutControlItem5.MinSize = new System.Drawing.Size(323, 37);
            this.layoutControlItem5.Name = "layoutControlItem5";
            this.layoutControlItem5.Size = new System.Drawing.Size(323, 37);
            this.layoutControlItem5.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem5.Text = "Vergi No/Dairesi:";
            this.layoutControlItem5.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem5.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.taxOfficeText;
            this.layoutControlItem1.CustomizationFormText = "Vergi Dairesi:";
            this.layoutControlItem1.Location = new System.Drawing.Point(323, 37);
            this.layoutControlItem1.MaxSize = new System.Drawing.Size(223, 0);
            this.layoutControlItem1.MinSize = new System.Drawing.Size(223, 31);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(223, 37);
            this.layoutControlItem1.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem1.Text = "Vergi Dairesi:";
            this.layoutControlItem1.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextVisible = false;
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this.phoneText;
            this.layoutControlItem3.CustomizationFormText = "Telefon:";
            this.layoutControlItem3.Location = new System.Drawing.Point(323, 0);
            this.layoutControlItem3.MaxSize = new System.Drawing.Size(223, 0);
            this.layoutControlItem3.MinSize = new System.Drawing.Size(223, 31);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(289, 37);
            this.layoutControlItem3.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem3.Text = "Telefon:";
            this.layoutControlItem3.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem3.TextVisible = false;
            // 
            // layoutControlItem9
            // 
            this.layoutControlItem9.Control = this.customerCodeText;
            this.layoutControlItem9.CustomizationFormText = "Kart No";
            this.layoutControlItem9.Location = new System.Drawing.Point(612, 37);
            this.layoutControlItem9.MinSize = new System.Drawing.Size(176, 37);
            this.layoutControlItem9.Name = "layoutControlItem9";
            this.layoutControlItem9.Size = new System.Drawing.Size(293, 37);
            this.layoutControlItem9.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem9.Text = "Kart No";
            this.layoutControlItem9.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem9.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem10
            // 
            this.layoutControlItem10.Control = this.txtFullName;
            this.layoutControlItem10.CustomizationFormText = "Ünvan";
            this.layoutControlItem10.Location = new System.Drawing.Point(612, 0);
            this.layoutControlItem10.MaxSize = new System.Drawing.Size(546, 37);
            this.layoutControlItem10.MinSize = new System.Drawing.Size(546, 37);
            this.layoutControlItem10.Name = "layoutControlItem10";
            this.layoutControlItem10.Size = new System.Drawing.Size(546, 37);
            this.layoutControlItem10.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem10.Text = "Ünvan";
            this.layoutControlItem10.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem10.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem25
            // 
            this.layoutControlItem25.Control = this.cbCategory;
            this.layoutControlItem25.Location = new System.Drawing.Point(612, 74);
            this.layoutControlItem25.MaxSize = new System.Drawing.Size(293, 37);
            this.layoutControlItem25.MinSize = new System.Drawing.Size(293, 37);
            this.layoutControlItem25.Name = "layoutControlItem25";
            this.layoutControlItem25.Size = new System.Drawing.Size(293, 37);
            this.layoutControlItem25.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem25.Text = "Kategori";
            this.layoutControlItem25.TextSize = new System.Drawing.Size(158, 16);
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            this.emptySpaceItem2.Location = new System.Drawing.Point(1158, 0);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(46, 145);
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem33
            // 
            this.layoutControlItem33.Control = this.txtAdi;
            this.layoutControlItem33.Location = new System.Drawing.Point(0, 111);
            this.layoutControlItem33.Name = "layoutControlItem33";
            this.layoutControlItem33.Size = new System.Drawing.Size(323, 34);
            this.layoutControlItem33.Text = "***Fatura*** Adı / Soyadı";
            this.layoutControlItem33.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem36
            // 
            this.layoutControlItem36.Control = this.txtSoyadi;
            this.layoutControlItem36.Location = new System.Drawing.Point(323, 111);
            this.layoutControlItem36.Name = "layoutControlItem36";
            this.layoutControlItem36.Size = new System.Drawing.Size(289, 34);
            this.layoutControlItem36.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem36.TextVisible = false;
            // 
            // layoutControlItem34
            // 
            this.layoutControlItem34.Control = this.txtEPosta;
            this.layoutControlItem34.Location = new System.Drawing.Point(612, 111);
            this.layoutControlItem34.Name = "layoutControlItem34";
            this.layoutControlItem34.Size = new System.Drawing.Size(546, 34);
            this.layoutControlItem34.Text = "E Posta";
            this.layoutControlItem34.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem20
            // 
            this.layoutControlItem20.Control = this.discountText;
            this.layoutControlItem20.CustomizationFormText = "İskonto Oranı";
            this.layoutControlItem20.Location = new System.Drawing.Point(905, 37);
            this.layoutControlItem20.MaxSize = new System.Drawing.Size(253, 0);
            this.layoutControlItem20.MinSize = new System.Drawing.Size(253, 31);
            this.layoutControlItem20.Name = "layoutControlItem20";
            this.layoutControlItem20.Size = new System.Drawing.Size(253, 37);
            this.layoutControlItem20.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem20.Text = "İskonto Oranı";
            this.layoutControlItem20.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem20.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layoutControlItem35
            // 
            this.layoutControlItem35.Control = this.txtTicariSicilNo;
            this.layoutControlItem35.Location = new System.Drawing.Point(905, 74);
            this.layoutControlItem35.Name = "layoutControlItem35";
            this.layoutControlItem35.Size = new System.Drawing.Size(253, 37);
            this.layoutControlItem35.Text = "Ticari Sicil No";
            this.layoutControlItem35.TextSize = new System.Drawing.Size(158, 16);
            // 
            // layTurmobSorgula
            // 
            this.layTurmobSorgula.Control = this.btnTurmobSorgula;
            this.layTurmobSorgula.Location = new System.Drawing.Point(546, 37);
            this.layTurmobSorgula.Name = "layTurmobSorgula";
            this.layTurmobSorgula.Size = new System.Drawing.Size(66, 37);
            this.layTurmobSorgula.TextSize = new System.Drawing.Size(0, 0);
            this.layTurmobSorgula.TextVisible = false;
            // 
            // layoutControlItem22
            // 
            this.layoutControlItem22.Control = this.simpleButton7;
            this.layoutControlItem22.CustomizationFormText = "layoutControlItem22";
            this.layoutControlItem22.Location = new System.Drawing.Point(815, 821);
            this.layoutControlItem22.MaxSize = new System.Drawing.Size(225, 42);
            this.layoutControlItem22.MinSize = new System.Drawing.Size(225, 42);
            this.layoutControlItem22.Name = "layoutControlItem22";
            this.layoutControlItem22.Size = new System.Drawing.Size(225, 48);
            this.layoutControlItem22.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem22.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem22.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem22.TextVisible = false;
            // 
            // layoutControlItem24
            // 
            this.layoutControlItem24.Control = this.simpleButton2;
            this.layoutControlItem24.Location = new System.Drawing.Point(591, 821);
            this.layoutControlItem24.MaxSize = new System.Drawing.Size(224, 42);
            this.layoutControlItem24.MinSize = new System.Drawing.Size(224, 42);
            this.layoutControlItem24.Name = "layoutControlItem24";
            this.layoutControlItem24.Size = new System.Drawing.Size(224, 48);
            this.layoutControlItem24.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem24.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem24.TextVisible = false;
            // 
            // layoutControlItem32
            // 
            this.layoutControlItem32.Control = this.cbxEFauraUser;
            this.layoutControlItem32.Location = new System.Drawing.Point(0, 821);
            this.layoutControlItem32.Name = "layoutControlItem32";
            this.layoutControlItem32.Size = new System.Drawing.Size(251, 48);
            this.layoutControlItem32.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem32.TextVisible = false;
            // 
            // layoutControlItem37
            // 
            this.layoutControlItem37.Control = this.btnPuan;
            this.layoutControlItem37.Location = new System.Drawing.Point(375, 821);
            this.layoutControlItem37.Name = "layoutControlItem37";
            this.layoutControlItem37.Size = new System.Drawing.Size(216, 48);
            this.layoutControlItem37.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem37.TextVisible = false;
            // 
            // DebitCardView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1212, 871);
            this.Controls.Add(this.layoutControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "DebitCardView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Müşteri Kartı";
            this.Shown += new System.EventHandler(this.DebitCardView_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtSoyadi.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAdi.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtTicariSicilNo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEPosta.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxEFauraUser.Properties)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbCredit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCategory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.edDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.discountText.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFullName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.customerCodeText.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPayments)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPayments)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridBill)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDebit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.adressText1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.addressText2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.taxNoText.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.customerNameText.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.phoneText.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.taxOfficeText.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditCash.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditCredit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditTicket.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.calcEditDiscount.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem21)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutitem123)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem19)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem18)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem23)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem26)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem27)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem28)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem29)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem30)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem31)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem17)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem25)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem33)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem36)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem34)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem20)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem35)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layTurmobSorgula)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem22)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem24)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem32)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem37)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraEditors.TextEdit taxNoText;
        private DevExpress.XtraEditors.TextEdit customerNameText;
        private DevExpress.XtraEditors.TextEdit phoneText;
        private DevExpress.XtraEditors.TextEdit taxOfficeText;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup2;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup3;
        private DevExpress.XtraEditors.TextEdit adressText1;
        private DevExpress.XtraEditors.TextEdit addressText2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem7;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraGrid.GridControl gridDebit;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem11;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn4;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn3;
        private DevExpress.XtraGrid.GridControl gridBill;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem12;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup4;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn5;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn6;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn7;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem13;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem14;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem15;
        private DevExpress.XtraGrid.GridControl gridPayments;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPayments;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem17;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup5;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup6;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn8;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn9;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn10;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn11;
        private DevExpress.XtraEditors.LabelControl totalDebitLabel;
        private DevExpress.XtraEditors.LabelControl totalPaymetLabel;
        private DevExpress.XtraLayout.LayoutControlItem layoutitem123;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem19;
        private DevExpress.XtraEditors.LabelControl balanceLabel;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem18;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem7;
        private DevExpress.XtraEditors.SimpleButton simpleButton6;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem21;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem9;
        private DevExpress.XtraEditors.SimpleButton simpleButton7;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem22;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn12;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem8;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn13;
        private DevExpress.XtraEditors.TextEdit customerCodeText;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem9;
        private DevExpress.XtraEditors.TextEdit txtFullName;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem10;
        private DevExpress.XtraEditors.CalcEdit discountText;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem20;
        private DevExpress.XtraEditors.TextEdit edDescription;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem23;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn14;
        private DevExpress.XtraEditors.SimpleButton simpleButton2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem24;
        private DevExpress.XtraEditors.MRUEdit cbCategory;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem25;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraEditors.CalcEdit cbCredit;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem26;
        private DevExpress.XtraEditors.SimpleButton discountKalan;
        private DevExpress.XtraEditors.SimpleButton ticketKalan;
        private DevExpress.XtraEditors.SimpleButton creditKalan;
        private DevExpress.XtraEditors.SimpleButton cashKalan;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem27;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem28;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem29;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem30;
        private DevExpress.XtraEditors.CalcEdit calcEditCash;
        private DevExpress.XtraEditors.CalcEdit calcEditCredit;
        private DevExpress.XtraEditors.CalcEdit calcEditTicket;
        private DevExpress.XtraEditors.CalcEdit calcEditDiscount;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraEditors.SimpleButton btnOdemeAl;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem31;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn15;
        private DevExpress.XtraEditors.LabelControl openTablesLabel;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem16;
        private DevExpress.XtraEditors.ToggleSwitch cbxEFauraUser;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem32;
        private DevExpress.XtraEditors.TextEdit txtEPosta;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem34;
        private DevExpress.XtraEditors.TextEdit txtSoyadi;
        private DevExpress.XtraEditors.TextEdit txtAdi;
        private DevExpress.XtraEditors.TextEdit txtTicariSicilNo;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem33;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem36;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem35;
        private DevExpress.XtraEditors.SimpleButton btnPuan;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem37;
        private System.Windows.Forms.CheckBox chckAvans;
        private DevExpress.XtraEditors.SimpleButton btnTurmobSorgula;
        private DevExpress.XtraLayout.LayoutControlItem layTurmobSorgula;
    }
}
