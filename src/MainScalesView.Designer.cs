namespace ScalesView
{
    partial class MainScalesView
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainScalesView));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.MenuSearchNewScales = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolPortCaption = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPort = new System.Windows.Forms.ToolStripTextBox();
            this.timForScan = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuSearchNewScales,
            this.MenuAbout,
            this.MenuHelp,
            this.toolPortCaption,
            this.menuPort});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.ShowItemToolTips = true;
            this.menuStrip1.Size = new System.Drawing.Size(914, 58);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // MenuSearchNewScales
            // 
            this.MenuSearchNewScales.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MenuSearchNewScales.Image = global::ScalesView.Properties.Resources.S50;
            this.MenuSearchNewScales.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MenuSearchNewScales.Name = "MenuSearchNewScales";
            this.MenuSearchNewScales.Size = new System.Drawing.Size(299, 54);
            this.MenuSearchNewScales.Text = " Поиск оборудования";
            this.MenuSearchNewScales.ToolTipText = " Поиск подключенного оборудования";
            this.MenuSearchNewScales.Click += new System.EventHandler(this.MenuSearchNewScales_Click);
            // 
            // MenuAbout
            // 
            this.MenuAbout.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.MenuAbout.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MenuAbout.Image = global::ScalesView.Properties.Resources.A50;
            this.MenuAbout.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MenuAbout.Name = "MenuAbout";
            this.MenuAbout.Size = new System.Drawing.Size(209, 54);
            this.MenuAbout.Text = "О программе";
            this.MenuAbout.ToolTipText = "О программе";
            this.MenuAbout.Visible = false;
            this.MenuAbout.Click += new System.EventHandler(this.MenuAbout_Click);
            // 
            // MenuHelp
            // 
            this.MenuHelp.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.MenuHelp.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MenuHelp.Image = global::ScalesView.Properties.Resources.H50;
            this.MenuHelp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MenuHelp.Name = "MenuHelp";
            this.MenuHelp.Size = new System.Drawing.Size(161, 54);
            this.MenuHelp.Text = "Справка";
            this.MenuHelp.ToolTipText = "Справка";
            this.MenuHelp.Click += new System.EventHandler(this.MenuHelp_Click);
            // 
            // toolPortCaption
            // 
            this.toolPortCaption.AutoSize = false;
            this.toolPortCaption.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.toolPortCaption.Name = "toolPortCaption";
            this.toolPortCaption.ShowShortcutKeys = false;
            this.toolPortCaption.Size = new System.Drawing.Size(79, 54);
            this.toolPortCaption.Text = "Порт:";
            this.toolPortCaption.Visible = false;
            // 
            // menuPort
            // 
            this.menuPort.AutoToolTip = true;
            this.menuPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.menuPort.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.menuPort.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.menuPort.Name = "menuPort";
            this.menuPort.Size = new System.Drawing.Size(70, 54);
            this.menuPort.Text = "65536";
            this.menuPort.ToolTipText = "IP порт";
            this.menuPort.Visible = false;
            // 
            // timForScan
            // 
            this.timForScan.Interval = 60000;
            this.timForScan.Tick += new System.EventHandler(this.timForScan_Tick);
            // 
            // MainScalesView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(914, 380);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainScalesView";
            this.Text = "ScalesView 100";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainScalesView_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResizeEnd += new System.EventHandler(this.MainScalesView_ResizeEnd);
            this.SizeChanged += new System.EventHandler(this.MainScalesView_SizeChanged);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem MenuSearchNewScales;
        private System.Windows.Forms.ToolStripMenuItem MenuAbout;
        private System.Windows.Forms.Timer timForScan;
        private System.Windows.Forms.ToolStripMenuItem MenuHelp;
        private System.Windows.Forms.ToolStripTextBox menuPort;
        private System.Windows.Forms.ToolStripMenuItem toolPortCaption;

    }
}
