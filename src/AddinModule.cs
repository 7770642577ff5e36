/*
 * Outlook add-in module built on Add-in Express. It defines three ribbon tabs: one for the main
 * explorer window with a configuration button, one for read windows with signature-check and
 * decrypt buttons, and one for compose windows with sign and encrypt buttons. When an inspector is
 * activated, per-user registry flags and the signer/cryptor tool information decide which
 * read-window buttons are enabled. Each click handler gets the mail from the active inspector and
 * either opens a dialog or copies attachments into a temp subfolder and passes them to the signer
 * or cryptor tools. Its finally block then releases the mail COM object, and the decrypt and sign
 * handlers also clear their temp folder.
 */
using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace OC_OSOutlookAdd_In
{
	/// <summary>
	/// Add-in Express Add-in Module
	/// </summary>
    [ProgId("OC_OSOutlookAdd_In.AddinModule")]
    [Guid("4BDB811A-A676-4F73-8D0F-CDA3C14E45ED")]
    public class AddinModule : ADXAddinModule
	{
		/// <summary>
		/// Container that owns every ribbon component created in InitializeComponent, so disposing
		/// it disposes them all.
		/// </summary>
		private IContainer components;
		ADXRibbonTab adxRibbonTab_Main;
		ADXRibbonGroup adxRibbonGroup_;
		ADXRibbonButton adxRibbonButton1;
		private System.Windows.Forms.ImageList imageList1;
		ADXRibbonGroup adxRibbonGroup_OS;
		ADXOutlookAppEvents adxOutlookEvents;
		/// <summary>
		/// Public, unlike the other controls, so code outside the module can reach the read tab and
		/// the signature-check button.
		/// </summary>
		public ADXRibbonTab adxRibbonTab_MailRead_OSOC;
		public ADXRibbonButton adxRibbonButton_SigCheck;
		ADXRibbonGroup adxRibbonGroup_OC;
		ADXRibbonButton adxRibbonButton_Decrypt;
		ADXRibbonGroup adxRibbonGroup2;
		ADXRibbonButton adxRibbonButton2;
		ADXRibbonTab adxRibbonTab_MailCompose_OSOC;
		ADXRibbonGroup adxRibbonGroup_OSSig;
		ADXRibbonButton adxRibbonButton_AttmSign;
		ADXRibbonGroup adxRibbonGroup_OCcrypt;
		ADXRibbonButton adxRibbonButton_AttchmEncrypt;

        /// <summary>
        /// Single signer and cryptor tool instances shared by the inspector-activation handler and
        /// the click handlers for the module's lifetime.
        /// </summary>
        OfficeSignerTools osTools = new OfficeSignerTools();
        OfficeCryptorTools ocTools = new OfficeCryptorTools();
        /// <summary>
        /// Default constructor
        /// </summary>
        public AddinModule()
		{
			// Visual styles are enabled before InitializeComponent, so dialogs opened later by the
			// add-in use themed controls.
			System.Windows.Forms.Application.EnableVisualStyles();
			InitializeComponent();
            
		}

		#region Component Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor.
		/// </summary>
		public override IContainer GetContainer()
		{
			// Creates the container lazily, so a caller asking before InitializeComponent still
			// gets a non-null container.
			if (components == null)
			{
				components = new System.ComponentModel.Container();
			}
			return components;
		}

		protected override void Dispose(bool disposing)
		{
			// Only an explicit dispose frees the container's components; a finalizer-driven call
			// skips them and only reaches the base class.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the ribbon tree: each tab lists its groups and each group its buttons, and the
		/// Ribbons flags decide which Outlook window type shows each one. Button Image values index
		/// imageList1 (0 config, 1 magnifier, 2 decrypt, 3 pen, 4 encrypt), so reordering the
		/// list's keys changes the icons.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
			adxRibbonTab_Main = new ADXRibbonTab(components);
			adxRibbonGroup_ = new ADXRibbonGroup(components);
			adxRibbonButton1 = new ADXRibbonButton(components);
			imageList1 = new System.Windows.Forms.ImageList(components);
			adxRibbonTab_MailRead_OSOC = new ADXRibbonTab(components);
			adxRibbonGroup_OS = new ADXRibbonGroup(components);
			adxRibbonButton_SigCheck = new ADXRibbonButton(components);
			adxRibbonGroup_OC = new ADXRibbonGroup(components);
			adxRibbonButton_Decrypt = new ADXRibbonButton(components);
			adxOutlookEvents = new ADXOutlookAppEvents(components);
			adxRibbonGroup2 = new ADXRibbonGroup(components);
			adxRibbonButton2 = new ADXRibbonButton(components);
			adxRibbonTab_MailCompose_OSOC = new ADXRibbonTab(components);
			adxRibbonGroup_OSSig = new ADXRibbonGroup(components);
			adxRibbonGroup_OCcrypt = new ADXRibbonGroup(components);
			adxRibbonButton_AttchmEncrypt = new ADXRibbonButton(components);
			adxRibbonButton_AttmSign = new ADXRibbonButton(components);
			// 
			// adxRibbonTab_Main
			// 
			adxRibbonTab_Main.Caption = "Zalritec OC/OS";
			adxRibbonTab_Main.Controls.Add(adxRibbonGroup_);
			adxRibbonTab_Main.Id = "adxRibbonTab_d8c2fd9dc20b4a10b949ba2d016431d6";
			adxRibbonTab_Main.Ribbons = ADXRibbons.msrOutlookExplorer;
			// 
			// adxRibbonGroup_
			// 
			adxRibbonGroup_.Caption = "Office-Cryptor/-Signer";
			adxRibbonGroup_.Controls.Add(adxRibbonButton1);
			adxRibbonGroup_.Id = "adxRibbonGroup_321672aae1494ba2a29dc07e08cbc71a";
			adxRibbonGroup_.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonGroup_.Ribbons = ADXRibbons.msrOutlookExplorer;
			// 
			// adxRibbonButton1
			// 
			adxRibbonButton1.Caption = "Konfiguration";
			adxRibbonButton1.Id = "adxRibbonButton_17f8bc18a5314010a0b0db23235cac69";
			adxRibbonButton1.Image = 0;
			adxRibbonButton1.ImageList = imageList1;
			adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonButton1.Ribbons = ADXRibbons.msrOutlookExplorer;
			adxRibbonButton1.Size = ADXRibbonXControlSize.Large;
			adxRibbonButton1.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton1_OnClick);
			// 
			// imageList1
			// 
			imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList1.ImageStream");
			imageList1.TransparentColor = System.Drawing.Color.Transparent;
			imageList1.Images.SetKeyName(0, "config_32x32.png");
			imageList1.Images.SetKeyName(1, "document_magnifier_32x32.png");
			imageList1.Images.SetKeyName(2, "decrypt_32x32.png");
			imageList1.Images.SetKeyName(3, "icon_stift_24x24.ico");
			imageList1.Images.SetKeyName(4, "encrypt_32x32.png");
			// 
			// adxRibbonTab_MailRead_OSOC
			// 
			adxRibbonTab_MailRead_OSOC.Caption = "Zalritec OC/OS";
			adxRibbonTab_MailRead_OSOC.Controls.Add(adxRibbonGroup_OS);
			adxRibbonTab_MailRead_OSOC.Controls.Add(adxRibbonGroup_OC);
			adxRibbonTab_MailRead_OSOC.Id = "adxRibbonTab_38af14978c5f41dcaf07220bbcefcf6d";
			adxRibbonTab_MailRead_OSOC.Ribbons = ADXRibbons.msrOutlookMailRead;
			// 
			// adxRibbonGroup_OS
			// 
			adxRibbonGroup_OS.Caption = " Office-Signer";
			adxRibbonGroup_OS.Controls.Add(adxRibbonButton_SigCheck);
			adxRibbonGroup_OS.Id = "adxRibbonGroup_bc7ff418661c46ee929c77139e127bf9";
			adxRibbonGroup_OS.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonGroup_OS.Ribbons = ADXRibbons.msrOutlookMailRead;
			// 
			// adxRibbonButton_SigCheck
			// 
			adxRibbonButton_SigCheck.Caption = "Signaturen überprüfen";
			adxRibbonButton_SigCheck.Id = "adxRibbonButton_750600a9ccfc4d6b92b6efe2ed8f8e58";
			adxRibbonButton_SigCheck.Image = 1;
			adxRibbonButton_SigCheck.ImageList = imageList1;
			adxRibbonButton_SigCheck.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonButton_SigCheck.Ribbons = ADXRibbons.msrOutlookMailRead;
			adxRibbonButton_SigCheck.Size = ADXRibbonXControlSize.Large;
			adxRibbonButton_SigCheck.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton_SigCheck_OnClick);
			// 
			// adxRibbonGroup_OC
			// 
			adxRibbonGroup_OC.Caption = "Office-Cryptor";
			adxRibbonGroup_OC.Controls.Add(adxRibbonButton_Decrypt);
			adxRibbonGroup_OC.Id = "adxRibbonGroup_c8d0a60ae5bd4d6794977e141c169ab0";
			adxRibbonGroup_OC.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonGroup_OC.Ribbons = ADXRibbons.msrOutlookMailRead;
			// 
			// adxRibbonButton_Decrypt
			// 
			adxRibbonButton_Decrypt.Caption = "Anhänge entschlüsseln";
			adxRibbonButton_Decrypt.Id = "adxRibbonButton_2cb6d9a28a6e46d386cd959e2ec3347b";
			adxRibbonButton_Decrypt.Image = 2;
			adxRibbonButton_Decrypt.ImageList = imageList1;
			adxRibbonButton_Decrypt.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonButton_Decrypt.Ribbons = ADXRibbons.msrOutlookMailRead;
			adxRibbonButton_Decrypt.Size = ADXRibbonXControlSize.Large;
			adxRibbonButton_Decrypt.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton_Decrypt_OnClick);
			// 
			// adxOutlookEvents
			// 
			adxOutlookEvents.InspectorActivate += new ADXOlInspector_EventHandler(adxOutlookEvents_InspectorActivate);
			// 
			// adxRibbonGroup2
			// 
			adxRibbonGroup2.Caption = " Office-Cryptor";
			adxRibbonGroup2.Controls.Add(adxRibbonButton2);
			adxRibbonGroup2.Id = "adxRibbonGroup_bd62fff6492e46b4a0c094e68dd596d3";
			adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonGroup2.Ribbons = ADXRibbons.msrOutlookMailRead | ADXRibbons.msrOutlookMailCompose;
			// 
			// adxRibbonButton2
			// 
			adxRibbonButton2.Caption = "Anhänge entschlüsseln";
			adxRibbonButton2.Id = "adxRibbonButton_c067667025d04e3aa0323f8317a08c07";
			adxRibbonButton2.Image = 2;
			adxRibbonButton2.ImageList = imageList1;
			adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonButton2.Ribbons = ADXRibbons.msrOutlookMailRead | ADXRibbons.msrOutlookMailCompose;
			adxRibbonButton2.Size = ADXRibbonXControlSize.Large;
			// 
			// adxRibbonTab_MailCompose_OSOC
			// 
			adxRibbonTab_MailCompose_OSOC.Caption = "Zalritec OC/OS";
			adxRibbonTab_MailCompose_OSOC.Controls.Add(adxRibbonGroup_OSSig);
			adxRibbonTab_MailCompose_OSOC.Controls.Add(adxRibbonGroup_OCcrypt);
			adxRibbonTab_MailCompose_OSOC.Id = "adxRibbonTab_3accd6206cae481985388f1244ef4929";
			adxRibbonTab_MailCompose_OSOC.Ribbons = ADXRibbons.msrOutlookMailCompose;
			// 
			// adxRibbonGroup_OSSig
			// 
			adxRibbonGroup_OSSig.Caption = "Office-Signer";
			adxRibbonGroup_OSSig.Controls.Add(adxRibbonButton_AttmSign);
			adxRibbonGroup_OSSig.Id = "adxRibbonGroup_9b5d6687afcf499196bb6d0b80e1b915";
			adxRibbonGroup_OSSig.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonGroup_OSSig.Ribbons = ADXRibbons.msrOutlookMailCompose;
			// 
			// adxRibbonGroup_OCcrypt
			// 
			adxRibbonGroup_OCcrypt.Caption = "Office-Cryptor";
			adxRibbonGroup_OCcrypt.Controls.Add(adxRibbonButton_AttchmEncrypt);
			adxRibbonGroup_OCcrypt.Id = "adxRibbonGroup_1a5e848c3eef40ffa52ec584d3e551c7";
			adxRibbonGroup_OCcrypt.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonGroup_OCcrypt.Ribbons = ADXRibbons.msrOutlookMailCompose;
			// 
			// adxRibbonButton_AttchmEncrypt
			// 
			adxRibbonButton_AttchmEncrypt.Caption = "Anhänge verschlüsseln";
			adxRibbonButton_AttchmEncrypt.Id = "adxRibbonButton_87f7bf87dbb742968f64031196f7b88d";
			adxRibbonButton_AttchmEncrypt.Image = 4;
			adxRibbonButton_AttchmEncrypt.ImageList = imageList1;
			adxRibbonButton_AttchmEncrypt.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonButton_AttchmEncrypt.Ribbons = ADXRibbons.msrOutlookMailCompose;
			adxRibbonButton_AttchmEncrypt.Size = ADXRibbonXControlSize.Large;
			adxRibbonButton_AttchmEncrypt.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton_AttchmEncrypt_OnClick);
			// 
			// adxRibbonButton_AttmSign
			// 
			adxRibbonButton_AttmSign.Caption = "Anhänge signieren";
			adxRibbonButton_AttmSign.Id = "adxRibbonButton_c950b15b9e9e43b4a64063336a891f14";
			adxRibbonButton_AttmSign.Image = 3;
			adxRibbonButton_AttmSign.ImageList = imageList1;
			adxRibbonButton_AttmSign.ImageTransparentColor = System.Drawing.Color.Transparent;
			adxRibbonButton_AttmSign.Ribbons = ADXRibbons.msrOutlookMailCompose;
			adxRibbonButton_AttmSign.Size = ADXRibbonXControlSize.Large;
			adxRibbonButton_AttmSign.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton_AttmSign_OnClick);
			// 
			// AddinModule
			// 
			AddinName = "OC_OSOutlookAdd_In";
			SupportedApps = ADXOfficeHostApp.ohaOutlook;
		}

        /// <summary>
        /// The ComRegisterFunction attribute makes COM registration of the assembly call this,
        /// which hands the type to Add-in Express to write the add-in's registration.
        /// </summary>
        [ComRegisterFunction]
		public static void AddinRegister(Type t)
		{
			ADXAddinModule.ADXRegister(t);
		}

        /// <summary>
        /// Counterpart called on COM unregistration, removing what AddinRegister wrote.
        /// </summary>
        [ComUnregisterFunction]
		public static void AddinUnregister(Type t)
		{
			ADXAddinModule.ADXUnregister(t);
		}
        #endregion

        #region Add-in Express automatic code
        // Required by Add-in Express - do not modify
        // the methods within this region
        public override void UninstallControls()
		{
			base.UninstallControls();
		}

		/// <summary>
		/// Narrows the base CurrentInstance with an as-cast, so it yields null rather than throwing
		/// if the current instance is not this class.
		/// </summary>
		public static new AddinModule CurrentInstance
		{
			get
			{
				return ADXAddinModule.CurrentInstance as AddinModule;
			}
		}

		/// <summary>
		/// Returns null if the host application is not an Outlook application object.
		/// </summary>
		public Microsoft.Office.Interop.Outlook._Application OutlookApp
		{
			get
			{
				return (HostApplication as Microsoft.Office.Interop.Outlook._Application);
			}
		}

		#endregion

		/// <summary>
		/// Shows the configuration dialog modally and disposes it once it closes.
		/// </summary>
		private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
		{
			OCOS_Configuration config = new OCOS_Configuration();
			config.ShowDialog();
			config.Dispose();
		}

		/// <summary>
		/// Runs every time an Outlook inspector is activated and sets the read-tab button states
		/// for that item. Registry, COM and cast failures all end in the catch, which logs and
		/// hides the read tab.
		/// </summary>
		private void adxOutlookEvents_InspectorActivate(object sender, object inspector, string folderName)
		{
            // Company and product names from the application settings form the per-user registry
            // path Software\company\product that holds the feature flags.
            string RegCompanyName = OC_OSOutlookAdd_In.Properties.Settings.Default.Reg_CompanyName;
            string RegProductName = OC_OSOutlookAdd_In.Properties.Settings.Default.Reg_ProductName;
            
            bool useOs = false;
            bool useOc = false;
            try
            {
                Microsoft.Office.Interop.Outlook.Inspector currInsp = (Microsoft.Office.Interop.Outlook.Inspector)inspector;
                Object anItem = currInsp.CurrentItem;
                if (anItem is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    Microsoft.Office.Interop.Outlook.MailItem mailItem = (Microsoft.Office.Interop.Outlook.MailItem)anItem;

                    // If the key or one of its values is missing, OpenSubKey or GetValue returns
                    // null. The following dereference then throws and the read tab is hidden.
                    var key = Registry.CurrentUser.OpenSubKey(@"Software\" + RegCompanyName + @"\" + RegProductName, true);
                    // A flag counts as on only when its stored value prints exactly as the boolean
                    // true does ("True"), so a stored 1 or "true" reads as off.
                    useOs = key.GetValue("use_OS").ToString() == true.ToString();
                    useOc = key.GetValue("use_OC").ToString() == true.ToString();
                    key.Close();

                    // When a flag is off, its button keeps whatever Enabled state an earlier
                    // activation left on it.
                    if (useOs)
                    {
                        OfficeSignerInformation oi = osTools.GetOfficeSignerInformation();
                        // Checking needs both signer information from the tool and at least one
                        // attachment; a mail with zero attachments leaves the button disabled.
                        adxRibbonButton_SigCheck.Enabled = ((oi != null) && (mailItem.Attachments.Count > 0));
                    }

                    if (useOc)
                    {
                        OfficeCryptorInformation oc = ocTools.GetOfficeCryptorInformation();
                        adxRibbonButton_Decrypt.Enabled = ((oc != null) && (mailItem.Attachments.Count > 0));
                        //WindowsVersion
                        if (Environment.OSVersion.Version.Major == 5)
                        {
                            adxRibbonButton_Decrypt.Enabled = false;
                        }
                        //AttchmDecrypt button enabled if there are any encrypted Attms
                        if (adxRibbonButton_Decrypt.Enabled == true)
                        {
                            // Attachment names are gathered first and counted in a second pass.
                            // Only names that contain "encrypted" after the first character count:
                            // "a.docx.encrypted" has index 7 > 0 and counts, while "encrypted.doc"
                            // has index 0 and does not.
                            List<string> attchms = new List<string>();
                            foreach (Microsoft.Office.Interop.Outlook.Attachment itemAtt in mailItem.Attachments)
                            {
                                attchms.Add(itemAtt.FileName);
                            }
                            int encrAtt = 0;
                            foreach (string attname in attchms)
                            {
                                if (attname.IndexOf("encrypted") > 0)
                                {
                                    encrAtt += 1;
                                }
                            }
                            if (encrAtt == 0)
                            {
                                // A mail without encrypted attachments gets no decrypt button.
                                this.adxRibbonButton_Decrypt.Enabled = false;
                            }
                        }
                    }
                }
                // Reached for non-mail items too, so the tab is shown whenever no exception
                // occurred.
                adxRibbonTab_MailRead_OSOC.Visible = true;
            }
            catch (Exception ex)
            {
                Logger.Log("adxOutlookEvents_InspectorActivate: " + ex.Message);
                adxRibbonTab_MailRead_OSOC.Visible = false;
            }

		}

		/// <summary>
		/// Decryptes the attachments of the current e-mail and saves them to a selected directory.
		/// </summary>
		private void adxRibbonButton_Decrypt_OnClick(object sender, IRibbonControl control, bool pressed)
		{
            // Declared outside the try so the finally block can release it even when an exception
            // occurs partway through.
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
			try
			{
                
                FolderBrowserDialog fbDialog = new FolderBrowserDialog();
                // The folder picker starts in the user's Personal folder; cancelling skips
                // decryption, but the finally cleanup still runs.
                fbDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fbDialog.ShowNewFolderButton = true;
                if (fbDialog.ShowDialog() == DialogResult.OK)
                {
                    Logger.Log("start decryption");
                    OfficeCryptorParameter paramdecr = new OfficeCryptorParameter();
                    Logger.Log("create tempcopies");

                    //get current mailitem
                    Microsoft.Office.Interop.Outlook.Application outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
                    // The mail comes from a fresh Application object's active inspector. With no
                    // active inspector, or a non-mail item, the dereference or cast throws into
                    // the catch.
                    Microsoft.Office.Interop.Outlook.Inspector inspector = outlookApplication.ActiveInspector();
                    mailItem = (Microsoft.Office.Interop.Outlook.MailItem)inspector.CurrentItem;

                    foreach (Microsoft.Office.Interop.Outlook.Attachment itemAtt in mailItem.Attachments)
                    {
                        Logger.Log("save attachment " + itemAtt.FileName + " as tempfile");
                        ParamFile pf = new ParamFile();
                        // Each attachment path is built from its bare file name inside the temp
                        // decrypt folder, so two attachments with the same name map to the same
                        // path.
                        pf.path = Path.Combine(Path.GetTempPath(), "zalritec", "decrypt", Path.GetFileName(itemAtt.FileName));
                        if (!System.IO.Directory.Exists(Path.Combine(Path.GetTempPath(), "zalritec", "decrypt")))
                        {
                            System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalritec", "decrypt"));
                        }

                        Logger.Log("check if attachment " + itemAtt.FileName + " is encrypted");
                        // Only names ending exactly in ".encrypted" are saved and queued; every
                        // other attachment is left out of the parameter.
                        bool encrAtt = itemAtt.FileName.EndsWith(".encrypted");
                        if (encrAtt)
                        {
                            itemAtt.SaveAsFile(pf.path);
                            paramdecr.file.Add(pf);
                        }

                    }
                    Logger.Log("start decrypt.exe");
                    // A false return shows a generic support message. Exceptions thrown while
                    // saving or moving files go to the catch instead, which shows the exception
                    // text.
                    if (ocTools.Decrypt(paramdecr))
                    {
                        Logger.Log("save decrypted files");
                        foreach (ParamFile pf in paramdecr.file)
                        {
                            // Removing the last extension gives the decrypted name, e.g.
                            // temp\decrypt\report.docx.encrypted -> report.docx. The file with
                            // that name next to the saved copy is moved into the chosen folder.
                            string decrFileName = Path.GetFileNameWithoutExtension(pf.path);
                            string filePath = Path.Combine(Path.GetDirectoryName(pf.path), decrFileName);
                            Logger.Log("save decrypted file " + pf.path + " to " + Path.Combine(fbDialog.SelectedPath, decrFileName));
                            // File.Move throws if the target already exists. The outer catch then
                            // reports the error, and the cleanup in finally still runs.
                            File.Move(filePath, Path.Combine(fbDialog.SelectedPath, decrFileName));
                        }
                    }
                    else
                    {
                        Logger.Log("cannot decrypt files");
                        MessageBox.Show("Beim Entschlüsseln der Anhänge ist ein unerwarteter Fehler aufgetreten, bitte verständigen Sie den Support.",
                                        "Fehler beim Entschlüsseln", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
			catch (Exception ex)
			{
                Logger.Log("cannot decrypt files" + ex);
				MessageBox.Show("Beim Entschlüsseln der Anhänge ist folgender Fehler aufgetreten\n" + ex.Message,
								"Fehler beim Entschlüsseln", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
            finally
            {
                Logger.Log("clean up");
                try
                {
                    // Deletes the files one by one and then the now-empty folder. If the folder
                    // was never created, for example after a cancelled dialog, GetFiles throws and
                    // the error is only logged.
                    foreach (string file in System.IO.Directory.GetFiles(Path.Combine(Path.GetTempPath(), "zalritec", "decrypt")))
                    {
                        File.Delete(file);
                    }
                    System.IO.Directory.Delete(Path.Combine(Path.GetTempPath(), "zalritec", "decrypt"));

                }
                catch (Exception ex)
                {
                    Logger.Log("error delete folder " + Path.Combine(Path.GetTempPath(), "zalritec", "decrypt") + ex);

                }
                // Releases the mail's runtime-callable wrapper whether decryption succeeded,
                // failed or was cancelled.
                if(mailItem != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(mailItem);
            }
		}

        private void adxRibbonButton_AttchmEncrypt_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
            try
            {
                Microsoft.Office.Interop.Outlook.Application outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.Inspector inspector = outlookApplication.ActiveInspector();
                mailItem = (Microsoft.Office.Interop.Outlook.MailItem)inspector.CurrentItem;
                // A mail with no attachments gets a message box and nothing else. Otherwise the
                // encrypt dialog opens non-modally with the mail item, and the handler returns
                // right away.
                if ((inspector != null) && (mailItem != null))
                {
                    if (mailItem.Attachments.Count == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Es sind keine Anhänge vorhanden.");
                        return;
                    }
                    else
                    {
                        EncryptDialog ed = new EncryptDialog(mailItem);
                        ed.Show();
                        return;
                    }
                }
            }

            catch (System.Exception ex)
            {
                // Errors here are only logged; the user sees no message box.
                Logger.Log("adxRibbonButton_AttchmEncrypt_OnClick: " + ex);
            }
            finally
            {
                // Runs after the non-modal dialog has opened, so the wrapper is released while
                // that dialog may still hold the same mail reference.
                if (mailItem != null) Marshal.ReleaseComObject(mailItem);
            }
        }

        /// <summary>
        /// Shows the verification reports for the attachments of the current e-mail.
        /// </summary>
        private void adxRibbonButton_SigCheck_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
            try
            {
                Microsoft.Office.Interop.Outlook.Application outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.Inspector inspector = outlookApplication.ActiveInspector();
                mailItem = (Microsoft.Office.Interop.Outlook.MailItem)inspector.CurrentItem;
                // The verify dialog is modal, and the using block disposes it when it closes,
                // before finally releases the mail.
                using (VerifyDialog dialog = new VerifyDialog(mailItem)) dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log("cannot verify files" + ex);
                MessageBox.Show("Beim Überprüfen der Signaturen ist folgender Fehler aufgetreten\n" + ex.Message,
                                "Fehler beim Überprüfen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (mailItem != null) Marshal.ReleaseComObject(mailItem);
            }
        }

        /// <summary>
        /// Signs the attachments of the current e-mail and puts the signed files into the mail in
        /// their place.
        /// </summary>
        private void adxRibbonButton_AttmSign_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
            // Every attachment is staged in this fixed temp subfolder, and the finally block
            // removes it in every outcome, including the early return for a mail without
            // attachments.
            string tempPath = Path.Combine(Path.GetTempPath(), "zalritec", "sign");
            try
            {
                //get current mailitem
                Microsoft.Office.Interop.Outlook.Application outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.Inspector inspector = outlookApplication.ActiveInspector();
                mailItem = (Microsoft.Office.Interop.Outlook.MailItem)inspector.CurrentItem;
                if (mailItem.Attachments.Count == 0)
                {
                    MessageBox.Show("Es sind keine Anhänge vorhanden.");
                    return;
                }

                Logger.Log("start signing");
                if (!System.IO.Directory.Exists(tempPath))
                {
                    System.IO.Directory.CreateDirectory(tempPath);
                }
                OfficeSignerParameter paramsign = new OfficeSignerParameter();
                paramsign.mode = Mode.sign;
                foreach (Microsoft.Office.Interop.Outlook.Attachment itemAtt in mailItem.Attachments)
                {
                    Logger.Log("save attachment " + itemAtt.FileName + " as tempfile");
                    SignatureFile sf = new SignatureFile();
                    // As with decryption, attachments are keyed by bare file name, so same-named
                    // attachments overwrite each other's temp copy.
                    sf.path = Path.Combine(tempPath, Path.GetFileName(itemAtt.FileName));
                    sf.mode = Mode.sign;
                    itemAtt.SaveAsFile(sf.path);
                    paramsign.file.Add(sf);
                }
                // An empty result file is created before the signer call, giving it an existing
                // path at osresult.xml inside the temp folder.
                paramsign.resultfile.path = Path.Combine(tempPath, "osresult.xml");
                File.Create(paramsign.resultfile.path).Close();

                Logger.Log("call office signer");
                SignatureResult signatureResult = osTools.CallOfficeSigner(paramsign);
                foreach (ResultFile rf in signatureResult.file)
                {
                    // Only files with an outpath were signed; they replace the attachment of the
                    // same name.
                    if (rf.outpath == null) continue;
                    // Matches the result to the attachment with the same file name, deletes that
                    // attachment and adds the signed file. The break stops the loop right away, so
                    // the changed Attachments collection is not iterated further.
                    foreach (Microsoft.Office.Interop.Outlook.Attachment itemAtt in mailItem.Attachments)
                    {
                        if (itemAtt.FileName == Path.GetFileName(rf.path))
                        {
                            Logger.Log("replace attachment " + itemAtt.FileName + " by " + rf.outpath);
                            itemAtt.Delete();
                            mailItem.Attachments.Add(rf.outpath);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("cannot sign files" + ex);
                MessageBox.Show("Beim Signieren der Anhänge ist folgender Fehler aufgetreten\n" + ex.Message,
                                "Fehler beim Signieren", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Logger.Log("clean up");
                // Cleanup runs after every path through the method; the temp folder is handed to
                // Tools.DeleteFolder before the mail wrapper is released.
                Tools.DeleteFolder(tempPath);
                if (mailItem != null) Marshal.ReleaseComObject(mailItem);
            }
        }
    }
}
