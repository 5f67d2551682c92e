/*
 * A settings dialog edits values held in Global: the incoming port, the share ratio, the download
 * folder and two display flags. Edits stay in the controls until Apply writes them back. Each
 * change handler sets isChanged and calls UpdateSettings, which enables Apply only while isChanged
 * is true. Cancel reloads the controls from Global and hides the form. Apply parses and saves the
 * values, then asks the status form to refresh.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Resources;

namespace slinger.View
{
    public class SettingsForm
        : Form
    {
       
        /// <summary>
        /// The form whose UpdateAll is called after Apply saves, so it can show the new settings.
        /// </summary>
        private readonly StatusForm statusForm;
       

        private System.Windows.Forms.Label IncomingPortLabel;
        private System.Windows.Forms.TextBox IncomingPortTextBox;


        #region Protected methods

        /// <summary>
        /// Release resources.
        /// </summary>
        /// <param name="disposing">Indicates whether disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // The null check is needed because components starts as null and InitializeComponent
            // does not assign it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Protected methods

        #region Windows form designer generated code.

        /// <summary>
        /// This method is used by Windows to show the UI.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.IncomingPortLabel = new System.Windows.Forms.Label();
            this.IncomingPortTextBox = new System.Windows.Forms.TextBox();
            this.CompleteDownloadLabel = new System.Windows.Forms.Label();
            this.CompleteDownloadTextBox = new System.Windows.Forms.TextBox();
            this.ChooseFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.ChooseCompleteFolderButton = new System.Windows.Forms.Button();
            this.SuppressDownloadPageCheckbox = new System.Windows.Forms.CheckBox();
            this.TabControl = new System.Windows.Forms.TabControl();
            this.SendingTab = new System.Windows.Forms.TabPage();
            this.ReceivingTab = new System.Windows.Forms.TabPage();
            this.AdvancedTab = new System.Windows.Forms.TabPage();
            this.ShowAppMinimizedBalloonCheckBox = new System.Windows.Forms.CheckBox();
            this.ShareRatioTextBox = new System.Windows.Forms.TextBox();
            this.shareRatioLabel = new System.Windows.Forms.Label();
            this.ApplyButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.TabControl.SuspendLayout();
            this.SendingTab.SuspendLayout();
            this.ReceivingTab.SuspendLayout();
            this.AdvancedTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // IncomingPortLabel
            // 
            this.IncomingPortLabel.AutoSize = true;
            this.IncomingPortLabel.Location = new System.Drawing.Point(8, 13);
            this.IncomingPortLabel.Name = "IncomingPortLabel";
            this.IncomingPortLabel.Size = new System.Drawing.Size(72, 13);
            this.IncomingPortLabel.TabIndex = 0;
            this.IncomingPortLabel.Text = "Incoming Port";
            // 
            // IncomingPortTextBox
            // 
            this.IncomingPortTextBox.Location = new System.Drawing.Point(11, 29);
            this.IncomingPortTextBox.Name = "IncomingPortTextBox";
            this.IncomingPortTextBox.Size = new System.Drawing.Size(100, 20);
            this.IncomingPortTextBox.TabIndex = 1;
            this.IncomingPortTextBox.TextChanged += new System.EventHandler(this.IncomingPortTextBox_TextChanged);
            // 
            // CompleteDownloadLabel
            // 
            this.CompleteDownloadLabel.AutoSize = true;
            this.CompleteDownloadLabel.Location = new System.Drawing.Point(6, 12);
            this.CompleteDownloadLabel.Name = "CompleteDownloadLabel";
            this.CompleteDownloadLabel.Size = new System.Drawing.Size(134, 13);
            this.CompleteDownloadLabel.TabIndex = 4;
            this.CompleteDownloadLabel.Text = "Complete Download Folder";
            // 
            // CompleteDownloadTextBox
            // 
            this.CompleteDownloadTextBox.Location = new System.Drawing.Point(9, 29);
            this.CompleteDownloadTextBox.Name = "CompleteDownloadTextBox";
            this.CompleteDownloadTextBox.Size = new System.Drawing.Size(364, 20);
            this.CompleteDownloadTextBox.TabIndex = 5;
            this.CompleteDownloadTextBox.TextChanged += new System.EventHandler(this.CompleteDownloadTextBox_TextChanged);
            // 
            // ChooseCompleteFolderButton
            // 
            this.ChooseCompleteFolderButton.Location = new System.Drawing.Point(379, 28);
            this.ChooseCompleteFolderButton.Name = "ChooseCompleteFolderButton";
            this.ChooseCompleteFolderButton.Size = new System.Drawing.Size(32, 20);
            this.ChooseCompleteFolderButton.TabIndex = 7;
            this.ChooseCompleteFolderButton.Text = "...";
            this.ChooseCompleteFolderButton.UseVisualStyleBackColor = true;
            this.ChooseCompleteFolderButton.Click += new System.EventHandler(this.ChooseCompleteFolderButton_Click);
            // 
            // SuppressDownloadPageCheckbox
            // 
            this.SuppressDownloadPageCheckbox.AutoSize = true;
            this.SuppressDownloadPageCheckbox.Location = new System.Drawing.Point(8, 15);
            this.SuppressDownloadPageCheckbox.Name = "SuppressDownloadPageCheckbox";
            this.SuppressDownloadPageCheckbox.Size = new System.Drawing.Size(318, 17);
            this.SuppressDownloadPageCheckbox.TabIndex = 9;
            this.SuppressDownloadPageCheckbox.Text = "When slinging new files, show the download page my browser";
            this.SuppressDownloadPageCheckbox.UseVisualStyleBackColor = true;
            this.SuppressDownloadPageCheckbox.CheckedChanged += new System.EventHandler(this.SuppressDownloadPageCheckbox_CheckedChanged);
            // 
            // TabControl
            // 
            this.TabControl.Controls.Add(this.SendingTab);
            this.TabControl.Controls.Add(this.ReceivingTab);
            this.TabControl.Controls.Add(this.AdvancedTab);
            this.TabControl.Location = new System.Drawing.Point(9, 9);
            this.TabControl.Margin = new System.Windows.Forms.Padding(0);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            this.TabControl.Size = new System.Drawing.Size(492, 162);
            this.TabControl.TabIndex = 12;
            // 
            // SendingTab
            // 
            this.SendingTab.Controls.Add(this.SuppressDownloadPageCheckbox);
            this.SendingTab.Location = new System.Drawing.Point(4, 22);
            this.SendingTab.Name = "SendingTab";
            this.SendingTab.Padding = new System.Windows.Forms.Padding(3);
            this.SendingTab.Size = new System.Drawing.Size(484, 136);
            this.SendingTab.TabIndex = 0;
            this.SendingTab.Text = "Sending";
            this.SendingTab.UseVisualStyleBackColor = true;
            // 
            // ReceivingTab
            // 
            this.ReceivingTab.Controls.Add(this.CompleteDownloadLabel);
            this.ReceivingTab.Controls.Add(this.CompleteDownloadTextBox);
            this.ReceivingTab.Controls.Add(this.ChooseCompleteFolderButton);
            this.ReceivingTab.Location = new System.Drawing.Point(4, 22);
            this.ReceivingTab.Name = "ReceivingTab";
            this.ReceivingTab.Padding = new System.Windows.Forms.Padding(3);
            this.ReceivingTab.Size = new System.Drawing.Size(484, 136);
            this.ReceivingTab.TabIndex = 1;
            this.ReceivingTab.Text = "Receiving";
            this.ReceivingTab.UseVisualStyleBackColor = true;
            // 
            // AdvancedTab
            // 
            this.AdvancedTab.Controls.Add(this.ShowAppMinimizedBalloonCheckBox);
            this.AdvancedTab.Controls.Add(this.ShareRatioTextBox);
            this.AdvancedTab.Controls.Add(this.shareRatioLabel);
            this.AdvancedTab.Controls.Add(this.IncomingPortLabel);
            this.AdvancedTab.Controls.Add(this.IncomingPortTextBox);
            this.AdvancedTab.Location = new System.Drawing.Point(4, 22);
            this.AdvancedTab.Name = "AdvancedTab";
            this.AdvancedTab.Padding = new System.Windows.Forms.Padding(3);
            this.AdvancedTab.Size = new System.Drawing.Size(484, 136);
            this.AdvancedTab.TabIndex = 2;
            this.AdvancedTab.Text = "Advanced";
            this.AdvancedTab.UseVisualStyleBackColor = true;
            // 
            // ShowAppMinimizedBalloonCheckBox
            // 
            this.ShowAppMinimizedBalloonCheckBox.AutoSize = true;
            this.ShowAppMinimizedBalloonCheckBox.Location = new System.Drawing.Point(11, 106);
            this.ShowAppMinimizedBalloonCheckBox.Name = "ShowAppMinimizedBalloonCheckBox";
            this.ShowAppMinimizedBalloonCheckBox.Size = new System.Drawing.Size(219, 17);
            this.ShowAppMinimizedBalloonCheckBox.TabIndex = 4;
            this.ShowAppMinimizedBalloonCheckBox.Text = "Show notification bubble when minimized";
            this.ShowAppMinimizedBalloonCheckBox.UseVisualStyleBackColor = true;
            this.ShowAppMinimizedBalloonCheckBox.CheckedChanged += new System.EventHandler(this.ShowAppMinimizedBalloonCheckBox_CheckedChanged);
            // 
            // ShareRatioTextBox
            // 
            this.ShareRatioTextBox.Location = new System.Drawing.Point(11, 78);
            this.ShareRatioTextBox.Name = "ShareRatioTextBox";
            this.ShareRatioTextBox.Size = new System.Drawing.Size(100, 20);
            this.ShareRatioTextBox.TabIndex = 3;
            this.ShareRatioTextBox.TextChanged += new System.EventHandler(this.ShareRatioTextBox_TextChanged);
            // 
            // shareRatioLabel
            // 
            this.shareRatioLabel.AutoSize = true;
            this.shareRatioLabel.Location = new System.Drawing.Point(8, 61);
            this.shareRatioLabel.Name = "shareRatioLabel";
            this.shareRatioLabel.Size = new System.Drawing.Size(63, 13);
            this.shareRatioLabel.TabIndex = 2;
            this.shareRatioLabel.Text = "Share Ratio";
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new System.Drawing.Point(421, 175);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new System.Drawing.Size(75, 23);
            this.ApplyButton.TabIndex = 13;
            this.ApplyButton.Text = "Apply";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new System.Drawing.Point(340, 175);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 14;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(509, 203);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.TabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SettingsForm";
            this.Text = "Settings";
            this.TabControl.ResumeLayout(false);
            this.SendingTab.ResumeLayout(false);
            this.SendingTab.PerformLayout();
            this.ReceivingTab.ResumeLayout(false);
            this.ReceivingTab.PerformLayout();
            this.AdvancedTab.ResumeLayout(false);
            this.AdvancedTab.PerformLayout();
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.Label CompleteDownloadLabel;
        private System.Windows.Forms.TextBox CompleteDownloadTextBox;
        private System.Windows.Forms.FolderBrowserDialog ChooseFolderDialog;
        private System.Windows.Forms.Button ChooseCompleteFolderButton;
        private System.Windows.Forms.CheckBox SuppressDownloadPageCheckbox;

        #endregion
        private System.Windows.Forms.TabControl TabControl;
        private System.Windows.Forms.TabPage SendingTab;
        private System.Windows.Forms.TabPage ReceivingTab;
        private System.Windows.Forms.TabPage AdvancedTab;
        private System.Windows.Forms.Label shareRatioLabel;
        private System.Windows.Forms.TextBox ShareRatioTextBox;
        private System.Windows.Forms.Button ApplyButton;
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.CheckBox ShowAppMinimizedBalloonCheckBox;

        private System.ComponentModel.IContainer components = null;        

        /// <summary>
        /// True once any control has changed since the last load or Apply; its only effect is on
        /// ApplyButton.Enabled.
        /// </summary>
        bool isChanged = false;
        #region Public methods

        public SettingsForm(StatusForm statusForm)
        {
            this.statusForm = statusForm;
            InitializeComponent();
            // Loading values into the controls can fire their TextChanged and CheckedChanged
            // handlers, which set isChanged.
            ResetSettings();
            // Clearing the flag after the load keeps Apply disabled until the user really edits
            // something.
            isChanged = false;
            UpdateSettings();            
        }

        public void ResetSettings()
        {            
                      
            IncomingPortTextBox.Text = Global.IncomingPort.ToString();
            CompleteDownloadTextBox.Text = Global.CompleteDownloadPath;
            // The checkbox is the inverse of SuppressDownloadPageLaunch: checked means the
            // download page is shown. ApplyButton_Click inverts it back when saving.
            SuppressDownloadPageCheckbox.Checked = !Global.SuppressDownloadPageLaunch;      
            ShareRatioTextBox.Text = Global.ShareRatio.ToString();
            ShowAppMinimizedBalloonCheckBox.Checked = Global.ShowAppMinimizedBalloon;

        }

     


        public void UpdateSettings()
        {
            // Saves nothing; it only mirrors isChanged onto the Apply button.
            ApplyButton.Enabled = isChanged;
        }

       
      
        #endregion Public methods

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Discards unsaved edits by reloading from Global. That load fires the change
            // handlers, so the flag is cleared after it.
            ResetSettings();   
            isChanged=false;
            UpdateSettings();
            // Hiding rather than closing keeps this instance usable for the next time it is shown.
            this.Visible = false;

            
        }

        private void ApplyButton_Click(object sender, EventArgs e)
        {
            // If the port text does not parse, the previous port is kept and shown again, and the
            // other settings are still saved.
            try
            {
               // Any parse failure, such as empty text, letters or a number outside the int range,
               // lands in the catch.
               Global.IncomingPort = int.Parse(IncomingPortTextBox.Text);
            }
            catch { IncomingPortTextBox.Text = Global.IncomingPort.ToString(); }
            Global.SuppressDownloadPageLaunch = !SuppressDownloadPageCheckbox.Checked;
            try
            {
                // float.Parse uses the current culture. If the text does not parse, the previous
                // ratio is kept and shown again.
                Global.ShareRatio = float.Parse(ShareRatioTextBox.Text);
            }
            catch { ShareRatioTextBox.Text = Global.ShareRatio.ToString(); }
            Global.ShowAppMinimizedBalloon = ShowAppMinimizedBalloonCheckBox.Checked;
            Global.CompleteDownloadPath = CompleteDownloadTextBox.Text;
            // The catch blocks above may rewrite text and fire TextChanged, setting isChanged
            // again. It is cleared here after all writes so Apply ends disabled.
            isChanged = false;
            UpdateSettings();
            statusForm.UpdateAll();
        }

        private void ChooseCompleteFolderButton_Click(object sender, EventArgs e)
        {
            DialogResult result = ChooseFolderDialog.ShowDialog();
            string path = ChooseFolderDialog.SelectedPath;
            // A cancelled dialog, which still holds the folder picked before, or an empty
            // selection keeps the current folder.
            if (result == DialogResult.OK && path!= "" ) CompleteDownloadTextBox.Text = path;
            UpdateSettings();
        }

       
        private void SuppressDownloadPageCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            UpdateSettings();
        }

        private void ResizeImageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            isChanged = true;
            UpdateSettings();
        }

        private void CompleteDownloadTextBox_TextChanged(object sender, EventArgs e)
        {
            isChanged = true;
            UpdateSettings();
        }

        private void IncomingPortTextBox_TextChanged(object sender, EventArgs e)
        {
            isChanged = true;
            UpdateSettings();
        }
               
        #region Private methods

        private void ShareRatioTextBox_TextChanged(object sender, EventArgs e)
        {
            isChanged = true;
            UpdateSettings();
        }

        

        private void ShowAppMinimizedBalloonCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            UpdateSettings();
        }

       
      

        #endregion Private methods
      
       

    }
}
