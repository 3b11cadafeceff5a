/*
 * Hosts one child window per detected scale inside an MDI parent, and keeps window geometry, hot
 * keys and the scale list in files through ScalesSaver. On load it restores those settings,
 * falling back to defaults and writing them back when a restore returns zero or less. The search
 * menu closes idle scale windows, runs a scale search on the UI thread into mScaleData, then turns
 * each result into a new window or a reconnect of an existing one. Resizing and maximizing re-lay
 * the children in a grid and record the normal-state size and location, which are saved on close.
 * F_Load is the splash shown while loading or searching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;


namespace ScalesView
{
    public partial class MainScalesView : Form
    {
        /// <summary>
        /// Scale windows in creation order; a window's index here decides its grid cell in
        /// ReplaceScalesWindows and CreateScaleForm.
        /// </summary>
        public List<ScaleForm> mScaleForm = new List<ScaleForm>();
        public FormSizes mFormSizes;
        public KeyConfig mKeys;
        public ScalesList mScalesRegsList;
        public ChangePort mChangePort = null;
        /// <summary>
        /// Latest search results, replaced as a whole by StartScaleSearch and read by
        /// AddScaleFromList under a lock.
        /// </summary>
        private List<ScaleData> mScaleData = new List<ScaleData>();
        private const bool AutoSearch = false;
        private const bool AddNewScaleOnStart = true;
        private const int MinXSize = 860;
        private const int MinYSize = 260;
        /// <summary>
        /// Next free grid cell after the last scale window, used to keep the port window from
        /// covering the windows.
        /// </summary>
        private Point MaxPoint = new Point();
        private Thread ThreadProcessSearch = null;
        /// <summary>
        /// The single help window; it is recreated only after the user closes it and it is
        /// disposed.
        /// </summary>
        private F_Help mHelp = null;

        public MainScalesView()
        {
            InitializeComponent();
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            int ret;
            string progVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Text = String.Format("{0} v{1}", GlobalSettings.Name, progVer);
            menuPort.Visible = GlobalSettings.isTCP_En;
            toolPortCaption.Visible = GlobalSettings.isTCP_En;

            if (ScalesSaver.RestoreForm(out mFormSizes) <= 0)
            {
                mFormSizes = new FormSizes();
                if (!ScalesSaver.StoreForm(mFormSizes))
                {
                    Messages.MessageError("Ошибка сохранения файла параметров (E7001)");
                    Close();
                }
            }
            // When the stored version differs from the running assembly, the hot keys are reset to
            // defaults and written out before RestoreKeys reads them back below.
            if (mFormSizes.Version != progVer)
            {
                mFormSizes.Version = progVer;
                mKeys = new KeyConfig();
                if (!ScalesSaver.StoreKeys(mKeys))
                {
                    Messages.MessageError("Ошибка сохранения файла параметров (E7002)");
                    Close();
                }
            }
            // Загрузить расположение окна программы
            Location = new Point(mFormSizes.LastLocation.X, mFormSizes.LastLocation.Y); // позиция окна
            // Each dimension is clamped to the minimum, so a stored 500x900 opens as 860x900.
            Size = new Size(Math.Max(MinXSize, mFormSizes.LastSize.Width), Math.Max(MinYSize, mFormSizes.LastSize.Height)); // размер окна
            // загрузить горячие клавиши
            if (ScalesSaver.RestoreKeys(out mKeys) <= 0)
            {
                mKeys = new KeyConfig();
                if (!ScalesSaver.StoreKeys(mKeys))
                {
                    Messages.MessageError("Ошибка сохранения файла параметров (E7003)");
                    Close();
                }
            }
            
            ret = ScalesSaver.RestoreScales(out mScalesRegsList);
            if (ret <= 0)
            {
                // Zero means nothing was read and defaults are used silently; a negative value
                // also shows a warning first.
                if(ret<0)Messages.MessageWarning("Ошибка чтения файла параметров весов (E7005)");
                mScalesRegsList = new ScalesList();
                if (!ScalesSaver.StoreScales(mScalesRegsList))
                {
                    Messages.MessageError("Ошибка сохранения файла параметров (E7004)");
                    Close();
                }
            }
            F_Load FL = new F_Load();
            FL.Show();
            FL.Update();
            // пуск окон
            if (mFormSizes.SearchPort < 100) mFormSizes.SearchPort = 5001;
            // Only StartScaleSearch fills mScaleData, so this adds windows for whatever results
            // that list already holds.
            AddScaleFromList();
            FL.Close();
            Cursor = System.Windows.Forms.Cursors.Default;
            // Shows the port after the fix-up above, so a stored port below 100 appears as 5001.
            menuPort.Text = mFormSizes.SearchPort.ToString();

            timForScan.Start();
        }
        public void StoreDefaultKeys(KeyConfig _key)
        {
            if (!ScalesSaver.StoreKeys(_key))
            {
                Messages.MessageError("Ошибка сохранения файла параметров горячих клавиш.");
                Close();
            }
        }
        private void MainScalesView_FormClosing(object sender, FormClosingEventArgs e)
        {
            ScalesSaver.StoreForm(mFormSizes);
        }
        private void MainScalesView_ResizeEnd(object sender, EventArgs e)
        {
            Size size = this.Size;
            if (size.Width < MinXSize || size.Height < MinYSize)
            {
                int x = Math.Max(MinXSize, size.Width);
                int y = Math.Max(MinYSize, size.Height);
                this.Size = new Size(x, y);
            }
            ReplaceScalesWindows();
        }
        private void ReplaceScalesWindows()
        {
            Size size = this.Size;
            // Number of columns that fit the window, never less than one. With 3 columns, window
            // index 4 lands in column 4 % 3 = 1, row 4 / 3 = 1.
            int XPos = (size.Width + 10) / ScaleForm.X_Size;
            if (XPos < 1) XPos = 1;
            for (int i = 0; i < mScaleForm.Count; ++i)
            {
                mScaleForm[i].Location = new Point((i % XPos) * ScaleForm.X_Size, (i / XPos) * ScaleForm.Y_Size);
            }
            MaxPoint = new Point((mScaleForm.Count % XPos) * ScaleForm.X_Size, (mScaleForm.Count / XPos) * ScaleForm.Y_Size);

            // Size and location are recorded only in the normal state, so maximized bounds never
            // overwrite the size restored on un-maximize.
            if (WindowState == FormWindowState.Normal)
            {
                mFormSizes.LastSize = Size;
                mFormSizes.LastLocation = Location;
            }
            if (mChangePort != null)
            {
                // Puts the port window at the top right, about 30 pixels in from the edge, but
                // never left of the next free grid cell.
                int Pos_X = Math.Max(MaxPoint.X, (this.ClientSize.Width - mChangePort.Size.Width - 30));
                int Pos_y = 0;
                mChangePort.Location = new Point(Pos_X, Pos_y);
            }
        }

        private void MainScalesView_SizeChanged(object sender, EventArgs e)
        {
            
            // mFormSizes is null until Form1_Load runs, and any exception here, including that
            // one, is swallowed.
            try
            {
                // On leaving the maximized state the last normal size is reapplied with the same
                // minimums; on entering it only the layout is redone.
                if (WindowState != FormWindowState.Maximized && mFormSizes.LastWinState == FormWindowState.Maximized)
                {
                    int x = Math.Max(MinXSize, mFormSizes.LastSize.Width);
                    int y = Math.Max(MinYSize, mFormSizes.LastSize.Height);
                    this.Size = new Size(x, y);
                    ReplaceScalesWindows();
                }
                else if (WindowState == FormWindowState.Maximized && mFormSizes.LastWinState != FormWindowState.Maximized)
                {
                    ReplaceScalesWindows();
                }
                // The state is recorded after the comparison, so the next change is compared
                // against this one.
                mFormSizes.LastWinState = WindowState;
            }
            catch { }
        }

        private void timForScan_Tick(object sender, EventArgs e)
        {
            // Stopping and starting again restarts the 60-second countdown; the tick does nothing
            // else.
            timForScan.Stop();
            timForScan.Start();
        }
        private bool StartBackgroundSearch(int _port)
        {
            try
            {
                // A background thread does not keep the process alive; false means creating or
                // starting the thread threw.
                ThreadProcessSearch = new Thread(() => { StartScaleSearch(_port, 1); });
                ThreadProcessSearch.IsBackground = true;
                ThreadProcessSearch.Start();
                return true;
            }
            catch { return false; }
        }
        private void StartScaleSearch(int _port, int _mode)
        {
            ScaleSearchList scaleSearch = new ScaleSearchList();
            lock (mScaleData)
            {
                // Mode 0 calls the overload taking a flag and does not use _port; any other mode
                // searches on _port.
                switch(_mode)
                {
                    case 0:
                        mScaleData = scaleSearch.GetScales(true);
                        break;

                    default:
                        mScaleData = scaleSearch.GetScales(_port);
                        break;
                }
                scaleSearch.StoreLog();
            }
        }
        private bool CreateScaleForm(ScaleInfo _si)
        {
            for (int i = 0; i < mScaleForm.Count; ++i)
            {
                // Duplicates are found by serial number, but an empty serial number never counts
                // as a duplicate, so such a scale always gets a new window.
                if ((mScaleForm[i].mScaleInfo.SN == _si.SN)&&(_si.SN != "")) return false;
            }
            ScaleForm myScaleForm = new ScaleForm(_si);
            int _xAdd = 0;
            int _yAdd = 0;
            if (mScaleForm.Count > 0)
            {
                // The new window's grid cell is shifted by the first window's current location, so
                // it lines up with the grid as it is now placed.
                Point tt = mScaleForm[0].Location;
                _xAdd = tt.X;
                _yAdd = tt.Y;
            }
            try
            {
                myScaleForm.MdiParent = this;
                Size size = this.Size;
                int XPos = (size.Width + 10) / ScaleForm.X_Size;
                if (XPos < 1) XPos = 1;
                // The cell index is the count before adding; with 3 columns and 4 existing windows
                // it is column 1, row 1.
                myScaleForm.Start_Location = new Point((mScaleForm.Count % XPos) * ScaleForm.X_Size + _xAdd, (mScaleForm.Count / XPos) * ScaleForm.Y_Size + _yAdd);
                myScaleForm.Show();
                // The window joins the list only after Show succeeds; on any exception a message
                // is shown and false is returned.
                mScaleForm.Add(myScaleForm);
            }
            catch
            {
                MessageBox.Show("Ошибка создания окна");
                return false;
            }

            return true;
        }
        private bool TryToChangeScaleConnect(ScaleInfo _si)
        {
            for (int i = 0; i < mScaleForm.Count; ++i)
            {
                // Only a window whose IsWork returns false is reconfigured, and only the first
                // such match.
                if ((mScaleForm[i].mScaleInfo.SN == _si.SN) && (!mScaleForm[i].IsWork()))
                {
                    // The driver is turned off and given 200 ms before the connection and baud
                    // rate change, then turned on so it uses the new values.
                    mScaleForm[i].SetEnableDriver(false);
                    Thread.Sleep(200);
                    mScaleForm[i].mScaleInfo.Connection = _si.Connection;
                    mScaleForm[i].mScaleInfo.ComBoude = _si.ComBoude;
                    mScaleForm[i].SetEnableDriver(true);
                    return true;
                }
            }
            return false;
        }
        private bool CloseIdleScales()
        {
            bool ret = false;
            // Walking backwards keeps indexes that are still to be visited valid after RemoveAt.
            for (int j = mScaleForm.Count - 1; j >= 0; --j)
            {
                if (!mScaleForm[j].IsWork())
                {
                    mScaleForm[j].SetEnableDriver(false);
                    System.Threading.Thread.Sleep(200);
                    mScaleForm[j].Close();
                    mScaleForm.RemoveAt(j);
                    ret = true;
                }
            }
            // This 200 ms pause runs even when no window was closed.
            System.Threading.Thread.Sleep(200);
            return ret;
        }
        private void MenuSearchNewScales_Click(object sender, EventArgs e)
        {
            F_Load FL;
            bool isClosed = CloseIdleScales();
            FL = new F_Load("Идет поиск...");
            FL.Show();
            FL.Update();
            // The port typed in the "Порт:" box becomes the stored one.
            int port;
            // Text that does not parse as an integer leaves the stored port unchanged.
            if (int.TryParse(menuPort.Text, out port)) mFormSizes.SearchPort = port;
            // The search runs on the UI thread, so the window stays unresponsive until it ends
            // while the splash is shown.
            if (GlobalSettings.isTCP_En)
                StartScaleSearch(mFormSizes.SearchPort, 1);
            else
                StartScaleSearch(mFormSizes.SearchPort, 0);
            // The grid is redone only when windows were removed, so the new windows fill the gaps.
            if (isClosed) ReplaceScalesWindows();
            AddScaleFromList();
            FL.Close();
            Cursor = System.Windows.Forms.Cursors.Default;
            timForScan.Start();
        }
        private void AddScaleFromList()   
        {
            lock (mScaleData)
            {
                for (int i = 0; i < mScaleData.Count; ++i)
                {
                    ScaleInfo si = new ScaleInfo(mKeys);
                    // Entries that LoadFromTCPSearch rejects are skipped; otherwise a new window
                    // is tried first and a reconnect of the existing one is used when that fails.
                    if (si.LoadFromTCPSearch(mScaleData[i]))
                    {
                        if (!CreateScaleForm(si)) TryToChangeScaleConnect(si);
                    }
                }
            }
        }

        private void MenuAbout_Click(object sender, EventArgs e)
        {

        }

        private void toolStripTextBox1_Click(object sender, EventArgs e)
        {

        }

        private void MenuHelp_Click(object sender, EventArgs e)
        {
            // The help file name depends on the build flag and is looked up in the current working
            // directory.
            string sHelpFile = GlobalSettings.isProgName100 ? "SV_support.htm" : "SV_BK_support.htm";
            string currentDirectory = Directory.GetCurrentDirectory();
            string filePath = Path.Combine(currentDirectory, sHelpFile);

            if (!File.Exists(filePath))
            {
                MessageBox.Show("Файл справки отсутствует!",
                               "Ошибка",
                               MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                return;
            }

            if (mHelp != null)
            {
                // A closed help window is disposed, so it is replaced; one that is still open is
                // brought to front.
                if (mHelp.IsDisposed) { 
                    mHelp = new F_Help(sHelpFile); 
                    mHelp.Show(); 
                }
                else
                {
                    mHelp.Focus();
                }
            }
            else
            {
                mHelp = new F_Help(sHelpFile);
                mHelp.Show();
            }
        }
    }
    /// <summary>
    /// Splash window with the application name, a caption and an optional progress bar; callers
    /// show it, call Update so it paints, do their work and close it.
    /// </summary>
    public class F_Load : Form
    {
        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox1;
        private Label lText;
        private Label lAppName;
        private ProgressBar pFinish;
        /// <summary>
        /// Tenths derived from the time passed in; zero, as in the other two constructors, hides
        /// the progress bar.
        /// </summary>
        private int FullTime;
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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lText = new System.Windows.Forms.Label();
            this.lAppName = new System.Windows.Forms.Label();
            this.pFinish = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::ScalesView.Properties.Resources.Syrifen_K;
            this.pictureBox1.InitialImage = global::ScalesView.Properties.Resources.Syrifen_K;
            this.pictureBox1.Location = new System.Drawing.Point(20, 9);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(128, 127);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lText
            // 
            this.lText.AutoSize = true;
            this.lText.Location = new System.Drawing.Point(172, 74);
            this.lText.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lText.Name = "lText";
            this.lText.Size = new System.Drawing.Size(91, 19);
            this.lText.TabIndex = 1;
            this.lText.Text = "Загрузка...";
            // 
            // lAppName
            // 
            this.lAppName.AutoSize = true;
            this.lAppName.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lAppName.Location = new System.Drawing.Point(173, 15);
            this.lAppName.Name = "lAppName";
            this.lAppName.Size = new System.Drawing.Size(164, 24);
            this.lAppName.TabIndex = 2;
            this.lAppName.Text = "ScalesView 100";
            // 
            // pFinish
            // 
            this.pFinish.Location = new System.Drawing.Point(162, 111);
            this.pFinish.Name = "pFinish";
            this.pFinish.Size = new System.Drawing.Size(171, 23);
            this.pFinish.TabIndex = 3;
            // 
            // F_Load
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(421, 146);
            this.ControlBox = false;
            this.Controls.Add(this.pFinish);
            this.Controls.Add(this.lAppName);
            this.Controls.Add(this.lText);
            this.Controls.Add(this.pictureBox1);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.Name = "F_Load";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.F_Load_FormClosing);
            this.Load += new System.EventHandler(this.F_Load_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private string sName = "Загрузка...";
        public F_Load(int _time)
        {
            InitializeComponent();
            FullTime = _time * 10;
        }
        public F_Load(string _name)
        {
            InitializeComponent();
            // Replaces the default caption, which F_Load_Load copies into the label.
            sName = _name;
        }
        public F_Load()
        {
            InitializeComponent();
        }
        private void F_Load_Load(object sender, EventArgs e)
        {
            pFinish.Visible = FullTime != 0;
            pFinish.Maximum = 100;
            lText.Text = sName;
            // Overrides the designer text with the configured name when the form loads.
            lAppName.Text = GlobalSettings.Name;
        }

        private void F_Load_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }
    }
}
