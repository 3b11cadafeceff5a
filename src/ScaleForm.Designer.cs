namespace ScalesView
{
    partial class ScaleForm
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
            this.lNet = new System.Windows.Forms.Label();
            this.lScaleName = new System.Windows.Forms.Label();
            this.pBackground = new System.Windows.Forms.Panel();
            this.pWeight = new System.Windows.Forms.Panel();
            this.tWeight = new System.Windows.Forms.Label();
            this.lScaleID = new System.Windows.Forms.Label();
            this.lInterface = new System.Windows.Forms.Label();
            this.lConnection = new System.Windows.Forms.Label();
            this.timer300mS = new System.Windows.Forms.Timer(this.components);
            this.pBackground.SuspendLayout();
            this.pWeight.SuspendLayout();
            this.SuspendLayout();
            // 
            // lNet
            // 
            this.lNet.AutoSize = true;
            this.lNet.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lNet.Location = new System.Drawing.Point(2, 58);
            this.lNet.Name = "lNet";
            this.lNet.Size = new System.Drawing.Size(42, 19);
            this.lNet.TabIndex = 17;
            this.lNet.Text = "NET";
            this.lNet.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lNet_MouseDoubleClick);
            // 
            // lScaleName
            // 
            this.lScaleName.AutoSize = true;
            this.lScaleName.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lScaleName.Location = new System.Drawing.Point(3, 15);
            this.lScaleName.Name = "lScaleName";
            this.lScaleName.Size = new System.Drawing.Size(87, 18);
            this.lScaleName.TabIndex = 4;
            this.lScaleName.Text = "ScaleName";
            this.lScaleName.Click += new System.EventHandler(this.lScaleName_Click);
            this.lScaleName.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lScaleName_MouseDoubleClick);
            // 
            // pBackground
            // 
            this.pBackground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pBackground.Controls.Add(this.pWeight);
            this.pBackground.Controls.Add(this.lScaleID);
            this.pBackground.Controls.Add(this.lNet);
            this.pBackground.Controls.Add(this.lScaleName);
            this.pBackground.Controls.Add(this.lInterface);
            this.pBackground.Controls.Add(this.lConnection);
            this.pBackground.Location = new System.Drawing.Point(7, 8);
            this.pBackground.Name = "pBackground";
            this.pBackground.Size = new System.Drawing.Size(227, 125);
            this.pBackground.TabIndex = 18;
            this.pBackground.Paint += new System.Windows.Forms.PaintEventHandler(this.pBackground_Paint);
            this.pBackground.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pBackground_MouseDoubleClick);
            // 
            // pWeight
            // 
            this.pWeight.BackColor = System.Drawing.Color.White;
            this.pWeight.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pWeight.Controls.Add(this.tWeight);
            this.pWeight.Location = new System.Drawing.Point(47, 37);
            this.pWeight.Name = "pWeight";
            this.pWeight.Size = new System.Drawing.Size(172, 63);
            this.pWeight.TabIndex = 20;
            this.pWeight.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pWeight_MouseDoubleClick);
            // 
            // tWeight
            // 
            this.tWeight.Font = new System.Drawing.Font("Arial Narrow", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tWeight.Location = new System.Drawing.Point(-1, 0);
            this.tWeight.Name = "tWeight";
            this.tWeight.Size = new System.Drawing.Size(172, 57);
            this.tWeight.TabIndex = 19;
            this.tWeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.tWeight.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tWeight_MouseDoubleClick);
            // 
            // lScaleID
            // 
            this.lScaleID.AutoSize = true;
            this.lScaleID.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lScaleID.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.lScaleID.Location = new System.Drawing.Point(3, 0);
            this.lScaleID.Name = "lScaleID";
            this.lScaleID.Size = new System.Drawing.Size(21, 15);
            this.lScaleID.TabIndex = 18;
            this.lScaleID.Text = "ID:";
            this.lScaleID.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lScaleID_MouseDoubleClick);
            // 
            // lInterface
            // 
            this.lInterface.AutoSize = true;
            this.lInterface.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lInterface.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lInterface.Location = new System.Drawing.Point(3, 103);
            this.lInterface.Name = "lInterface";
            this.lInterface.Size = new System.Drawing.Size(28, 15);
            this.lInterface.TabIndex = 15;
            this.lInterface.Text = "???";
            this.lInterface.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lInterface_MouseDoubleClick);
            // 
            // lConnection
            // 
            this.lConnection.AutoSize = true;
            this.lConnection.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lConnection.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lConnection.Location = new System.Drawing.Point(97, 103);
            this.lConnection.Name = "lConnection";
            this.lConnection.Size = new System.Drawing.Size(71, 15);
            this.lConnection.TabIndex = 12;
            this.lConnection.Text = "Connection";
            this.lConnection.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lConnection_MouseDoubleClick);
            // 
            // timer300mS
            // 
            this.timer300mS.Enabled = true;
            this.timer300mS.Interval = 300;
            this.timer300mS.Tick += new System.EventHandler(this.timer300mS_Tick);
            // 
            // ScaleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(240, 142);
            this.ControlBox = false;
            this.Controls.Add(this.pBackground);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "ScaleForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScaleForm_FormClosing);
            this.Load += new System.EventHandler(this.ScaleForm_Load);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ScaleForm_MouseDoubleClick);
            this.pBackground.ResumeLayout(false);
            this.pBackground.PerformLayout();
            this.pWeight.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lNet;
        private System.Windows.Forms.Label lScaleName;
        private System.Windows.Forms.Panel pBackground;
        private System.Windows.Forms.Label lInterface;
        private System.Windows.Forms.Label lConnection;
        private System.Windows.Forms.Timer timer300mS;
        private System.Windows.Forms.Label lScaleID;
        private System.Windows.Forms.Panel pWeight;
        private System.Windows.Forms.Label tWeight;
    }
}
