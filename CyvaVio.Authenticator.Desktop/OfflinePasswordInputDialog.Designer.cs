namespace CyvaVio.Authenticator.Desktop
{
    public partial class OfflinePasswordInputDialog
    {
        private System.Windows.Forms.Label AppNameLabel;
        private System.Windows.Forms.Label InviteLabel;
        private System.Windows.Forms.TextBox PasswordInputBox;
        private System.Windows.Forms.Label ContactLabel;
        public RoundedButton ContinueButton;
        private System.Windows.Forms.PictureBox ErrorIconBox;
        private System.Windows.Forms.Label ErrorLabel;
        private System.Windows.Forms.LinkLabel BackLink;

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
            this.AppNameLabel = new System.Windows.Forms.Label();
            this.InviteLabel = new System.Windows.Forms.Label();
            this.PasswordInputBox = new System.Windows.Forms.TextBox();
            this.ContactLabel = new System.Windows.Forms.Label();
            this.ContinueButton = new CyvaVio.Authenticator.Desktop.RoundedButton();
            this.ErrorIconBox = new System.Windows.Forms.PictureBox();
            this.ErrorLabel = new System.Windows.Forms.Label();
            this.BackLink = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorIconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // AppNameLabel
            // 
            this.AppNameLabel.AutoSize = true;
            this.AppNameLabel.Font = new System.Drawing.Font("Arial", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.AppNameLabel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.AppNameLabel.Location = new System.Drawing.Point(31, 98);
            this.AppNameLabel.Name = "AppNameLabel";
            this.AppNameLabel.Size = new System.Drawing.Size(248, 87);
            this.AppNameLabel.TabIndex = 1;
            this.AppNameLabel.Text = "Enter temporary password for\r\n{app_name}";
            // 
            // InviteLabel
            // 
            this.InviteLabel.AutoSize = true;
            this.InviteLabel.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.InviteLabel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.InviteLabel.Location = new System.Drawing.Point(31, 210);
            this.InviteLabel.Name = "InviteLabel";
            this.InviteLabel.Size = new System.Drawing.Size(247, 19);
            this.InviteLabel.TabIndex = 2;
            this.InviteLabel.Text = "Temporary password";
            // 
            // PasswordInputBox
            // 
            this.PasswordInputBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PasswordInputBox.Font = new System.Drawing.Font("Arial", 18F);
            this.PasswordInputBox.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.PasswordInputBox.Location = new System.Drawing.Point(36, 239);
            this.PasswordInputBox.MaxLength = 32;
            this.PasswordInputBox.Name = "PasswordInputBox";
            this.PasswordInputBox.Size = new System.Drawing.Size(326, 35);
            this.PasswordInputBox.TabIndex = 1;
            // 
            // ContactLabel
            // 
            this.ContactLabel.AutoSize = true;
            this.ContactLabel.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ContactLabel.Location = new System.Drawing.Point(31, 314);
            this.ContactLabel.Name = "ContactLabel";
            this.ContactLabel.Size = new System.Drawing.Size(289, 36);
            this.ContactLabel.TabIndex = 3;
            this.ContactLabel.Text = "Not working? Contact your firm admin or \r\ncall Support at (800) 555-0100.";
            // 
            // ContinueButton
            // 
            this.ContinueButton.AutoSize = true;
            this.ContinueButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ContinueButton.BackColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.ContinueButton.BackgroundColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.ContinueButton.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.ContinueButton.BorderRadius = 8;
            this.ContinueButton.BorderSize = 2;
            this.ContinueButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ContinueButton.FlatAppearance.BorderSize = 0;
            this.ContinueButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ContinueButton.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold);
            this.ContinueButton.ForeColor = System.Drawing.Color.White;
            this.ContinueButton.Location = new System.Drawing.Point(34, 389);
            this.ContinueButton.Name = "ContinueButton";
            this.ContinueButton.Padding = new System.Windows.Forms.Padding(16, 12, 16, 12);
            this.ContinueButton.Size = new System.Drawing.Size(143, 58);
            this.ContinueButton.TabIndex = 2;
            this.ContinueButton.Text = "Continue";
            this.ContinueButton.TextColor = System.Drawing.Color.White;
            this.ContinueButton.UseVisualStyleBackColor = false;
            this.ContinueButton.Click += new System.EventHandler(this.ContinueButton_Click);
            // 
            // ErrorIconBox
            // 
            this.ErrorIconBox.Image = global::CyvaVio.Authenticator.Desktop.Properties.Resources.ErrorIcon;
            this.ErrorIconBox.Location = new System.Drawing.Point(36, 282);
            this.ErrorIconBox.Name = "ErrorIconBox";
            this.ErrorIconBox.Size = new System.Drawing.Size(14, 14);
            this.ErrorIconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.ErrorIconBox.TabIndex = 5;
            this.ErrorIconBox.TabStop = false;
            this.ErrorIconBox.Visible = false;
            // 
            // ErrorLabel
            // 
            this.ErrorLabel.AutoSize = true;
            this.ErrorLabel.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.ErrorLabel.ForeColor = System.Drawing.Color.FromArgb(220, 10, 10);
            this.ErrorLabel.Location = new System.Drawing.Point(54, 281);
            this.ErrorLabel.Name = "ErrorLabel";
            this.ErrorLabel.Size = new System.Drawing.Size(309, 16);
            this.ErrorLabel.TabIndex = 6;
            this.ErrorLabel.Text = "Password not recognized. Please try again.";
            this.ErrorLabel.Visible = false;
            // 
            // BackLink
            // 
            this.BackLink.AutoSize = true;
            this.BackLink.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.BackLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.BackLink.LinkColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.BackLink.Location = new System.Drawing.Point(34, 41);
            this.BackLink.Name = "BackLink";
            this.BackLink.Size = new System.Drawing.Size(39, 16);
            this.BackLink.TabIndex = 3;
            this.BackLink.TabStop = true;
            this.BackLink.Text = "Back";
            this.BackLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.BackLink_LinkClicked);
            // 
            // OfflinePasswordInputDialog
            // 
            this.AcceptButton = this.ContinueButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.BackLink;
            this.ClientSize = new System.Drawing.Size(434, 561);
            this.Controls.Add(this.BackLink);
            this.Controls.Add(this.ErrorLabel);
            this.Controls.Add(this.ErrorIconBox);
            this.Controls.Add(this.ContinueButton);
            this.Controls.Add(this.ContactLabel);
            this.Controls.Add(this.PasswordInputBox);
            this.Controls.Add(this.InviteLabel);
            this.Controls.Add(this.AppNameLabel);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(450, 600);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(450, 600);
            this.Name = "OfflinePasswordInputDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sign In | Firm ID:";
            ((System.ComponentModel.ISupportInitialize)(this.ErrorIconBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
