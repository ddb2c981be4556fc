/*
 * A Yes/No dialog shaped like a message box, with a caption, text, one of four system icons and a
 * check box whose state the caller reads through IgnoreUpdate after the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MivoZa
{
    class LiveUpdateConfirmForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureIcon;
        private System.Windows.Forms.Label labelText;
        private System.Windows.Forms.CheckBox checkIgnore;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;

        public LiveUpdateConfirmForm(string text, string caption, MessageBoxIcon icon)
        {
            InitializeComponent();
            FormControlEx.ControlEx.UpdateFormIcon(this);

            this.Text = caption;
            this.labelText.Text = text;
            // MessageBoxIcon values such as Hand and Stop share Error's value, and Exclamation and
            // Asterisk share Warning's and Information's; None leaves the picture empty.
            switch (icon)
            {
                case MessageBoxIcon.Question:
                    this.pictureIcon.Image = SystemIcons.Question.ToBitmap();
                    break;
                case MessageBoxIcon.Error:
                    this.pictureIcon.Image = SystemIcons.Error.ToBitmap();
                    break;
                case MessageBoxIcon.Warning:
                    this.pictureIcon.Image = SystemIcons.Warning.ToBitmap();
                    break;
                case MessageBoxIcon.Information:
                    this.pictureIcon.Image = SystemIcons.Information.ToBitmap();
                    break;
            }
        }

        /// <summary>
        /// Reflects the check box whichever button closed the dialog, so callers combine it with
        /// the DialogResult.
        /// </summary>
        public bool IgnoreUpdate
        {
            get { return this.checkIgnore.Checked; }
        }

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
        /// Yes is the AcceptButton for Enter and No the CancelButton, so Esc or the close box also
        /// returns No.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureIcon = new System.Windows.Forms.PictureBox();
            this.labelText = new System.Windows.Forms.Label();
            this.checkIgnore = new System.Windows.Forms.CheckBox();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureIcon
            // 
            this.pictureIcon.Location = new System.Drawing.Point(16, 16);
            this.pictureIcon.Name = "pictureIcon";
            this.pictureIcon.Size = new System.Drawing.Size(32, 32);
            this.pictureIcon.TabIndex = 0;
            this.pictureIcon.TabStop = false;
            // 
            // labelText
            // 
            this.labelText.Location = new System.Drawing.Point(60, 16);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(300, 48);
            this.labelText.TabIndex = 1;
            this.labelText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkIgnore
            // 
            this.checkIgnore.AutoSize = true;
            this.checkIgnore.Location = new System.Drawing.Point(60, 72);
            this.checkIgnore.Name = "checkIgnore";
            this.checkIgnore.TabIndex = 2;
            this.checkIgnore.Text = "Do not remind me of this version";
            this.checkIgnore.UseVisualStyleBackColor = true;
            // 
            // btnYes
            // 
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYes.Location = new System.Drawing.Point(182, 104);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(87, 25);
            this.btnYes.TabIndex = 3;
            this.btnYes.Text = "Yes";
            // 
            // btnNo
            // 
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.Location = new System.Drawing.Point(275, 104);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(87, 25);
            this.btnNo.TabIndex = 4;
            this.btnNo.Text = "No";
            // 
            // LiveUpdateConfirmForm
            // 
            this.AcceptButton = this.btnYes;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnNo;
            this.ClientSize = new System.Drawing.Size(376, 141);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.checkIgnore);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.pictureIcon);
            this.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LiveUpdateConfirmForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
