/*
 * Shows one tile's reading in large type in a fixed dialog. The constructor fills the name and ID
 * labels and runs one tick at once, so the first frame already has a weight. It then starts a 300
 * ms timer. Each tick pulls the weight text, LED state and colour from the same ScaleForm, so the
 * dialog holds no reading of its own.
 */
using System;
using System.Windows.Forms;

namespace ScalesView
{
    /// <summary>
    /// Enlarged view of one tile, shown modally. A timer copies the tile's weight text, NET
    /// indicator and colour, so it follows the tile's own worker.
    /// </summary>
    public class ScaleSingleView : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label lScaleName;
        private Label lScaleID;
        private Label lNet;
        private Panel pWeight;
        private Label tWeight;
        private Timer timer300mS;
        private ScaleForm mScaleForm;
        private KeyConfig mKey;

        /// <summary>
        /// The timer was created inside components, so disposing the container here also stops its
        /// ticks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lScaleName = new System.Windows.Forms.Label();
            this.lScaleID = new System.Windows.Forms.Label();
            this.lNet = new System.Windows.Forms.Label();
            this.pWeight = new System.Windows.Forms.Panel();
            this.tWeight = new System.Windows.Forms.Label();
            this.timer300mS = new System.Windows.Forms.Timer(this.components);
            this.pWeight.SuspendLayout();
            this.SuspendLayout();
            // 
            // lScaleName
            // 
            this.lScaleName.AutoSize = true;
            this.lScaleName.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lScaleName.Location = new System.Drawing.Point(10, 40);
            this.lScaleName.Name = "lScaleName";
            // 
            // lScaleID
            // 
            this.lScaleID.AutoSize = true;
            this.lScaleID.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lScaleID.Location = new System.Drawing.Point(10, 10);
            this.lScaleID.Name = "lScaleID";
            // 
            // lNet
            // 
            this.lNet.AutoSize = true;
            this.lNet.Font = new System.Drawing.Font("Arial", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lNet.Location = new System.Drawing.Point(10, 140);
            this.lNet.Name = "lNet";
            this.lNet.Text = "NET";
            // 
            // pWeight
            // 
            this.pWeight.BackColor = System.Drawing.Color.White;
            this.pWeight.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pWeight.Controls.Add(this.tWeight);
            this.pWeight.Location = new System.Drawing.Point(110, 90);
            this.pWeight.Name = "pWeight";
            this.pWeight.Size = new System.Drawing.Size(520, 140);
            // 
            // tWeight
            // 
            this.tWeight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tWeight.Font = new System.Drawing.Font("Arial Narrow", 72F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tWeight.Name = "tWeight";
            this.tWeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // timer300mS
            // 
            this.timer300mS.Interval = 300;
            this.timer300mS.Tick += new System.EventHandler(this.timer300mS_Tick);
            // 
            // ScaleSingleView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(644, 244);
            this.Controls.Add(this.pWeight);
            this.Controls.Add(this.lNet);
            this.Controls.Add(this.lScaleID);
            this.Controls.Add(this.lScaleName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScaleSingleView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.pWeight.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ScaleSingleView(string _name, string _sn, ScaleForm _scaleForm, KeyConfig _key)
        {
            InitializeComponent();
            mScaleForm = _scaleForm;
            mKey = _key;
            Text = _name;
            lScaleName.Text = _name;
            // With an empty serial number the ID label stays blank rather than showing a bare "ID:
            // ".
            lScaleID.Text = _sn == "" ? "" : string.Format("ID: {0}", _sn);
            timer300mS_Tick(this, EventArgs.Empty);
            timer300mS.Start();
        }

        private void timer300mS_Tick(object sender, EventArgs e)
        {
            tWeight.Text = mScaleForm.GetScaleWeight();
            // NET is lit only for LED state 2; any other value hides it.
            lNet.Visible = mScaleForm.GetScaleLeds() == 2;
            BackColor = mScaleForm.GetBackColor();
        }
    }
}
