/*
 * Options panel for voice control. It fills four drop-downs from the listener's switch words and
 * from each command's choice sets, and binds each control to a saved setting. Selection changes
 * are pushed straight to the shared InPhotoCommandListener, which rebuilds its grammar. If speech
 * recognition is unavailable, the panel forces voice control off and disables its inputs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Mars.Common.Tools;
using Mars.inPhoto.Voice.Properties;

namespace Mars.inPhoto.Voice
{
    public class VoiceOptionsControl : UserControl
    {
        private InPhotoCommandListener listener;

        private System.ComponentModel.IContainer components;
        private Label lblWarning;
        private Label label8;
        private ComboBox cmbUpdateAeAf;
        private ComboBox cmbCaptureToFile;
        private ComboBox cmbCaptureToTwain;
        private Label label7;
        private Label label6;
        private Label label5;
        private Label label4;
        private ComboBox cmbControlSwitch;
        private Label label3;
        private Label label2;
        private CheckBox chkRunning;
        private LinkLabel linkOpenCpl;

        public VoiceOptionsControl()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The listener is taken first, because assigning SelectedIndex in BindToSettings
            // raises the change handlers that call into it. Items must be filled before any index
            // is assigned.
            InitListener();
            InitControls();
            BindToSettings();
            CheckSupported();
            base.OnLoad(e);
        }

        private void InitListener()
        {
            // In the designer no listener is created, so listener stays null there.
            if (DesignMode)
                return;

            listener = InPhotoCommandListener.Instance;
        }

        private void InitControls()
        {
            // Item order must match the arrays indexed in InPhotoCommandListener.Configure. For
            // example, index 1 is "Camera" in both places, so a saved index means the same choice
            // in the combo and in the listener.
            cmbControlSwitch.Items.AddRange(InPhotoCommandListener.ControlSwitches);
            cmbCaptureToTwain.Items.AddRange(CommandInfo.CaptureToTwainChoices.Select(c => c.Name).ToArray());
            cmbCaptureToFile.Items.AddRange(CommandInfo.CaptureToFileChoices.Select(c => c.Name).ToArray());
            cmbUpdateAeAf.Items.AddRange(CommandInfo.UpdateAeAfChoices.Select(c => c.Name).ToArray());
        }

        private void BindToSettings()
        {
            var provider = new SettingsBinder(Settings.Default);

            provider.AddBinging(chkRunning, "Checked", "VoiceControlEnabled");
            // This assignment raises CheckedChanged only if the value differs from the current
            // state. The next call sets the drop-downs to match the saved value either way.
            chkRunning.Checked = Settings.Default.VoiceControlEnabled;
            EnableControls(Settings.Default.VoiceControlEnabled);

            provider.AddBinging(cmbControlSwitch, "SelectedIndex", "ControlSwitch");
            // Assigning an index that differs from the current one raises SelectedIndexChanged,
            // which passes the chosen item to the listener.
            cmbControlSwitch.SelectedIndex = Settings.Default.ControlSwitch;

            provider.AddBinging(cmbCaptureToTwain, "SelectedIndex", "CaptureToTwain");
            cmbCaptureToTwain.SelectedIndex = Settings.Default.CaptureToTwain;

            provider.AddBinging(cmbCaptureToFile, "SelectedIndex", "CaptureToFile");
            cmbCaptureToFile.SelectedIndex = Settings.Default.CaptureToFile;

            provider.AddBinging(cmbUpdateAeAf, "SelectedIndex", "UpdateAeAf");
            cmbUpdateAeAf.SelectedIndex = Settings.Default.UpdateAeAf;
        }

        private void CheckSupported()
        {
            // Reading this creates the listener if needed. When recognition is unsupported, the
            // saved flag is forced to false and the checkbox is locked as well.
            if (InPhotoCommandListener.SpeechRecognitionAvailable) return;
            Settings.Default.VoiceControlEnabled = false;
            EnableControls(false);
            chkRunning.Enabled = false;
            lblWarning.Visible = true;
        }

        private void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            listener.Running = chkRunning.Checked;
            // The drop-downs follow the listener's Running value as read back after the
            // assignment, not the checkbox value directly.
            EnableControls(listener.Running);
        }

        private void EnableControls(bool enabled)
        {
            cmbControlSwitch.Enabled = cmbCaptureToTwain.Enabled = cmbCaptureToFile.Enabled = cmbUpdateAeAf.Enabled = enabled;
        }

        private void cmbControlSwitch_SelectedIndexChanged(object sender, EventArgs e)
        {
            listener.SetControlSwitch((string)cmbControlSwitch.SelectedItem);
        }

        private void cmbCaptureToTwain_SelectedIndexChanged(object sender, EventArgs e)
        {
            listener.SetCaptureToTwainChoices((string)cmbCaptureToTwain.SelectedItem);
        }

        private void cmbCaptureToFile_SelectedIndexChanged(object sender, EventArgs e)
        {
            listener.SetCaptureToFileChoices((string)cmbCaptureToFile.SelectedItem);
        }

        private void cmbUpdateAeAf_SelectedIndexChanged(object sender, EventArgs e)
        {
            listener.SetUpdateAeAfChoices((string)cmbUpdateAeAf.SelectedItem);
        }

        private void linkOpenCpl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OSUtils.OpenSapiCpl();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the labels, drop-downs, checkbox and link. It applies their localized layout and
        /// text from resources and wires the change and click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(VoiceOptionsControl));
            lblWarning = new Label();
            label8 = new Label();
            cmbUpdateAeAf = new ComboBox();
            cmbCaptureToFile = new ComboBox();
            cmbCaptureToTwain = new ComboBox();
            label7 = new Label();
            label6 = new Label();
            label5 = new Label();
            label4 = new Label();
            cmbControlSwitch = new ComboBox();
            label3 = new Label();
            label2 = new Label();
            chkRunning = new CheckBox();
            linkOpenCpl = new LinkLabel();
            SuspendLayout();

            // lblWarning
            lblWarning.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            resources.ApplyResources(lblWarning, "lblWarning");
            lblWarning.Name = "lblWarning";

            // label8
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";

            // cmbUpdateAeAf
            cmbUpdateAeAf.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbUpdateAeAf.FormattingEnabled = true;
            resources.ApplyResources(cmbUpdateAeAf, "cmbUpdateAeAf");
            cmbUpdateAeAf.Name = "cmbUpdateAeAf";
            cmbUpdateAeAf.SelectedIndexChanged += cmbUpdateAeAf_SelectedIndexChanged;

            // cmbCaptureToFile
            cmbCaptureToFile.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbCaptureToFile.FormattingEnabled = true;
            resources.ApplyResources(cmbCaptureToFile, "cmbCaptureToFile");
            cmbCaptureToFile.Name = "cmbCaptureToFile";
            cmbCaptureToFile.SelectedIndexChanged += cmbCaptureToFile_SelectedIndexChanged;

            // cmbCaptureToTwain
            cmbCaptureToTwain.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbCaptureToTwain.FormattingEnabled = true;
            resources.ApplyResources(cmbCaptureToTwain, "cmbCaptureToTwain");
            cmbCaptureToTwain.Name = "cmbCaptureToTwain";
            cmbCaptureToTwain.SelectedIndexChanged += cmbCaptureToTwain_SelectedIndexChanged;

            // label7
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";

            // label6
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";

            // label5
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";

            // label4
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";

            // cmbControlSwitch
            cmbControlSwitch.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbControlSwitch.FormattingEnabled = true;
            resources.ApplyResources(cmbControlSwitch, "cmbControlSwitch");
            cmbControlSwitch.Name = "cmbControlSwitch";
            cmbControlSwitch.SelectedIndexChanged += cmbControlSwitch_SelectedIndexChanged;

            // label3
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";

            // label2
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";

            // chkRunning
            resources.ApplyResources(chkRunning, "chkRunning");
            chkRunning.Name = "chkRunning";
            chkRunning.UseVisualStyleBackColor = true;
            chkRunning.CheckedChanged += chkEnabled_CheckedChanged;

            // linkOpenCpl
            resources.ApplyResources(linkOpenCpl, "linkOpenCpl");
            linkOpenCpl.Name = "linkOpenCpl";
            linkOpenCpl.TabStop = true;
            linkOpenCpl.LinkClicked += linkOpenCpl_LinkClicked;

            // VoiceOptionsControl
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(linkOpenCpl);
            Controls.Add(lblWarning);
            Controls.Add(label8);
            Controls.Add(cmbUpdateAeAf);
            Controls.Add(cmbCaptureToFile);
            Controls.Add(cmbCaptureToTwain);
            Controls.Add(label7);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(cmbControlSwitch);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(chkRunning);
            Name = "VoiceOptionsControl";
            ResumeLayout(false);
            PerformLayout();
        }
    }

}
