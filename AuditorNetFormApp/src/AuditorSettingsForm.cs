/*
 * Lets a user view, validate and save auditor settings and control the Windows service named
 * Auditor. Settings are loaded through AuditorHelper into the AuditorSettings property, copied
 * into the text boxes, and checked against PharmAPI. The result in CredentialsValidated decides
 * which controls are shown or read-only, and whether Save may write. A successful save restarts
 * the service. Install, start, stop and restart each look for a service of that name, then run a
 * cmd.exe command through ExecuteAsAdmin with the runas verb.
 */
using AuditorNET.Common;
using AuditorNET.Common.Models;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using AuditorNET.Common.Extensions;
using PharmAPIClient;

namespace AuditorNetFormApp
{
    public class AuditorSettingsForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxSettings;
        private Button button_Save;
        private Button buttonClose;
        private Label label_AuditorPort;
        private TextBox txtAuditorPort;
        private Label label_StoreID;
        private Label value_StoreID;
        private TextBox txtStoreID;
        private TextBox txtDeviceID;
        private Label label_DeviceID;
        private TextBox txtWebServiceKey;
        private Label label_WebServiceKey;
        private TextBox txtPharmacyLocationKey;
        private Label label_PharmacyLocationKey;
        private Button button_Validate;
        private CheckBox cb_AddCheckDigit;
        private Button button_InstallAuditorService;
        private Button button_StopAuditorService;
        private Button button_StartAuditorService;
        private Button button_RestartAuditorService;

        /// <summary>
        /// Gate for Save; within this form only ValidateAuditorCredentials sets it, and it starts
        /// false.
        /// </summary>
        public bool CredentialsValidated { get; set; } = false;
        /// <summary>
        /// The model this form loads, validates and saves; the Validate click may replace it with a
        /// new instance.
        /// </summary>
        protected AuditorSettings AuditorSettings { get; set; } = new AuditorSettings();

        public AuditorSettingsForm()
        {
            InitializeComponent();
            Initialize(null, null);
        }

        public AuditorSettingsForm(int storeID, int deviceID)
        {
            InitializeComponent();
            Initialize(storeID, deviceID);
        }

        /// <summary>
        /// Runs synchronously until the awaited PharmAPI call, so the constructor returns with the
        /// boxes filled and the form in its unvalidated layout; the validation result and any
        /// message box arrive later. With both IDs given it loads that store and device, otherwise
        /// the default settings.
        /// </summary>
        private async Task Initialize(int? storeID=null, int? deviceID=null)
        {
            button_Validate.Visible = true;
            button_Save.Visible = false;
            groupBoxSettings.Visible = false;
            if (storeID != null && deviceID != null)
            {
                AuditorSettings = AuditorHelper.GetAuditorSettings(storeID.Value, deviceID.Value);
            }
            else
            {
                AuditorSettings = AuditorHelper.GetAuditorSettings();
            }
            txtStoreID.Text = AuditorSettings.StoreID.ToString();
            txtDeviceID.Text = AuditorSettings.DeviceID.ToString();
            txtPharmacyLocationKey.Text = AuditorSettings.PharmacyLocationKey.ToString();
            txtWebServiceKey.Text = AuditorSettings.WebServiceKey.ToString();
            txtAuditorPort.Text = AuditorSettings.AuditorPort.ToString();
            cb_AddCheckDigit.Checked = AuditorSettings.AddCheckDigit;

            await ValidateAuditorCredentials(AuditorSettings);
        }

        /// <summary>
        /// An empty or null Pharmacy Location Key skips the remote check and leaves
        /// CredentialsValidated as it was, false unless an earlier check passed; the controls are
        /// set from that value either way. A passed check hides Validate, shows Save and the
        /// settings group, and makes store ID, device ID and both key boxes read-only, so what is
        /// saved matches what was validated.
        /// </summary>
        private async Task ValidateAuditorCredentials(AuditorSettings auditorSettings)
        {
            if (!string.IsNullOrEmpty(auditorSettings.PharmacyLocationKey))
            {
                try
                {
                    // Passing the model's own StoreID means the static overload's store-ID
                    // comparison always matches on this path, so the result rests only on the
                    // PharmAPI reply.
                    CredentialsValidated = await ValidateAuditorCredentials(auditorSettings.StoreID, auditorSettings);
                }
                catch (Exception)
                {
                    // An unreachable service fails the check, so the message below is shown.
                    CredentialsValidated = false;
                }
                if (!CredentialsValidated)
                {
                    MessageBox.Show(string.Format("Unable to validate store's credentials to use PharmAPI.  Please check Pharmacy Location Key {0} is valid for store ID {1}", auditorSettings.PharmacyLocationKey, auditorSettings.StoreID));
                }   
            }

            button_Validate.Visible = !CredentialsValidated;
            button_Save.Visible = CredentialsValidated;
            groupBoxSettings.Visible = CredentialsValidated;
            txtStoreID.ReadOnly = CredentialsValidated;
            txtDeviceID.ReadOnly = CredentialsValidated;
            txtWebServiceKey.ReadOnly = CredentialsValidated;
            txtPharmacyLocationKey.ReadOnly = CredentialsValidated;
        }

        /// <summary>
        /// Only port, check digit and both keys are copied from the form; StoreID and DeviceID come
        /// from the loaded model or the last Validate click. The service is restarted only after
        /// AuditorHelper reports a successful save.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (!CredentialsValidated)
            {   
                MessageBox.Show("Cannot save auditor settings because credentials could not be validated.  ");
                return;
            }
            AuditorSettings.AddCheckDigit = cb_AddCheckDigit.Checked;
            AuditorSettings.AuditorPort = txtAuditorPort.Text.parseInt();
            AuditorSettings.WebServiceKey = txtWebServiceKey.Text;
            AuditorSettings.PharmacyLocationKey = txtPharmacyLocationKey.Text;
            if (AuditorHelper.SaveAuditorSettings(AuditorSettings))
            {
                MessageBox.Show("Settings Saved!  ");
                RestartService();
            }
            else
            {
                MessageBox.Show("An unknown issue occurred saving settings  ");
            }  
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
            this.Dispose();
        }

        /// <summary>
        /// Determine if the web service key is working with new store ID
        /// </summary>
        private async void button_Validate_Click(object sender, EventArgs e)
        {
            // Typing a different store ID discards the loaded model, so port and web service key
            // fall back to a new AuditorSettings' defaults rather than carrying over. For example,
            // loaded store 12 and typed 15 gives a fresh model with StoreID 15. The web service
            // key box is not copied into the model here.
            if (txtStoreID.Text.parseInt() != AuditorSettings.StoreID)
            {
                //new model for new store
                AuditorSettings = new AuditorSettings();
                AuditorSettings.StoreID = txtStoreID.Text.parseInt();
            }
            AuditorSettings.DeviceID = txtDeviceID.Text.parseInt();
            AuditorSettings.AddCheckDigit = cb_AddCheckDigit.Checked;
            AuditorSettings.PharmacyLocationKey = txtPharmacyLocationKey.Text;
            await ValidateAuditorCredentials(AuditorSettings);
        }

        private void txtWebServiceKey_TextChanged(object sender, EventArgs e)
        {

        }

        private void txtPharmacyLocationKey_TextChanged(object sender, EventArgs e)
        {

        }

        private void button_InstallAuditorService_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Installing...");
            // An existing Auditor service is uninstalled first and waited for, so installutil does
            // not install over a registration still in place; the install itself is not waited
            // for.
            if (ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "Auditor") != null)
            {
                ExecuteAsAdmin("installutil /u AuditorNET.exe", waitForExit: true);
            }
            ExecuteAsAdmin("installutil AuditorNET.exe");
        }

        private void RestartService()
        {
            MessageBox.Show("Restarting Auditor Service...");
            if (ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "Auditor") != null)
            {
                // net stop returns once the service has stopped; cmd runs net start only when it succeeds.
                ExecuteAsAdmin("net stop Auditor && net start Auditor");
            }
        }

        private void button_RestartAuditorService_Click(object sender, EventArgs e)
        {
            RestartService();
        }

        private void button_StartAuditorService_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Starting Auditor Service...");
            // When no service named Auditor is registered, nothing happens after the message.
            if (ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "Auditor") != null)
            {
                ExecuteAsAdmin("sc start Auditor");
            }
        }

        private void button_StopAuditorService_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Stopping Auditor Service...");
            // The lookup matches ServiceName exactly; on a miss the user gets an sc queryex hint
            // to check the service by hand.
            if (ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "Auditor") != null)
            {
                ExecuteAsAdmin("sc stop Auditor");
            }
            else 
            {
                MessageBox.Show("Service is not installed or could not be found.  Try command:  sc queryex Auditor in an elevated command prompt");
            }
        }

        /// <summary>
        /// The "runas" verb asks Windows for elevation through the shell. The process is waited for
        /// only with waitForExit, and the caller never sees the command's result or exit code.
        /// </summary>
        public void ExecuteAsAdmin(string command, ProcessWindowStyle windowStyle=ProcessWindowStyle.Hidden, bool waitForExit=false)
        {
            // Disposing the Process releases only its handle; a command that is not waited for
            // keeps running after this method returns.
            using (Process proc = new Process())
            {
                ProcessStartInfo procInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe", // Specify exe name.
                    Arguments = "/C " + command, // Specify exe arguments.
                    Verb = "runas",
                    WindowStyle = windowStyle
                    
                };
                proc.StartInfo = procInfo;
                proc.Start();
                if (waitForExit)
                {
                    proc.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Returns false without a network call when the store ID passed in differs from the
        /// model's StoreID. Otherwise it builds a client for the model's PharmAPIServiceURL and
        /// returns what ValidateCredentials answers for that store ID and Pharmacy Location Key.
        /// Exceptions from the client are not caught here.
        /// </summary>
        public static async Task<bool> ValidateAuditorCredentials(int storeID, AuditorSettings auditorSettings)
        {
            if (storeID != auditorSettings.StoreID)
            {
                return false;
            }
            var client = new Client(auditorSettings.PharmAPIServiceURL);
            return await client.ValidateCredentials(storeID, auditorSettings.PharmacyLocationKey);
        }

        #region Windows Form Designer generated code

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

        /// <summary>
        /// Save and Validate share the position 713,13, and ValidateAuditorCredentials keeps
        /// exactly one of them visible. The service buttons sit inside groupBoxSettings and appear
        /// only with it; the install button starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            groupBoxSettings = new GroupBox();
            button_InstallAuditorService = new Button();
            button_StopAuditorService = new Button();
            button_StartAuditorService = new Button();
            cb_AddCheckDigit = new CheckBox();
            label_AuditorPort = new Label();
            txtAuditorPort = new TextBox();
            button_Save = new Button();
            buttonClose = new Button();
            label_StoreID = new Label();
            value_StoreID = new Label();
            txtStoreID = new TextBox();
            txtDeviceID = new TextBox();
            label_DeviceID = new Label();
            txtWebServiceKey = new TextBox();
            label_WebServiceKey = new Label();
            txtPharmacyLocationKey = new TextBox();
            label_PharmacyLocationKey = new Label();
            button_Validate = new Button();
            button_RestartAuditorService = new Button();
            groupBoxSettings.SuspendLayout();
            SuspendLayout();
            // 
            // groupBoxSettings
            // 
            groupBoxSettings.Controls.Add(button_RestartAuditorService);
            groupBoxSettings.Controls.Add(button_InstallAuditorService);
            groupBoxSettings.Controls.Add(button_StopAuditorService);
            groupBoxSettings.Controls.Add(button_StartAuditorService);
            groupBoxSettings.Controls.Add(cb_AddCheckDigit);
            groupBoxSettings.Controls.Add(label_AuditorPort);
            groupBoxSettings.Controls.Add(txtAuditorPort);
            groupBoxSettings.Location = new System.Drawing.Point(12, 107);
            groupBoxSettings.Name = "groupBoxSettings";
            groupBoxSettings.Size = new System.Drawing.Size(776, 132);
            groupBoxSettings.TabIndex = 0;
            groupBoxSettings.TabStop = false;
            groupBoxSettings.Text = "SS Auditor Settings";
            // 
            // button_InstallAuditorService
            // 
            button_InstallAuditorService.Location = new System.Drawing.Point(615, 97);
            button_InstallAuditorService.Name = "button_InstallAuditorService";
            button_InstallAuditorService.Size = new System.Drawing.Size(155, 23);
            button_InstallAuditorService.TabIndex = 9;
            button_InstallAuditorService.Text = "Install Auditor Service";
            button_InstallAuditorService.UseVisualStyleBackColor = true;
            button_InstallAuditorService.Visible = false;
            button_InstallAuditorService.Click += button_InstallAuditorService_Click;
            // 
            // button_StopAuditorService
            // 
            button_StopAuditorService.Location = new System.Drawing.Point(615, 68);
            button_StopAuditorService.Name = "button_StopAuditorService";
            button_StopAuditorService.Size = new System.Drawing.Size(155, 23);
            button_StopAuditorService.TabIndex = 8;
            button_StopAuditorService.Text = "Stop Auditor Service";
            button_StopAuditorService.UseVisualStyleBackColor = true;
            button_StopAuditorService.Click += button_StopAuditorService_Click;
            // 
            // button_StartAuditorService
            // 
            button_StartAuditorService.Location = new System.Drawing.Point(615, 39);
            button_StartAuditorService.Name = "button_StartAuditorService";
            button_StartAuditorService.Size = new System.Drawing.Size(155, 23);
            button_StartAuditorService.TabIndex = 7;
            button_StartAuditorService.Text = "Start Auditor Service";
            button_StartAuditorService.UseVisualStyleBackColor = true;
            button_StartAuditorService.Click += button_StartAuditorService_Click;
            // 
            // cb_AddCheckDigit
            // 
            cb_AddCheckDigit.AutoSize = true;
            cb_AddCheckDigit.Location = new System.Drawing.Point(130, 58);
            cb_AddCheckDigit.Name = "cb_AddCheckDigit";
            cb_AddCheckDigit.Size = new System.Drawing.Size(205, 17);
            cb_AddCheckDigit.TabIndex = 5;
            cb_AddCheckDigit.Text = "Add Check Digit to Item Lookup Code";
            cb_AddCheckDigit.UseVisualStyleBackColor = true;
            // 
            // label_AuditorPort
            // 
            label_AuditorPort.AutoSize = true;
            label_AuditorPort.Location = new System.Drawing.Point(14, 30);
            label_AuditorPort.Name = "label_AuditorPort";
            label_AuditorPort.Size = new System.Drawing.Size(62, 13);
            label_AuditorPort.TabIndex = 2;
            label_AuditorPort.Text = "Auditor Port";
            // 
            // txtAuditorPort
            // 
            txtAuditorPort.Location = new System.Drawing.Point(130, 27);
            txtAuditorPort.Name = "txtAuditorPort";
            txtAuditorPort.Size = new System.Drawing.Size(100, 20);
            txtAuditorPort.TabIndex = 0;
            // 
            // button_Save
            // 
            button_Save.Location = new System.Drawing.Point(713, 13);
            button_Save.Name = "button_Save";
            button_Save.Size = new System.Drawing.Size(75, 23);
            button_Save.TabIndex = 1;
            button_Save.Text = "Save";
            button_Save.UseVisualStyleBackColor = true;
            button_Save.Click += buttonSave_Click;
            // 
            // buttonClose
            // 
            buttonClose.Location = new System.Drawing.Point(632, 13);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(75, 23);
            buttonClose.TabIndex = 2;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            // 
            // label_StoreID
            // 
            label_StoreID.AutoSize = true;
            label_StoreID.Location = new System.Drawing.Point(18, 18);
            label_StoreID.Name = "label_StoreID";
            label_StoreID.Size = new System.Drawing.Size(46, 13);
            label_StoreID.TabIndex = 3;
            label_StoreID.Text = "Store ID";
            // 
            // value_StoreID
            // 
            value_StoreID.AutoSize = true;
            value_StoreID.Location = new System.Drawing.Point(88, 18);
            value_StoreID.Name = "value_StoreID";
            value_StoreID.Size = new System.Drawing.Size(0, 13);
            value_StoreID.TabIndex = 4;
            // 
            // txtStoreID
            // 
            txtStoreID.Location = new System.Drawing.Point(144, 15);
            txtStoreID.Name = "txtStoreID";
            txtStoreID.Size = new System.Drawing.Size(100, 20);
            txtStoreID.TabIndex = 5;
            // 
            // txtDeviceID
            // 
            txtDeviceID.Location = new System.Drawing.Point(325, 16);
            txtDeviceID.Name = "txtDeviceID";
            txtDeviceID.Size = new System.Drawing.Size(100, 20);
            txtDeviceID.TabIndex = 7;
            // 
            // label_DeviceID
            // 
            label_DeviceID.AutoSize = true;
            label_DeviceID.Location = new System.Drawing.Point(267, 19);
            label_DeviceID.Name = "label_DeviceID";
            label_DeviceID.Size = new System.Drawing.Size(55, 13);
            label_DeviceID.TabIndex = 6;
            label_DeviceID.Text = "Device ID";
            // 
            // txtWebServiceKey
            // 
            txtWebServiceKey.Location = new System.Drawing.Point(144, 41);
            txtWebServiceKey.Name = "txtWebServiceKey";
            txtWebServiceKey.Size = new System.Drawing.Size(456, 20);
            txtWebServiceKey.TabIndex = 9;
            txtWebServiceKey.TextChanged += txtWebServiceKey_TextChanged;
            // 
            // label_WebServiceKey
            // 
            label_WebServiceKey.AutoSize = true;
            label_WebServiceKey.Location = new System.Drawing.Point(18, 45);
            label_WebServiceKey.Name = "label_WebServiceKey";
            label_WebServiceKey.Size = new System.Drawing.Size(90, 13);
            label_WebServiceKey.TabIndex = 8;
            label_WebServiceKey.Text = "Web Service Key";
            // 
            // txtPharmacyLocationKey
            // 
            txtPharmacyLocationKey.Location = new System.Drawing.Point(144, 69);
            txtPharmacyLocationKey.Name = "txtPharmacyLocationKey";
            txtPharmacyLocationKey.Size = new System.Drawing.Size(456, 20);
            txtPharmacyLocationKey.TabIndex = 11;
            txtPharmacyLocationKey.TextChanged += txtPharmacyLocationKey_TextChanged;
            // 
            // label_PharmacyLocationKey
            // 
            label_PharmacyLocationKey.AutoSize = true;
            label_PharmacyLocationKey.Location = new System.Drawing.Point(18, 72);
            label_PharmacyLocationKey.Name = "label_PharmacyLocationKey";
            label_PharmacyLocationKey.Size = new System.Drawing.Size(119, 13);
            label_PharmacyLocationKey.TabIndex = 10;
            label_PharmacyLocationKey.Text = "Pharmacy Location Key";
            // 
            // button_Validate
            // 
            button_Validate.Location = new System.Drawing.Point(713, 13);
            button_Validate.Name = "button_Validate";
            button_Validate.Size = new System.Drawing.Size(75, 23);
            button_Validate.TabIndex = 12;
            button_Validate.Text = "Validate";
            button_Validate.UseVisualStyleBackColor = true;
            button_Validate.Click += button_Validate_Click;
            // 
            // button_RestartAuditorService
            // 
            button_RestartAuditorService.Location = new System.Drawing.Point(615, 10);
            button_RestartAuditorService.Name = "button_RestartAuditorService";
            button_RestartAuditorService.Size = new System.Drawing.Size(155, 23);
            button_RestartAuditorService.TabIndex = 10;
            button_RestartAuditorService.Text = "Restart Auditor Service";
            button_RestartAuditorService.UseVisualStyleBackColor = true;
            button_RestartAuditorService.Click += button_RestartAuditorService_Click;
            // 
            // AuditorSettingsForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 352);
            Controls.Add(button_Validate);
            Controls.Add(txtPharmacyLocationKey);
            Controls.Add(label_PharmacyLocationKey);
            Controls.Add(txtWebServiceKey);
            Controls.Add(label_WebServiceKey);
            Controls.Add(txtDeviceID);
            Controls.Add(label_DeviceID);
            Controls.Add(txtStoreID);
            Controls.Add(value_StoreID);
            Controls.Add(label_StoreID);
            Controls.Add(buttonClose);
            Controls.Add(button_Save);
            Controls.Add(groupBoxSettings);
            Name = "AuditorSettingsForm";
            Text = "SS Auditor Settings";
            groupBoxSettings.ResumeLayout(false);
            groupBoxSettings.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
