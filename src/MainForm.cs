/*
 * Fills the market list from BingHelper by index, then on Load registers BingObjectFound as
 * BingHelper's callback and starts fetching; FormClosing stops it. Each arrival comes in on an
 * image thread and is passed to the UI thread with BeginInvoke, where it bumps the caption count
 * and redraws if it is the selected market. ShowSelectedBingObject is the one place that brings
 * the picture, title, four topic links and the View and Save buttons in line with the selection.
 * The combo index doubles as the BingHelper index, so the list must keep BingHelper's order.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;

namespace BingDownloader
{
    /// <summary>
    /// The main window: lists the markets and shows, views and saves the selected market's image
    /// </summary>
    class MainForm : Form
    {
        private System.ComponentModel.IContainer components;
        private ComboBox comboBoxCountry;
        private Button buttonView;
        private Button buttonSave;
        private PictureBox pictureBoxImage;
        private Label labelImageName;
        private LinkLabel linkLabelHot1;
        private LinkLabel linkLabelHot2;
        private LinkLabel linkLabelHot3;
        private LinkLabel linkLabelHot4;

        /// <summary>
        /// Counts arrivals for the caption. It is only changed on the UI thread, so it needs no
        /// lock, and it is never reset, so each object is expected to be reported once.
        /// </summary>
        private int imagesFound;

        /// <summary>
        /// The countries are listed in constructor order, so an item's index is its GetBingObject
        /// index. The first one is selected.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            for (int i = 0; i < BingHelper.BingImagesCount; i++)
            {
                comboBoxCountry.Items.Add(BingHelper.GetBingObject(i).CountryName);
            }
            // The handler is already wired by InitializeComponent, so this runs
            // ShowSelectedBingObject once. With zero markets, setting index 0 would throw.
            comboBoxCountry.SelectedIndex = 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.components = new System.ComponentModel.Container();
            this.comboBoxCountry = new ComboBox();
            this.buttonView = new Button();
            this.buttonSave = new Button();
            this.pictureBoxImage = new PictureBox();
            this.labelImageName = new Label();
            this.linkLabelHot1 = new LinkLabel();
            this.linkLabelHot2 = new LinkLabel();
            this.linkLabelHot3 = new LinkLabel();
            this.linkLabelHot4 = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImage)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBoxCountry
            // 
            this.comboBoxCountry.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxCountry.Location = new System.Drawing.Point(12, 12);
            this.comboBoxCountry.Name = "comboBoxCountry";
            this.comboBoxCountry.Size = new System.Drawing.Size(300, 21);
            this.comboBoxCountry.TabIndex = 0;
            this.comboBoxCountry.SelectedIndexChanged += new EventHandler(this.comboBoxCountry_SelectedIndexChanged);
            // 
            // buttonView
            // 
            this.buttonView.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonView.Enabled = false;
            this.buttonView.Location = new System.Drawing.Point(472, 11);
            this.buttonView.Name = "buttonView";
            this.buttonView.Size = new System.Drawing.Size(75, 23);
            this.buttonView.TabIndex = 1;
            this.buttonView.Text = "View";
            this.buttonView.Click += new EventHandler(this.buttonView_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSave.Enabled = false;
            this.buttonSave.Location = new System.Drawing.Point(553, 11);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 2;
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // pictureBoxImage
            // 
            this.pictureBoxImage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pictureBoxImage.Location = new System.Drawing.Point(12, 40);
            this.pictureBoxImage.Name = "pictureBoxImage";
            this.pictureBoxImage.Size = new System.Drawing.Size(616, 347);
            this.pictureBoxImage.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxImage.TabStop = false;
            // 
            // labelImageName
            // 
            this.labelImageName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelImageName.Location = new System.Drawing.Point(12, 393);
            this.labelImageName.Name = "labelImageName";
            this.labelImageName.Size = new System.Drawing.Size(616, 20);
            // 
            // linkLabelHot1
            // 
            this.linkLabelHot1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.linkLabelHot1.Location = new System.Drawing.Point(12, 416);
            this.linkLabelHot1.Name = "linkLabelHot1";
            this.linkLabelHot1.Size = new System.Drawing.Size(616, 18);
            this.linkLabelHot1.TabIndex = 3;
            this.linkLabelHot1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelHot_LinkClicked);
            // 
            // linkLabelHot2
            // 
            this.linkLabelHot2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.linkLabelHot2.Location = new System.Drawing.Point(12, 436);
            this.linkLabelHot2.Name = "linkLabelHot2";
            this.linkLabelHot2.Size = new System.Drawing.Size(616, 18);
            this.linkLabelHot2.TabIndex = 4;
            this.linkLabelHot2.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelHot_LinkClicked);
            // 
            // linkLabelHot3
            // 
            this.linkLabelHot3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.linkLabelHot3.Location = new System.Drawing.Point(12, 456);
            this.linkLabelHot3.Name = "linkLabelHot3";
            this.linkLabelHot3.Size = new System.Drawing.Size(616, 18);
            this.linkLabelHot3.TabIndex = 5;
            this.linkLabelHot3.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelHot_LinkClicked);
            // 
            // linkLabelHot4
            // 
            this.linkLabelHot4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.linkLabelHot4.Location = new System.Drawing.Point(12, 476);
            this.linkLabelHot4.Name = "linkLabelHot4";
            this.linkLabelHot4.Size = new System.Drawing.Size(616, 18);
            this.linkLabelHot4.TabIndex = 6;
            this.linkLabelHot4.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelHot_LinkClicked);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 504);
            this.Controls.Add(this.comboBoxCountry);
            this.Controls.Add(this.buttonView);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.pictureBoxImage);
            this.Controls.Add(this.labelImageName);
            this.Controls.Add(this.linkLabelHot1);
            this.Controls.Add(this.linkLabelHot2);
            this.Controls.Add(this.linkLabelHot3);
            this.Controls.Add(this.linkLabelHot4);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Bing Downloader";
            this.Load += new EventHandler(this.MainForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImage)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Offers a newer version first, then starts getting the images. An image found later is
        /// reported on an image thread.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // This runs on the UI thread before fetching starts, so the window waits for the
            // version list.
            if (VersionHelper.CheckForLatestWithURL(ConfigurationManager.AppSettings["VersionURL"]))
            {
                if (MessageBox.Show("Version " + VersionHelper.latestVersion + " is available. Download it now?",
                    Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Process.Start(VersionHelper.downloadUri.ToString());
                }
            }
            // The callback is assigned before fetching starts, so an image found early still
            // reaches the window.
            BingHelper.ObjectFound = BingObjectFound;
            BingHelper.BeginGettingBingImages();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops fetching so image threads stop calling BeginInvoke on a window that is going
            // away; BeginInvoke on a disposed form throws.
            BingHelper.StopGettingBingImages();
        }

        /// <summary>
        /// Called on an image thread, so the work is handed to the UI thread.
        /// </summary>
        private void BingObjectFound(BingObject bo)
        {
            // BeginInvoke does not wait, so the image thread never blocks on the UI thread.
            BeginInvoke(new BingHelper.BingObjectFoundDelegate(ShowFoundBingObject), bo);
        }

        /// <summary>
        /// Counts the arrival in the caption and refreshes the view when it is the selected market.
        /// </summary>
        private void ShowFoundBingObject(BingObject bo)
        {
            imagesFound++;
            // For example, the third arrival of seven reads "Bing Downloader - 3 of 7 images".
            Text = string.Format("Bing Downloader - {0} of {1} images", imagesFound, BingHelper.BingImagesCount);
            // This is a reference comparison: other markets' arrivals only change the caption.
            if (BingHelper.GetBingObject(comboBoxCountry.SelectedIndex) == bo)
            {
                ShowSelectedBingObject();
            }
        }

        private void comboBoxCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowSelectedBingObject();
        }

        /// <summary>
        /// Shows the selected market's image, name and hot topics, each topic linked to its URL
        /// resolved against the market's page. A market whose image has not arrived shows none of
        /// them, and View and Save stay off.
        /// </summary>
        private void ShowSelectedBingObject()
        {
            BingObject bo = BingHelper.GetBingObject(comboBoxCountry.SelectedIndex);
            // A non-null Image is the only test for arrival, so a market whose page loaded without
            // its image still shows nothing.
            bool found = bo.Image != null;
            pictureBoxImage.Image = bo.Image;
            labelImageName.Text = found ? bo.ImageName : "";
            LinkLabel[] links = { linkLabelHot1, linkLabelHot2, linkLabelHot3, linkLabelHot4 };
            // The hot-link getters are 1-based, so i runs 1..4 and links[i - 1] picks the control;
            // a null description hides that link.
            for (int i = 1; i <= links.Length; i++)
            {
                string description = found ? bo.GetHotLinkDescription(i) : null;
                links[i - 1].Visible = description != null;
                if (description != null)
                {
                    links[i - 1].Text = description;
                    links[i - 1].Links[0].LinkData = new Uri(new Uri(bo.DownloadURL), bo.GetHotLinkURL(i)).ToString();
                }
            }
            buttonView.Enabled = found;
            buttonSave.Enabled = found;
        }

        private void linkLabelHot_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData holds the absolute URL string stored by ShowSelectedBingObject.
            Process.Start(e.Link.LinkData.ToString());
        }

        private void buttonView_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog once ShowDialog returns.
            using (ImageForm imageForm = new ImageForm())
            {
                // View is only enabled once Image is non-null, so this image is present.
                imageForm.BackgroundImage = BingHelper.GetBingObject(comboBoxCountry.SelectedIndex).Image;
                imageForm.BackgroundImageLayout = ImageLayout.Stretch;
                imageForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Offers the file name of the image URL and writes the image as a JPEG.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            BingObject bo = BingHelper.GetBingObject(comboBoxCountry.SelectedIndex);
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                // Takes the last segment of the URL, e.g. ".../Daily_JP.jpg" gives "Daily_JP.jpg".
                saveFileDialog.FileName = Path.GetFileName(bo.ImageURL);
                saveFileDialog.Filter = "JPEG image (*.jpg)|*.jpg";
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Always encodes JPEG, whatever extension the user typed.
                    bo.Image.Save(saveFileDialog.FileName, ImageFormat.Jpeg);
                }
            }
        }
    }
}
