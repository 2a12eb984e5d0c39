using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Media;
using System.Threading;
using BingDownloader.Properties;

namespace BingDownloader
{
    /// <summary>
    /// A form to show the bing image
    /// </summary>
    class ImageForm : Form
    {
        /// <summary>
        /// Standard Win32 message codes, handled in WndProc below.
        /// </summary>
        private const int WM_NCLBUTTONDBLCLK = 0xA3;
        private const int WM_NCHITTEST = 0x84;

        private System.ComponentModel.IContainer components;
        private Button buttonClose;
        private System.Windows.Forms.Timer timer1;

        SoundPlayer _fadein = new SoundPlayer(Resources.Fadein);
        SoundPlayer _fadeout = new SoundPlayer(Resources.Fadeout);
        /// <summary>
        /// Opacity starts at 0, so the timer fades the window in while the sound plays. Play
        /// returns at once and the sound continues on its own.
        /// </summary>
        public ImageForm()
        {
            InitializeComponent();
            _fadein.Play();
            timer1.Start();
        }

        /// <summary>
        /// components owns timer1, so the timer is disposed here. The two SoundPlayers are not in
        /// the container, so they are disposed on their own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                _fadein.Dispose();
                _fadeout.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonClose = new Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonClose.BackColor = System.Drawing.Color.Transparent;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.FlatAppearance.BorderSize = 0;
            this.buttonClose.FlatStyle = FlatStyle.Flat;
            this.buttonClose.Image = Resources.closenormal;
            this.buttonClose.Location = new System.Drawing.Point(412, 2);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(24, 24);
            this.buttonClose.TabIndex = 84;
            this.buttonClose.UseVisualStyleBackColor = false;
            this.buttonClose.MouseLeave += new EventHandler(this.buttonClose_MouseLeave);
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            this.buttonClose.MouseHover += new EventHandler(this.buttonClose_MouseHover);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 25;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // ImageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 280);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImageForm";
            this.Opacity = 0D;
            this.Padding = new Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.ImageForm_FormClosing);
            this.ResumeLayout(false);
        }

        #region Assembly Attribute Accessors

        /// <summary>
        /// Falls back to a file name taken from CodeBase, which is a URI, when there is no
        /// non-empty title.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        /// <summary>
        /// Runs every 25 ms and adds 0.1 per tick. A value of 0.8 does not pass the check, so the
        /// fade ends near 0.9 after about nine ticks, roughly 225 ms.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (Opacity > .8)
            {
                timer1.Stop();
                return;
            }
            Opacity += 0.1;
        }

        /// <summary>
        /// Returning HTCAPTION (2) for every hit test lets the borderless window be dragged from
        /// anywhere on it. The close button is a child window with its own hit test, so it still
        /// gets clicks.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // A caption double-click is swallowed here and never reaches the default handler, so
            // it cannot maximize or restore the window.
            if (m.Msg == WM_NCLBUTTONDBLCLK)
            {
                m.Result = new IntPtr( 1);
                return;
            }
            else if (m.Msg == WM_NCHITTEST)
            {
                m.Result = new IntPtr(2);
                return;
            }

            base.WndProc(ref m);
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread and blocks it. Opacity drops 0.1 every 25 ms until it is at most
        /// 0.1, which from about 0.9 takes eight steps, roughly 200 ms. Closing during the fade-in
        /// starts from a lower value. The form closes without reaching 0.
        /// </summary>
        private void ImageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _fadeout.Play();
            while (Opacity > 0.1)
            {
                Opacity -= 0.1;
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// MouseHover fires only after the pointer rests on the button, so the bright image appears
        /// after a short delay. MouseLeave restores the normal one.
        /// </summary>
        private void buttonClose_MouseHover(object sender, EventArgs e)
        {
            buttonClose.Image = Resources.closebright;
        }

        private void buttonClose_MouseLeave(object sender, EventArgs e)
        {
            buttonClose.Image = Resources.closenormal;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
