/*
 * Edits two per-user on/off settings in the registry: Load reads them into the checkboxes, OK
 * writes both back as "True" or "False" and closes, and Cancel or Escape closes without writing.
 */
namespace OC_OSOutlookAdd_In
{
	using Microsoft.Win32;
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Modal dialog for the per-user switches use_OS and use_OC, kept as "True"/"False" in HKCU
	/// Software\Reg_CompanyName\Reg_ProductName.
	/// </summary>
	public class OCOS_Configuration : Form
	{
		private CheckBox cb_UseOS;
		private CheckBox cb_UseOC;
		private Button btn_OK;
		private Button btn_Cancel;

		public OCOS_Configuration()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// With Reg_CompanyName "A" and Reg_ProductName "B" this gives Software\A\B, relative to
		/// HKEY_CURRENT_USER.
		/// </summary>
		private static string KeyPath
		{
			get { return @"Software\" + Properties.Settings.Default.Reg_CompanyName + @"\" + Properties.Settings.Default.Reg_ProductName; }
		}

		private void btn_OK_Click(object sender, EventArgs e)
		{
			try
			{
				Logger.Log("save configuration");
				// CreateSubKey opens the key or creates it, so the first save also works when
				// nothing has been stored yet.
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
				{
					key.SetValue("use_OS", this.cb_UseOS.Checked.ToString());
					key.SetValue("use_OC", this.cb_UseOC.Checked.ToString());
				}
				base.Close();
			}
			catch (Exception exception)
			{
				// After a failed save the dialog stays open, so the user can try again or cancel.
				MessageBox.Show("Fehler beim Speichern der Konfiguration: " + exception.ToString());
			}
		}

		private void btn_Cancel_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void InitializeComponent()
		{
			this.cb_UseOS = new CheckBox();
			this.cb_UseOC = new CheckBox();
			this.btn_OK = new Button();
			this.btn_Cancel = new Button();
			base.SuspendLayout();
			this.cb_UseOS.AutoSize = true;
			this.cb_UseOS.Location = new Point(19, 19);
			this.cb_UseOS.Name = "cb_UseOS";
			this.cb_UseOS.TabIndex = 0;
			this.cb_UseOS.Text = "Office-Signer verwenden";
			this.cb_UseOS.UseVisualStyleBackColor = true;
			this.cb_UseOC.AutoSize = true;
			this.cb_UseOC.Location = new Point(19, 49);
			this.cb_UseOC.Name = "cb_UseOC";
			this.cb_UseOC.TabIndex = 1;
			this.cb_UseOC.Text = "Office-Cryptor verwenden";
			this.cb_UseOC.UseVisualStyleBackColor = true;
			this.btn_OK.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.btn_OK.Location = new Point(93, 93);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new Size(87, 27);
			this.btn_OK.TabIndex = 2;
			this.btn_OK.Text = "OK";
			this.btn_OK.UseVisualStyleBackColor = true;
			this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
			this.btn_Cancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.btn_Cancel.Location = new Point(186, 93);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new Size(87, 27);
			this.btn_Cancel.TabIndex = 3;
			this.btn_Cancel.Text = "Abbrechen";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new EventHandler(this.btn_Cancel_Click);
			base.AcceptButton = this.btn_OK;
			base.CancelButton = this.btn_Cancel;
			base.AutoScaleDimensions = new SizeF(7f, 15f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(288, 132);
			base.Controls.Add(this.cb_UseOS);
			base.Controls.Add(this.cb_UseOC);
			base.Controls.Add(this.btn_OK);
			base.Controls.Add(this.btn_Cancel);
			base.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "OCOS_Configuration";
			this.Text = "Konfiguration";
			base.Load += new EventHandler(this.OCOS_Configuration_Load);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// A value counts as set only when it is "True"; a missing key or value leaves the box
		/// unchecked.
		/// </summary>
		private void OCOS_Configuration_Load(object sender, EventArgs e)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
			{
				if (key != null)
				{
					// The comparison is ordinal and case-sensitive, so a stored "true" leaves the
					// box unchecked.
					this.cb_UseOS.Checked = Convert.ToString(key.GetValue("use_OS")) == true.ToString();
					this.cb_UseOC.Checked = Convert.ToString(key.GetValue("use_OC")) == true.ToString();
				}
			}
		}
	}
}
