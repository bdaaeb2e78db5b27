namespace CyvaVio.Authenticator.Desktop
{
    public partial class LoginDialog
    {
        public System.Windows.Forms.PictureBox LogoBox;
        public System.Windows.Forms.PictureBox StatusPictureBox;
        public System.Windows.Forms.LinkLabel StatusLabel;
        public RoundedButton SignInButton;
        public System.Windows.Forms.LinkLabel MessageLinkLabel;
        public System.Windows.Forms.LinkLabel linkDetails;
        public System.Windows.Forms.LinkLabel linkOfflineMode;
        public System.Windows.Forms.LinkLabel StatusLink;
        public System.Windows.Forms.LinkLabel HelpLink;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;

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
            this.LogoBox = new System.Windows.Forms.PictureBox();
            this.StatusPictureBox = new System.Windows.Forms.PictureBox();
            this.StatusLabel = new System.Windows.Forms.LinkLabel();
            this.SignInButton = new CyvaVio.Authenticator.Desktop.RoundedButton();
            this.MessageLinkLabel = new System.Windows.Forms.LinkLabel();
            this.linkDetails = new System.Windows.Forms.LinkLabel();
            this.linkOfflineMode = new System.Windows.Forms.LinkLabel();
            this.StatusLink = new System.Windows.Forms.LinkLabel();
            this.HelpLink = new System.Windows.Forms.LinkLabel();
            this.webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StatusPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).BeginInit();
            this.SuspendLayout();
            // 
            // LogoBox
            // 
            this.LogoBox.Image = global::CyvaVio.Authenticator.Desktop.Properties.Resources.TR_Logo;
            this.LogoBox.Location = new System.Drawing.Point(34, 41);
            this.LogoBox.Name = "LogoBox";
            this.LogoBox.Size = new System.Drawing.Size(160, 40);
            this.LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.LogoBox.TabIndex = 0;
            this.LogoBox.TabStop = false;
            // 
            // StatusPictureBox
            // 
            this.StatusPictureBox.Location = new System.Drawing.Point(34, 113);
            this.StatusPictureBox.Name = "StatusPictureBox";
            this.StatusPictureBox.Size = new System.Drawing.Size(48, 48);
            this.StatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.StatusPictureBox.TabIndex = 1;
            this.StatusPictureBox.TabStop = false;
            this.StatusPictureBox.Visible = false;
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Font = new System.Drawing.Font("Arial", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.StatusLabel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.StatusLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.StatusLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.StatusLabel.LinkColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.StatusLabel.Location = new System.Drawing.Point(34, 105);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(196, 27);
            this.StatusLabel.TabIndex = 2;
            this.StatusLabel.Text = "Let\'s get started";
            // 
            // SignInButton
            // 
            this.SignInButton.AutoSize = true;
            this.SignInButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.SignInButton.BackColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.SignInButton.BackgroundColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.SignInButton.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.SignInButton.BorderRadius = 8;
            this.SignInButton.BorderSize = 0;
            this.SignInButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SignInButton.FlatAppearance.BorderSize = 0;
            this.SignInButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SignInButton.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold);
            this.SignInButton.ForeColor = System.Drawing.Color.White;
            this.SignInButton.Location = new System.Drawing.Point(34, 156);
            this.SignInButton.Name = "SignInButton";
            this.SignInButton.Padding = new System.Windows.Forms.Padding(16, 12, 16, 12);
            this.SignInButton.Size = new System.Drawing.Size(116, 58);
            this.SignInButton.TabIndex = 3;
            this.SignInButton.Text = "Sign in";
            this.SignInButton.TextColor = System.Drawing.Color.White;
            this.SignInButton.UseVisualStyleBackColor = false;
            // 
            // MessageLinkLabel
            // 
            this.MessageLinkLabel.AutoSize = true;
            this.MessageLinkLabel.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.MessageLinkLabel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.MessageLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(51, 9);
            this.MessageLinkLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.MessageLinkLabel.LinkColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.MessageLinkLabel.Location = new System.Drawing.Point(34, 156);
            this.MessageLinkLabel.MaximumSize = new System.Drawing.Size(370, 0);
            this.MessageLinkLabel.Name = "MessageLinkLabel";
            this.MessageLinkLabel.Size = new System.Drawing.Size(236, 36);
            this.MessageLinkLabel.TabIndex = 4;
            this.MessageLinkLabel.TabStop = true;
            this.MessageLinkLabel.Text = "Continue in your default web\nbrowser. Not opening? Try again";
            this.MessageLinkLabel.Visible = false;
            // 
            // linkDetails
            // 
            this.linkDetails.AutoSize = true;
            this.linkDetails.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.linkDetails.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkDetails.LinkColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.linkDetails.Location = new System.Drawing.Point(34, 262);
            this.linkDetails.Name = "linkDetails";
            this.linkDetails.Size = new System.Drawing.Size(48, 16);
            this.linkDetails.TabIndex = 5;
            this.linkDetails.TabStop = true;
            this.linkDetails.Text = "Details";
            this.linkDetails.Visible = false;
            this.linkDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDetails_LinkClicked);
            // 
            // linkOfflineMode
            // 
            this.linkOfflineMode.AutoSize = true;
            this.linkOfflineMode.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.linkOfflineMode.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkOfflineMode.LinkColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.linkOfflineMode.Location = new System.Drawing.Point(34, 281);
            this.linkOfflineMode.Name = "linkOfflineMode";
            this.linkOfflineMode.Size = new System.Drawing.Size(85, 16);
            this.linkOfflineMode.TabIndex = 6;
            this.linkOfflineMode.TabStop = true;
            this.linkOfflineMode.Text = "Work offline";
            this.linkOfflineMode.Visible = false;
            this.linkOfflineMode.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOfflineMode_LinkClicked);
            // 
            // StatusLink
            // 
            this.StatusLink.AutoSize = true;
            this.StatusLink.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.StatusLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.StatusLink.LinkColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.StatusLink.Location = new System.Drawing.Point(34, 300);
            this.StatusLink.Name = "StatusLink";
            this.StatusLink.Size = new System.Drawing.Size(104, 16);
            this.StatusLink.TabIndex = 7;
            this.StatusLink.TabStop = true;
            this.StatusLink.Text = "Service status";
            this.StatusLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.StatusLink_LinkClicked);
            // 
            // HelpLink
            // 
            this.HelpLink.AutoSize = true;
            this.HelpLink.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.HelpLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.HelpLink.LinkColor = System.Drawing.Color.FromArgb(0, 93, 162);
            this.HelpLink.Location = new System.Drawing.Point(34, 319);
            this.HelpLink.Name = "HelpLink";
            this.HelpLink.Size = new System.Drawing.Size(150, 16);
            this.HelpLink.TabIndex = 8;
            this.HelpLink.TabStop = true;
            this.HelpLink.Text = "Need help signing in?";
            this.HelpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HelpLink_LinkClicked);
            // 
            // webView
            // 
            this.webView.AllowExternalDrop = false;
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(0, 0);
            this.webView.Name = "webView";
            this.webView.Size = new System.Drawing.Size(434, 561);
            this.webView.TabIndex = 9;
            this.webView.Visible = false;
            this.webView.ZoomFactor = 1D;
            // 
            // LoginDialog
            // 
            this.AcceptButton = this.SignInButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(434, 561);
            this.Controls.Add(this.webView);
            this.Controls.Add(this.HelpLink);
            this.Controls.Add(this.StatusLink);
            this.Controls.Add(this.linkOfflineMode);
            this.Controls.Add(this.linkDetails);
            this.Controls.Add(this.MessageLinkLabel);
            this.Controls.Add(this.SignInButton);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.StatusPictureBox);
            this.Controls.Add(this.LogoBox);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(450, 600);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(450, 600);
            this.Name = "LoginDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sign In | Firm ID:";
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.StatusPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
