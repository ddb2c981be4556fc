using System;
using System.Windows.Forms;
using RaltaNor;

namespace MivoZa
{
    class AboutBox : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.LinkLabel labelUrlLink;
        private System.Windows.Forms.Button buttonUpdateFW;
        private System.Windows.Forms.Label labelProductName;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelCopyright;
        private System.Windows.Forms.Label labelHWVersion;
        private System.Windows.Forms.Label labelFWVersion;
        private System.Windows.Forms.Button btnClose;

        public AboutBox()
        {
            InitializeComponent();
            FormControlEx.ControlEx.UpdateFormIcon(this);

            this.labelProductName.Text = Program.AssemblyProductName;
            this.labelVersion.Text = String.Format("Version: {0}", Program.AssemblyFileVersion);
            this.labelCopyright.Text = AssemblyCopyright;

            // The update button appears only with a known firmware version, which the update flow
            // compares the image against.
            if (!String.IsNullOrEmpty(MainForm.Instance.FWVersion))
            {
                this.labelFWVersion.Text = "F/W Version: " + MainForm.Instance.FWVersion;
                this.labelFWVersion.Visible = true;
                this.buttonUpdateFW.Visible = true;
            }

            if (!String.IsNullOrEmpty(MainForm.Instance.HWVersion))
            {
                this.labelHWVersion.Text = "H/W Version: " + MainForm.Instance.HWVersion;
                this.labelHWVersion.Visible = true;
            }

            this.labelProductName.Visible = true;
            this.labelVersion.Visible = true;
            this.labelCopyright.Visible = true;
        }

        #region Assembly Attribute Accessors

        /// <summary>
        /// Reads AssemblyCopyrightAttribute from the executing assembly and returns an empty string
        /// when it is absent; only the first attribute is used.
        /// </summary>
        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((System.Reflection.AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }
        #endregion

        /// <summary>
        /// Process.Start with a URL string asks the shell to open it. Any failure is shown in a
        /// message box, with the exception text as the caption.
        /// </summary>
        private void onUrlLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                this.labelUrlLink.LinkVisited = true;
                System.Diagnostics.Process.Start(this.labelUrlLink.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open link that was clicked.", ex.ToString());
            }
        }

        /// <summary>
        /// Cancelling the file dialog leaves the firmware untouched; otherwise the chosen path goes
        /// to the same update flow the live updater uses.
        /// </summary>
        private void onUpdateFWClick(object sender, EventArgs e)
        {
            OpenFileDialog openfile = new OpenFileDialog();
            openfile.Title = "Specify F/W BIN File";
            openfile.FileName = "*.bin";
            if (DialogResult.OK != openfile.ShowDialog())
            {
                return;
            }
            ISP.FirmwareUpdate.Update(openfile.FileName);
        }

        /// <summary>
        /// Disposes the designer components, if any, before the base form.
        /// </summary>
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
        /// Layout: the version, firmware and hardware labels share the row at y 185. The firmware
        /// and hardware labels and the update button stay hidden until the constructor shows them.
        /// btnClose's Cancel DialogResult closes the dialog when it is shown modally.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            this.labelUrlLink = new System.Windows.Forms.LinkLabel();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.buttonUpdateFW = new System.Windows.Forms.Button();
            this.labelProductName = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.labelHWVersion = new System.Windows.Forms.Label();
            this.labelFWVersion = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // labelUrlLink
            // 
            this.labelUrlLink.AutoSize = true;
            this.labelUrlLink.Location = new System.Drawing.Point(12, 235);
            this.labelUrlLink.Margin = new System.Windows.Forms.Padding(7, 0, 3, 0);
            this.labelUrlLink.Name = "labelUrlLink";
            this.labelUrlLink.Size = new System.Drawing.Size(154, 16);
            this.labelUrlLink.TabIndex = 27;
            this.labelUrlLink.TabStop = true;
            this.labelUrlLink.Text = "http://www.vendor.example";
            this.labelUrlLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.onUrlLinkClick);
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.textBoxDescription.Location = new System.Drawing.Point(12, 265);
            this.textBoxDescription.Margin = new System.Windows.Forms.Padding(7, 4, 3, 4);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.ReadOnly = true;
            this.textBoxDescription.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxDescription.Size = new System.Drawing.Size(516, 202);
            this.textBoxDescription.TabIndex = 23;
            this.textBoxDescription.TabStop = false;
            this.textBoxDescription.Text = resources.GetString("textBoxDescription.Text");
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.InitialImage = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.InitialImage")));
            this.logoPictureBox.Location = new System.Drawing.Point(0, 0);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(541, 149);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.logoPictureBox.TabIndex = 12;
            this.logoPictureBox.TabStop = false;
            // 
            // buttonUpdateFW
            // 
            this.buttonUpdateFW.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUpdateFW.Location = new System.Drawing.Point(342, 475);
            this.buttonUpdateFW.Margin = new System.Windows.Forms.Padding(0);
            this.buttonUpdateFW.Name = "buttonUpdateFW";
            this.buttonUpdateFW.Size = new System.Drawing.Size(87, 25);
            this.buttonUpdateFW.TabIndex = 32;
            this.buttonUpdateFW.Text = "Update F/W";
            this.buttonUpdateFW.Visible = false;
            this.buttonUpdateFW.Click += new System.EventHandler(this.onUpdateFWClick);
            // 
            // labelProductName
            // 
            this.labelProductName.Location = new System.Drawing.Point(12, 160);
            this.labelProductName.Name = "labelProductName";
            this.labelProductName.Size = new System.Drawing.Size(516, 20);
            this.labelProductName.TabIndex = 35;
            this.labelProductName.Text = "Product";
            this.labelProductName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelVersion
            // 
            this.labelVersion.Location = new System.Drawing.Point(12, 185);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(195, 20);
            this.labelVersion.TabIndex = 36;
            this.labelVersion.Text = "Version: 1.0.0.0";
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelCopyright
            // 
            this.labelCopyright.Location = new System.Drawing.Point(12, 210);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(516, 20);
            this.labelCopyright.TabIndex = 37;
            this.labelCopyright.Text = "CopyRight";
            this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelHWVersion
            // 
            this.labelHWVersion.Location = new System.Drawing.Point(294, 185);
            this.labelHWVersion.Name = "labelHWVersion";
            this.labelHWVersion.Size = new System.Drawing.Size(135, 20);
            this.labelHWVersion.TabIndex = 39;
            this.labelHWVersion.Text = "H/W Version: 100.100";
            this.labelHWVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelHWVersion.Visible = false;
            // 
            // labelFWVersion
            // 
            this.labelFWVersion.Location = new System.Drawing.Point(155, 185);
            this.labelFWVersion.Name = "labelFWVersion";
            this.labelFWVersion.Size = new System.Drawing.Size(133, 20);
            this.labelFWVersion.TabIndex = 38;
            this.labelFWVersion.Text = "F/W Version: 100.100";
            this.labelFWVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelFWVersion.Visible = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(441, 475);
            this.btnClose.Margin = new System.Windows.Forms.Padding(0);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(87, 25);
            this.btnClose.TabIndex = 40;
            this.btnClose.Text = "Close";
            // 
            // AboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(541, 506);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.labelHWVersion);
            this.Controls.Add(this.labelFWVersion);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelProductName);
            this.Controls.Add(this.buttonUpdateFW);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.labelUrlLink);
            this.Controls.Add(this.logoPictureBox);
            this.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
