/*
 * Encrypts the attachments of one mail through an external cryptor and swaps them for the
 * encrypted files. On Load, each attachment whose name does not end in ".encrypted" is saved into
 * a folder under the user's temp path, and its path goes into one parameter set handed to
 * OfficeCryptorTools.Encrypt. On success each original is deleted, its encrypted copy is attached
 * and a green row is listed; on a reported failure a message box appears instead. The temp folder
 * is removed afterwards, and any exception shows its message and closes the dialog.
 */
namespace OC_OSOutlookAdd_In
{
	using Microsoft.Office.Interop.Outlook;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog that encrypts the attachments of one mail with the cryptor, puts the encrypted files
	/// into the mail in their place and lists one row per file. The work runs in
	/// EncryptDialog_Load, because the ribbon handler releases the mail item once Show() returns.
	/// </summary>
	public class EncryptDialog : Form
	{
		private MailItem currentMailItem;
		private Button btn_OK;
		private ListView lv_EncryptedAttachments;
		private ColumnHeader ch_FileName;
		private ColumnHeader ch_Info;
		private OfficeCryptorTools ocTools = new OfficeCryptorTools();

		public EncryptDialog(MailItem mailItem)
		{
			this.InitializeComponent();
			this.currentMailItem = mailItem;
		}

		private void btn_OK_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void InitializeComponent()
		{
			this.btn_OK = new Button();
			this.lv_EncryptedAttachments = new ListView();
			this.ch_FileName = new ColumnHeader();
			this.ch_Info = new ColumnHeader();
			base.SuspendLayout();
			this.btn_OK.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.btn_OK.Location = new Point(609, 327);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new Size(87, 27);
			this.btn_OK.TabIndex = 2;
			this.btn_OK.Text = "OK";
			this.btn_OK.UseVisualStyleBackColor = true;
			this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
			this.lv_EncryptedAttachments.Anchor = (AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom) | AnchorStyles.Left;
			this.lv_EncryptedAttachments.Columns.AddRange(new ColumnHeader[] { this.ch_FileName, this.ch_Info });
			this.lv_EncryptedAttachments.GridLines = true;
			this.lv_EncryptedAttachments.Location = new Point(19, 14);
			this.lv_EncryptedAttachments.Name = "lv_EncryptedAttachments";
			this.lv_EncryptedAttachments.Size = new Size(677, 303);
			this.lv_EncryptedAttachments.TabIndex = 1;
			this.lv_EncryptedAttachments.UseCompatibleStateImageBehavior = false;
			this.lv_EncryptedAttachments.View = View.Details;
			this.ch_FileName.Text = "Datei";
			this.ch_FileName.Width = 266;
			this.ch_Info.Text = "Informationen";
			this.ch_Info.Width = 433;
			base.AutoScaleDimensions = new SizeF(7f, 15f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(710, 367);
			base.Controls.Add(this.lv_EncryptedAttachments);
			base.Controls.Add(this.btn_OK);
			base.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			base.Name = "EncryptDialog";
			this.Text = "Anhänge verschlüsseln";
			base.Load += new EventHandler(this.EncryptDialog_Load);
			base.ResumeLayout(false);
		}

		private void EncryptDialog_Load(object sender, EventArgs e)
		{
			try
			{
				if ((this.currentMailItem != null) && (this.currentMailItem.Attachments.Count > 0))
				{
					string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zalritec", "encrypt");
					if (!Directory.Exists(tempPath))
					{
						Directory.CreateDirectory(tempPath);
					}
					OfficeCryptorParameter parameters = new OfficeCryptorParameter();
					List<Attachment> attachments = new List<Attachment>();
					// Deleting and adding happen only after this loop, so the Attachments
					// collection is not changed while it is being enumerated.
					foreach (Attachment attachment in this.currentMailItem.Attachments)
					{
						// Attachments that are encrypted already stay as they are.
						if (!attachment.FileName.EndsWith(".encrypted"))
						{
							Logger.Log("save attachment " + attachment.FileName + " as tempfile");
							ParamFile file = new ParamFile
							{
								path = System.IO.Path.Combine(tempPath, System.IO.Path.GetFileName(attachment.FileName))
							};
							attachment.SaveAsFile(file.path);
							// Both lists grow together here, so index i in the replace loop pairs
							// a saved path with the attachment it came from.
							parameters.file.Add(file);
							attachments.Add(attachment);
						}
					}
					Logger.Log("start encrypt.exe");
					if (this.ocTools.Encrypt(parameters))
					{
						// The encryptor leaves "<name>.encrypted" beside each input file.
						for (int i = 0; i < attachments.Count; i++)
						{
							// For an attachment report.pdf this gives
							// <temp>\zalritec\encrypt\report.pdf.encrypted.
							string encrFile = parameters.file[i].path + ".encrypted";
							Logger.Log("replace attachment " + attachments[i].FileName + " by " + encrFile);
							attachments[i].Delete();
							this.currentMailItem.Attachments.Add(encrFile);
							// UseItemStyleForSubItems must be false, or the list view ignores the
							// green ForeColor of the info cell.
							ListViewItem item = new ListViewItem {
								Text = System.IO.Path.GetFileName(encrFile),
								UseItemStyleForSubItems = false
							};
							item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "Anhang wurde verschlüsselt.") {
								ForeColor = Color.Green
							});
							this.lv_EncryptedAttachments.Items.Add(item);
						}
					}
					else
					{
						Logger.Log("cannot encrypt files");
						MessageBox.Show("Beim Verschlüsseln der Anhänge ist ein unerwarteter Fehler aufgetreten, bitte verständigen Sie den Support.",
										"Fehler beim Verschlüsseln", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					Logger.Log("clean up");
					// This runs after either outcome of Encrypt; an exception goes straight to the
					// catch block without reaching it.
					Tools.DeleteFolder(tempPath);
				}
				else
				{
					MessageBox.Show("Diese Email hat keine Anhänge.");
					base.Close();
				}
			}
			catch (System.Exception ex)
			{
				Logger.Log("cannot encrypt files" + ex);
				MessageBox.Show("Beim Verschlüsseln der Anhänge ist folgender Fehler aufgetreten\n" + ex.Message,
								"Fehler beim Verschlüsseln", MessageBoxButtons.OK, MessageBoxIcon.Error);
				base.Close();
			}
		}
	}
}
