/*
 * Windows Forms window that scrapes full-exchange coin listings from a web site, filters them by
 * the user's criteria and shows the matches in a grid. On load, a background thread reads the
 * category list and hands it to the UI through Invoke. Start runs RefreshData on a worker thread,
 * using a snapshot of the filter controls taken by GetParameters. RefreshData parses each selected
 * category page with HtmlAgilityPack, merges matches into allProducts by URL and pushes the list
 * to OnGetData after each category; OnFinished then arms timer1, whose tick starts the next pass.
 * The button, timer and closing handlers all act on the shared thread field according to its
 * ThreadState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Threading;
using System.Net;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Drawing;
using HtmlAgilityPack;
using PELSAVEL.TopCoins.Delegates;
using ThreadState = System.Threading.ThreadState;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace PELSAVEL.TopCoins
{
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private WebBrowser webBrowser1;
        private Panel panel1;
        private CheckBox autoScroll;
        private NumericUpDown priceMax;
        private NumericUpDown checkInterval;
        private NumericUpDown priceMin;
        private Label label1;
        private Label label8;
        private CheckBox checkAll;
        private Button btnStart;
        private TextBox txtKeywords;
        private NumericUpDown nuLeftTo;
        private NumericUpDown nuLeftFrom;
        private Label label5;
        private Label label4;
        private GroupBox groupBox6;
        private CheckBox chkIsFreight;
        private Button btnContact;
        private GroupBox groupBox5;
        private GroupBox groupBox4;
        private GroupBox groupBox3;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private CheckedListBox chkCategory;
        private DataGridView dataGridView1;
        private WebBrowser webBrowser2;
        private System.Windows.Forms.Timer timer1;
        private DataGridViewLinkColumn Column3;
        private DataGridViewImageColumn Column1;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column6;
        private DataGridViewTextBoxColumn Column2;
        private Label lblInfo;
        /// <summary>
        /// Worker that runs RefreshData; a new Thread is created for every pass because a Thread
        /// object cannot be started twice.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Filled once by GetCategories on a background thread, then passed to OnGetCategories,
        /// which lists these same objects in chkCategory so GetParameters can cast the checked
        /// items back to category.
        /// </summary>
        List<category> categories = new List<category>();
        /// <summary>
        /// Accumulates products across the categories of a pass and, unless autoScroll is checked,
        /// across timer passes too; the worker writes it and OnGetData reads it while the worker is
        /// blocked inside Invoke.
        /// </summary>
        List<product> allProducts = new List<product>();

        public MainForm()
        {
            InitializeComponent();
            this.Text = Properties.Resources.AppName;
            // Columns are not generated from bound data; OnGetData fills the six designer columns
            // cell by cell, by index.
            dataGridView1.AutoGenerateColumns = false;
            this.dataGridView1.ReadOnly = true;
            // Runs after InitializeComponent, so this replaces the designer's 23-pixel rows with
            // 100-pixel rows sized for the 100x100 thumbnails.
            this.dataGridView1.RowTemplate.Height = 100;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: advertising browsers, a left panel of filter groups, the result grid
        /// and a status label. The grid's column order (name, image, coins, left, freight,
        /// category) must match the cell indexes used in OnGetData and
        /// dataGridView1_CellContentClick. checkInterval allows 1 to 60 seconds; timer1's 5000 ms
        /// interval is overwritten in OnFinished before the timer is ever started.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.webBrowser1 = new WebBrowser();
            this.panel1 = new Panel();
            this.webBrowser2 = new WebBrowser();
            this.groupBox1 = new GroupBox();
            this.checkAll = new CheckBox();
            this.chkCategory = new CheckedListBox();
            this.groupBox6 = new GroupBox();
            this.chkIsFreight = new CheckBox();
            this.btnContact = new Button();
            this.btnStart = new Button();
            this.groupBox5 = new GroupBox();
            this.nuLeftFrom = new NumericUpDown();
            this.label4 = new Label();
            this.label5 = new Label();
            this.nuLeftTo = new NumericUpDown();
            this.groupBox4 = new GroupBox();
            this.txtKeywords = new TextBox();
            this.groupBox3 = new GroupBox();
            this.priceMin = new NumericUpDown();
            this.priceMax = new NumericUpDown();
            this.label8 = new Label();
            this.label1 = new Label();
            this.groupBox2 = new GroupBox();
            this.checkInterval = new NumericUpDown();
            this.autoScroll = new CheckBox();
            this.dataGridView1 = new DataGridView();
            this.Column3 = new DataGridViewLinkColumn();
            this.Column1 = new DataGridViewImageColumn();
            this.Column4 = new DataGridViewTextBoxColumn();
            this.Column5 = new DataGridViewTextBoxColumn();
            this.Column6 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lblInfo = new Label();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nuLeftFrom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nuLeftTo)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.priceMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.priceMax)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Top;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(1008, 90);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.Url = new Uri("http://www.vendor.example/topad.html", UriKind.Absolute);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.webBrowser2);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.groupBox6);
            this.panel1.Controls.Add(this.btnContact);
            this.panel1.Controls.Add(this.btnStart);
            this.panel1.Controls.Add(this.groupBox5);
            this.panel1.Controls.Add(this.groupBox4);
            this.panel1.Controls.Add(this.groupBox3);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Dock = DockStyle.Left;
            this.panel1.Location = new Point(0, 90);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(160, 582);
            this.panel1.TabIndex = 1;
            // 
            // webBrowser2
            // 
            this.webBrowser2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.webBrowser2.Location = new Point(1, 540);
            this.webBrowser2.MinimumSize = new Size(20, 20);
            this.webBrowser2.Name = "webBrowser2";
            this.webBrowser2.Size = new Size(156, 42);
            this.webBrowser2.TabIndex = 96;
            this.webBrowser2.Url = new Uri("http://www.vendor.example/leftad.html", UriKind.Absolute);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkAll);
            this.groupBox1.Controls.Add(this.chkCategory);
            this.groupBox1.Dock = DockStyle.Top;
            this.groupBox1.Location = new Point(0, 271);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(160, 231);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "检索分类";
            // 
            // checkAll
            // 
            this.checkAll.AutoSize = true;
            this.checkAll.Checked = true;
            this.checkAll.CheckState = CheckState.Checked;
            this.checkAll.Location = new Point(64, 16);
            this.checkAll.Name = "checkAll";
            this.checkAll.Size = new Size(78, 16);
            this.checkAll.TabIndex = 14;
            this.checkAll.Text = "全选/反选";
            this.checkAll.UseVisualStyleBackColor = true;
            this.checkAll.CheckedChanged += new EventHandler(this.checkAll_CheckedChanged);
            // 
            // chkCategory
            // 
            this.chkCategory.CheckOnClick = true;
            this.chkCategory.FormattingEnabled = true;
            this.chkCategory.Location = new Point(16, 36);
            this.chkCategory.Name = "chkCategory";
            this.chkCategory.Size = new Size(126, 180);
            this.chkCategory.TabIndex = 15;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.chkIsFreight);
            this.groupBox6.Dock = DockStyle.Top;
            this.groupBox6.Location = new Point(0, 221);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new Size(160, 50);
            this.groupBox6.TabIndex = 11;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "包邮";
            // 
            // chkIsFreight
            // 
            this.chkIsFreight.AutoSize = true;
            this.chkIsFreight.Location = new Point(7, 23);
            this.chkIsFreight.Name = "chkIsFreight";
            this.chkIsFreight.Size = new Size(36, 16);
            this.chkIsFreight.TabIndex = 12;
            this.chkIsFreight.Text = "是";
            this.chkIsFreight.UseVisualStyleBackColor = true;
            // 
            // btnContact
            // 
            this.btnContact.Location = new Point(97, 511);
            this.btnContact.Name = "btnContact";
            this.btnContact.Size = new Size(62, 23);
            this.btnContact.TabIndex = 17;
            this.btnContact.Text = "联系我们";
            this.btnContact.UseVisualStyleBackColor = true;
            this.btnContact.Click += new EventHandler(this.btnContact_Click);
            // 
            // btnStart
            // 
            this.btnStart.Location = new Point(0, 511);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(62, 23);
            this.btnStart.TabIndex = 16;
            this.btnStart.Text = "开始读取";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.nuLeftFrom);
            this.groupBox5.Controls.Add(this.label4);
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.Controls.Add(this.nuLeftTo);
            this.groupBox5.Dock = DockStyle.Top;
            this.groupBox5.Location = new Point(0, 166);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new Size(160, 55);
            this.groupBox5.TabIndex = 8;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "剩余数量";
            // 
            // nuLeftFrom
            // 
            this.nuLeftFrom.Location = new Point(21, 20);
            this.nuLeftFrom.Maximum = new decimal(new int[] { 999999, 0, 0, 0 });
            this.nuLeftFrom.Name = "nuLeftFrom";
            this.nuLeftFrom.Size = new Size(53, 21);
            this.nuLeftFrom.TabIndex = 9;
            this.nuLeftFrom.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(78, 23);
            this.label4.Name = "label4";
            this.label4.Size = new Size(17, 12);
            this.label4.TabIndex = 86;
            this.label4.Text = "到";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(5, 24);
            this.label5.Name = "label5";
            this.label5.Size = new Size(17, 12);
            this.label5.TabIndex = 86;
            this.label5.Text = "从";
            // 
            // nuLeftTo
            // 
            this.nuLeftTo.Location = new Point(100, 21);
            this.nuLeftTo.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.nuLeftTo.Name = "nuLeftTo";
            this.nuLeftTo.Size = new Size(59, 21);
            this.nuLeftTo.TabIndex = 10;
            this.nuLeftTo.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.txtKeywords);
            this.groupBox4.Dock = DockStyle.Top;
            this.groupBox4.Location = new Point(0, 113);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(160, 53);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "关键字";
            // 
            // txtKeywords
            // 
            this.txtKeywords.Location = new Point(7, 20);
            this.txtKeywords.Name = "txtKeywords";
            this.txtKeywords.Size = new Size(148, 21);
            this.txtKeywords.TabIndex = 7;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.priceMin);
            this.groupBox3.Controls.Add(this.priceMax);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Dock = DockStyle.Top;
            this.groupBox3.Location = new Point(0, 55);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(160, 58);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "价格区间（淘金币）";
            // 
            // priceMin
            // 
            this.priceMin.Increment = new decimal(new int[] { 1000, 0, 0, 0 });
            this.priceMin.Location = new Point(16, 25);
            this.priceMin.Maximum = new decimal(new int[] { 999999, 0, 0, 0 });
            this.priceMin.Name = "priceMin";
            this.priceMin.Size = new Size(53, 21);
            this.priceMin.TabIndex = 4;
            // 
            // priceMax
            // 
            this.priceMax.Increment = new decimal(new int[] { 1000, 0, 0, 0 });
            this.priceMax.Location = new Point(95, 26);
            this.priceMax.Maximum = new decimal(new int[] { 999999, 0, 0, 0 });
            this.priceMax.Name = "priceMax";
            this.priceMax.Size = new Size(59, 21);
            this.priceMax.TabIndex = 5;
            this.priceMax.Value = new decimal(new int[] { 99999, 0, 0, 0 });
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(73, 28);
            this.label8.Name = "label8";
            this.label8.Size = new Size(17, 12);
            this.label8.TabIndex = 86;
            this.label8.Text = "到";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0, 28);
            this.label1.Name = "label1";
            this.label1.Size = new Size(17, 12);
            this.label1.TabIndex = 86;
            this.label1.Text = "从";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkInterval);
            this.groupBox2.Controls.Add(this.autoScroll);
            this.groupBox2.Dock = DockStyle.Top;
            this.groupBox2.Location = new Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(160, 55);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "读取频率（秒）";
            // 
            // checkInterval
            // 
            this.checkInterval.Location = new Point(17, 20);
            this.checkInterval.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
            this.checkInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.checkInterval.Name = "checkInterval";
            this.checkInterval.Size = new Size(53, 21);
            this.checkInterval.TabIndex = 1;
            this.checkInterval.Value = new decimal(new int[] { 3, 0, 0, 0 });
            // 
            // autoScroll
            // 
            this.autoScroll.AutoSize = true;
            this.autoScroll.Checked = true;
            this.autoScroll.CheckState = CheckState.Checked;
            this.autoScroll.Location = new Point(82, 22);
            this.autoScroll.Name = "autoScroll";
            this.autoScroll.Size = new Size(72, 16);
            this.autoScroll.TabIndex = 2;
            this.autoScroll.Text = "自动滚屏";
            this.autoScroll.UseVisualStyleBackColor = true;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.BackgroundColor = SystemColors.Control;
            this.dataGridView1.ColumnHeadersHeight = 40;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.Column3,
            this.Column1,
            this.Column4,
            this.Column5,
            this.Column6,
            this.Column2});
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.Dock = DockStyle.Fill;
            this.dataGridView1.Location = new Point(160, 90);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new Size(848, 551);
            this.dataGridView1.TabIndex = 2;
            this.dataGridView1.CellContentClick += new DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            // 
            // Column3
            // 
            this.Column3.DataPropertyName = "name";
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.Column3.DefaultCellStyle = dataGridViewCellStyle2;
            this.Column3.HeaderText = "产品名称";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            this.Column3.Width = 290;
            // 
            // Column1
            // 
            this.Column1.DataPropertyName = "LocalImage";
            this.Column1.HeaderText = "图片";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column4
            // 
            this.Column4.DataPropertyName = "coins";
            this.Column4.HeaderText = "全额兑换金币";
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            this.Column4.Width = 120;
            // 
            // Column5
            // 
            this.Column5.DataPropertyName = "left";
            this.Column5.HeaderText = "剩余数量";
            this.Column5.Name = "Column5";
            this.Column5.ReadOnly = true;
            // 
            // Column6
            // 
            this.Column6.DataPropertyName = "freight";
            this.Column6.HeaderText = "运费";
            this.Column6.Name = "Column6";
            this.Column6.ReadOnly = true;
            this.Column6.Width = 80;
            // 
            // Column2
            // 
            this.Column2.DataPropertyName = "categoryname";
            this.Column2.HeaderText = "类别";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // timer1
            // 
            this.timer1.Interval = 5000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // lblInfo
            // 
            this.lblInfo.Dock = DockStyle.Bottom;
            this.lblInfo.Location = new Point(160, 641);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(848, 31);
            this.lblInfo.TabIndex = 3;
            this.lblInfo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 672);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new EventHandler(this.MainForm_Load);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nuLeftFrom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nuLeftTo)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.priceMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.priceMax)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }

        private void btnContact_Click(object sender, EventArgs e)
        {
            // Hands the fixed home-page address to the shell, which opens it with the default
            // handler.
            Process.Start("http://www.vendor.example");
        }

        /// <summary>
        /// Worker-thread body; paras must be the ThreadParameters built by GetParameters. Each
        /// selected category costs one page download, plus one image download per kept item, and
        /// every UI update goes through Invoke.
        /// </summary>
        private void RefreshData(object paras)
        {
            ThreadParameters para = paras as ThreadParameters;
            category cat = null;
            int coin = 0;
            int count = 0;
            string freight = "";
            string name = "";
            string sales = "";
            product newProduct = null;

            // With no categories checked, the loop is skipped and only OnFinished runs, which
            // re-arms the timer.
            for (int i = 0; i < para.SelectedCategories.Count; i++)
            {
                cat = para.SelectedCategories[i];
                string categoryId = cat.id;
                // GetHtml returns an empty string on any failure, so a failed download parses to a
                // document without the list and falls into the branch with no ul.
                string htmlSource = GetHtml(string.Format("http://taojinbi.taobao.com/home/full_exchange_home.htm?spm=a1z01.1000834.0.107.CDGFYK&category_id={0}&coin=0", categoryId));

                HtmlDocument doc = new HtmlDocument();

                //加载要解析的HTML代码
                doc.LoadHtml(htmlSource);

                //获取<ul class="full-goods-list">元素
                HtmlNode ul = doc.DocumentNode.SelectSingleNode("//ul[@class='full-goods-list']");
                HtmlNode node = null;
                if (ul != null)
                {
                    HtmlNodeCollection nodeCollection = ul.SelectNodes("li");
                    if (nodeCollection != null && nodeCollection.Count > 0)
                    {
                        foreach (HtmlNode child in nodeCollection)
                        {
                            // Only list items that have the full-exchange price span are
                            // considered; other items are skipped without affecting any state.
                            if (child.SelectSingleNode("a/p[@class='modes']/span[@class='mode4 J_Mode']") != null)//兑换产品
                            {
                                coin = 0;
                                node = child.SelectSingleNode("a/p[@class='modes']/span[@class='mode4 J_Mode']");
                                if (node != null)
                                {
                                    // Strips the bracket and coin suffix, so "(5000淘金币)" parses to
                                    // 5000; when parsing fails, TryParse leaves coin at 0.
                                    int.TryParse(node.InnerText.Replace("(", "").Replace("淘金币)", ""), out coin);
                                }

                                node = child.SelectSingleNode("a/p[@class='title']");
                                if (node != null)
                                {
                                    name = node.InnerText;
                                }
                                else
                                {
                                    name = "";
                                }

                                count = 0;
                                node = child.SelectSingleNode("a/p[@class='modes']/span[@class='left-num']/span[@class='red']");
                                if (node != null)
                                {
                                    // A missing or non-numeric count stays 0, which fails the
                                    // count range unless nuLeftFrom is set to 0.
                                    int.TryParse(node.InnerText, out count);
                                }

                                node = child.SelectSingleNode("a/p[@class='price qz-price']/span[@class='favorable']");
                                if (node != null)
                                {
                                    // Removes the freight label word and surrounding spaces so
                                    // that the free-shipping text can be compared exactly below
                                    // and in OnGetData.
                                    freight = node.InnerText.Replace("运费", "").Trim();
                                }
                                else
                                {
                                    freight = "";
                                }


                                // Every filter below can only turn isValidate off. Example with
                                // the default limits 0–99999 coins and 1–1000 left: an item priced
                                // at 5000 with 3 left passes. The price and count bounds are
                                // inclusive.
                                bool isValidate = false;
                                //满足查询条件才加入集合中
                                if (coin >= para.MinPrice && coin <= para.MaxPrice)
                                {
                                    isValidate = true;
                                }
                                else
                                {
                                    isValidate = false;
                                }

                                // An empty keyword disables this test; string.Contains is ordinal
                                // and case-sensitive.
                                if (para.Keywords != "" && !name.Contains(para.Keywords))
                                {
                                    isValidate = false;
                                }

                                if (count < para.MinCount || count > para.MaxCount)
                                {
                                    isValidate = false;
                                }

                                // With the free-shipping box checked, an item is kept only if its
                                // trimmed freight text equals the free-shipping marker exactly.
                                if (para.IsFree && freight != "包邮")
                                {
                                    isValidate = false;
                                }

                                if (isValidate)
                                {
                                    // Sales text is read only for kept items and is stored without
                                    // being parsed.
                                    node = child.SelectSingleNode("a/p[@class='g_price']/span[@class='salescount']");
                                    if (node != null)
                                    {
                                        sales = node.InnerText;
                                    }
                                    else
                                    {
                                        sales = "";
                                    }

                                    newProduct = new product()
                                    {
                                        categoryname = cat.name,
                                        categoryid = categoryId,
                                        url = child.SelectSingleNode("a").Attributes["href"].Value.Replace("&amp;", "&"),
                                        name = name,
                                        freight = freight,
                                        image = child.SelectSingleNode("a/img").Attributes["src"].Value,
                                        sales = sales,
                                    };
                                    //下载图片
                                    using (WebResponse response = WebRequest.Create(newProduct.image).GetResponse())
                                    using (Image img = Image.FromStream(response.GetResponseStream()))
                                    {
                                        // GetThumbnailImage returns a new image, so the thumbnail
                                        // stays valid after the using blocks dispose the response
                                        // and the source image.
                                        newProduct.LocalImage = img.GetThumbnailImage(100, 100, null, IntPtr.Zero);
                                    }

                                    newProduct.coins = coin.ToString();
                                    newProduct.left = count;

                                    // Items are matched by URL. For an item already seen in an
                                    // earlier category or an earlier pass, only its remaining
                                    // count is refreshed; its price, name and freight keep the
                                    // values from the first time it was found.
                                    product oldProduct = allProducts.Find(p => p.url == newProduct.url);
                                    if (oldProduct == null)
                                    {
                                        allProducts.Add(newProduct);
                                    }
                                    else
                                    {
                                        oldProduct.left = newProduct.left;
                                    }
                                }
                            }
                        }
                        // Invoke blocks until the UI thread has finished OnGetData. The whole
                        // accumulated list is passed, so the grid shows every category read so
                        // far.
                        this.Invoke(new OnGetData(OnGetData), cat.name, allProducts);
                    }
                    else
                    {
                        // A null list makes OnGetData return without touching the grid, so an
                        // empty or failed category leaves the previous rows in place.
                        this.Invoke(new OnGetData(OnGetData), "", null);
                    }
                }
                else
                {
                    this.Invoke(new OnGetData(OnGetData), "", null);
                }
                doc = null;
            }
            // Runs once after every selected category has been handled; it re-arms the timer for
            // the next pass.
            this.Invoke(new OnFinished(OnFinished));
        }

        /// <summary>
        /// 获取网页的源代码
        /// </summary>
        private string GetHtml(string url)
        {
            // A null header list means only the User-Agent header is sent.
            return GetHtml(url, null);
        }

        /// <summary>
        /// 获取网页的源代码
        /// </summary>
        private string GetHtml(string url, List<string> header)
        {
            // Any failure, whether network, HTTP status or URL, is swallowed and returned as an
            // empty string, which callers parse as an empty page.
            try
            {
                WebClient myWebClient = new WebClient();
                // WebHeaderCollection.Add(string) takes a single "name:value" string.
                myWebClient.Headers.Add("User-Agent:Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.11 (KHTML, like Gecko) Chrome/23.0.1271.97 Safari/537.11");
                if (header != null)
                {
                    foreach (string str in header)
                    {
                        myWebClient.Headers.Add(str);
                    }
                }

                byte[] myDataBuffer = myWebClient.DownloadData(url);
                // The bytes are decoded with the machine's default code page, not with any charset
                // the response declares.
                string html = Encoding.Default.GetString(myDataBuffer);
                return html;
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// 获取类别集合
        /// </summary>
        private void GetCategories()
        {
            // Runs on the background thread started in MainForm_Load, so this download does not
            // block the window.
            string htmlSource = GetHtml("http://taojinbi.taobao.com/home/full_exchange_home.htm");

            HtmlDocument doc = new HtmlDocument();

            //加载要解析的HTML代码
            doc.LoadHtml(htmlSource);
            HtmlNode content = doc.GetElementbyId("content");
            if (content != null)
            {
                HtmlNodeCollection result = content.SelectSingleNode("//ul[@class='full-subnav-list']").SelectNodes("li/a");
                category cat;
                foreach (HtmlNode node in result)
                {
                    // Only links whose li parent has no class attribute are taken; items that
                    // carry a class are not added.
                    if (node.ParentNode.Attributes["class"] == null)//非子类型
                    {
                        cat = new category()
                        {
                            id = Regex.Match(node.Attributes["href"].Value, @"category_id=(\d+)").Groups[1].Value,
                            name = node.InnerText.Replace("\t", "").Replace("\r", "").Replace("\n", "")
                        };

                        this.categories.Add(cat);
                    }
                }
            }
            doc = null;
            // Invoked even when no content element is found, so the Start button is enabled with
            // whatever list was built.
            this.Invoke(new OnGetCategories(OnGetCategories), this.categories);
        }


        /// <summary>
        /// Runs on the UI thread after a pass. The interval is in seconds, so 3 becomes 3000 ms,
        /// and the next tick starts the next pass.
        /// </summary>
        private void OnFinished()
        {
            timer1.Interval = Convert.ToInt32(checkInterval.Value) * 1000;
            timer1.Enabled = true;
            timer1.Start();
            lblInfo.Text = string.Format("搜索完成。共{0}条记录", dataGridView1.Rows.Count);
        }

        /// <summary>
        /// Lists the categories, checks each one and enables Start, which MainForm_Load disabled.
        /// The list box shows each item's ToString text.
        /// </summary>
        private void OnGetCategories(List<category> categories)
        {
            chkCategory.Items.Clear();
            for (int i = 0; i < categories.Count; i++)
            {
                chkCategory.Items.Add(categories[i]);
                chkCategory.SetItemChecked(i, true);
            }
            btnStart.Enabled = true;
        }

        /// <summary>
        /// Rebuilds the grid from scratch on every call from the full product list. The row Tag
        /// keeps the product so that clicks can find its URL.
        /// </summary>
        private void OnGetData(string categoryName, List<product> pro)
        {
            if (pro == null)
            {
                return;
            }

            int rowIndex = 0;
            dataGridView1.Rows.Clear();
            lblInfo.Text = string.Format("正在搜索{0}分类...找到{1}条记录", categoryName, pro.Count);
            foreach (product p in pro)
            {
                rowIndex = dataGridView1.Rows.Add();
                dataGridView1.Rows[rowIndex].Cells[0].Value = p.name;
                dataGridView1.Rows[rowIndex].Cells[1].Value = p.LocalImage;
                dataGridView1.Rows[rowIndex].Cells[2].Value = p.coins;
                dataGridView1.Rows[rowIndex].Cells[3].Value = p.left;
                dataGridView1.Rows[rowIndex].Cells[4].Value = p.freight;
                dataGridView1.Rows[rowIndex].Cells[5].Value = p.categoryname;

                // Free-shipping rows are shown in red; the text must match exactly, just as in the
                // filter.
                if (p.freight == "包邮")
                {
                    dataGridView1.Rows[rowIndex].DefaultCellStyle.ForeColor = Color.Red;
                }

                dataGridView1.Rows[rowIndex].Tag = p;
            }

            // The glyph marks the remaining-count column as descending; the row order itself comes
            // from DataGridViewComparer built on that column.
            this.dataGridView1.Columns[3].HeaderCell.SortGlyphDirection = SortOrder.Descending;
            this.dataGridView1.Sort(new DataGridViewComparer(this.dataGridView1.Columns[3]));
            // Lets the window repaint and handle input between the blocking Invoke calls from the
            // worker.
            Application.DoEvents();
        }

        /// <summary>
        /// Copies the filter values on the UI thread, so the worker never reads controls. The
        /// decimal casts drop any fraction; nuLeftTo stops at 99999 while nuLeftFrom allows up to
        /// 999999.
        /// </summary>
        private ThreadParameters GetParameters()
        {
            ThreadParameters para = new ThreadParameters();
            List<category> selectedcategories = new List<category>();
            for (int i = 0; i < chkCategory.CheckedItems.Count; i++)
            {
                selectedcategories.Add(chkCategory.CheckedItems[i] as category);
            }
            para.SelectedCategories = selectedcategories;
            para.MinPrice = (int)priceMin.Value;
            para.MaxPrice = (int)priceMax.Value;
            para.Keywords = txtKeywords.Text;
            para.MinCount = (int)nuLeftFrom.Value;
            para.MaxCount = (int)nuLeftTo.Value;
            para.IsFree = chkIsFreight.Checked;
            return para;
        }

        /// <summary>
        /// Starts a new pass only when the previous worker is not running. The timer is stopped
        /// until OnFinished re-arms it, so passes never overlap.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (thread.ThreadState == ThreadState.Unstarted
                || thread.ThreadState == ThreadState.Stopped)
            {
                if (autoScroll.Checked)
                {
                    // With autoScroll checked, each pass rebuilds the list from scratch; otherwise
                    // the merge by URL keeps items from earlier passes.
                    this.allProducts.Clear();
                }
                thread = new Thread(new ParameterizedThreadStart(RefreshData));
                thread.IsBackground = true;
                thread.Start(GetParameters());
                timer1.Stop();
                timer1.Enabled = false;
            }
        }

        /// <summary>
        /// The button caption doubles as the run state: the start caption means idle or suspended,
        /// and any other caption means a pass or the timer is active.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if (btnStart.Text == "开始读取")
            {
                btnStart.Focus();
                // On the first click a thread is created only so that its ThreadState can be
                // tested below.
                if (thread == null)
                {
                    thread = new Thread(new ParameterizedThreadStart(RefreshData));
                    thread.IsBackground = true;
                }

                // A new background thread reports Background|Unstarted. Starting a run clears the
                // grid and the list, stops any pending tick and begins a fresh pass.
                if (thread.ThreadState == (ThreadState.Background | ThreadState.Unstarted) || thread.ThreadState == ThreadState.Stopped)
                {
                    dataGridView1.Rows.Clear();
                    allProducts.Clear();
                    timer1.Stop();
                    timer1.Enabled = false;
                    thread = new Thread(new ParameterizedThreadStart(RefreshData));
                    thread.IsBackground = true;
                    thread.Start(GetParameters());
                    btnStart.Text = "停止读取";
                    SetControlState(false);
                    return;
                }
                // Continues a worker that an earlier stop click suspended in the middle of a pass,
                // keeping the rows it had already collected.
                if (thread.ThreadState == (ThreadState.Background | ThreadState.Suspended))
                {
                    thread.Resume();
                    btnStart.Text = "停止读取";
                    SetControlState(false);
                }
            }
            else
            {
                // The worker has already finished and only the timer is pending, so stopping just
                // disarms the timer.
                if (thread != null && thread.ThreadState == ThreadState.Stopped)
                {
                    timer1.Stop();
                    timer1.Enabled = false;
                    btnStart.Text = "开始读取";
                    SetControlState(true);
                    lblInfo.Text = string.Format("搜索完成。共{0}条记录", dataGridView1.Rows.Count);
                    return;
                }

                // The worker is still in a pass; it is suspended rather than ended, so a later
                // start click can resume it.
                if (thread != null)
                {
                    thread.Suspend();
                    timer1.Stop();
                    timer1.Enabled = false;
                    btnStart.Text = "开始读取";
                    SetControlState(true);
                    lblInfo.Text = string.Format("搜索完成。共{0}条记录", dataGridView1.Rows.Count);
                }
            }
        }

        /// <summary>
        /// Filter groups are locked while a run is active, so the controls on screen match the
        /// snapshot the worker is using.
        /// </summary>
        private void SetControlState(bool isEnable)
        {
            groupBox1.Enabled = isEnable;
            groupBox2.Enabled = isEnable;
            groupBox3.Enabled = isEnable;
            groupBox4.Enabled = isEnable;
            groupBox5.Enabled = isEnable;
            groupBox6.Enabled = isEnable;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Aborts only a worker whose state is exactly Background, that is, one that is running
            // and not suspended or blocked.
            if(thread!=null && thread.IsAlive && thread.ThreadState == ThreadState.Background)
            {
                thread.Abort();
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Start stays disabled until OnGetCategories has filled the category list.
            btnStart.Enabled = false;
            Thread workThread = new Thread(GetCategories);
            workThread.IsBackground = true;
            workThread.Start();
        }

        private void checkAll_CheckedChanged(object sender, EventArgs e)
        {
            // Sets every category to the state of the select-all box, whether it is being checked
            // or cleared.
            for (int i = 0; i < this.chkCategory.Items.Count; i++)
            {
                chkCategory.SetItemChecked(i, this.checkAll.Checked);
            }
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only the name and image columns open the product page; the product comes from the
            // row Tag set in OnGetData.
            if (e.ColumnIndex == 0 || e.ColumnIndex == 1)
            {
                product prod = this.dataGridView1.Rows[e.RowIndex].Tag as product;
                Uri target;
                // Only absolute http or https URLs are passed to the shell; anything else is
                // ignored.
                if (Uri.TryCreate(prod.url, UriKind.Absolute, out target)
                    && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(prod.url);
                }
            }
        }
    }

}
