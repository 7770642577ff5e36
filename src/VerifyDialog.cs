/*
 * Verifies the attachments of one Outlook mail item and lists the results, then lets the user save
 * the verification reports as XML. On load, each attachment is saved to a temp folder. All of them
 * go to OfficeSignerTools.CallOfficeSigner in one verify_protocol request, and the parsed reports
 * are kept in the protocols field and shown as rows with an icon and a status text. The save
 * button writes those same reports, so it only has something to write after a successful load. The
 * temp folder is removed once the rows are built.
 */
namespace OC_OSOutlookAdd_In
{
	using Microsoft.Office.Interop.Outlook;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	public class VerifyDialog : Form
	{
		/// <summary>
		/// The mail being verified; if it is null or has no attachments, the load handler shows a
		/// message and closes the dialog.
		/// </summary>
		private MailItem currentMailItem;
		private IContainer components;
		private Button btn_OK;
		private Button btn_SaveReport;
		private ListView lv_SignedAttachments;
		private ColumnHeader ch_FileName;
		private ColumnHeader ch_Info;
		private ImageList imageList1;
		private OfficeSignerTools osTools = new OfficeSignerTools();
		/// <summary>
		/// Starts empty and is only replaced in the load handler, so saving before a successful
		/// load writes no files.
		/// </summary>
		private List<verification> protocols = new List<verification>();

		public VerifyDialog(MailItem mailItem)
		{
			this.InitializeComponent();
			this.currentMailItem = mailItem;
		}

		/// <summary>
		/// Writes each report as UTF-8 XML under the verified document's file name, so the report
		/// for a.pdf becomes a.pdf in the chosen folder. If that file exists, a save dialog offers
		/// another name; cancelling it keeps the original path.
		/// </summary>
		private void btn_SaveReport_Click(object sender, EventArgs e)
		{
			try
			{
				Logger.Log("save reports");
				string path = "";
				FolderBrowserDialog dialog = new FolderBrowserDialog();
				SaveFileDialog saveDialog = new SaveFileDialog
				{
					Filter = "XML-Datei|*.xml"
				};
				dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					path = dialog.SelectedPath;
				}
				else
				{
					return;
				}
				foreach (verification verification in this.protocols)
				{
					if (!string.IsNullOrEmpty(path))
					{
						string fileName = System.IO.Path.Combine(path, System.IO.Path.GetFileName(verification.document.name));
						if (File.Exists(fileName) && (saveDialog.ShowDialog() == DialogResult.OK))
						{
							fileName = saveDialog.FileName;
						}
						File.WriteAllText(fileName, Tools.SerializeObjectToXmlString<verification>(verification, Encoding.UTF8));
					}
				}
				MessageBox.Show("Die Reporte wurden gespeichert");
			}
			catch (Exception exception)
			{
				MessageBox.Show("Fehler beim Speichern der Reporte: " + exception.ToString());
			}
		}

		private void btn_OK_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The image list keys map indexes 0 to 3 to ok, error, info and warning icons, and the
		/// load handler picks icons by these indexes.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(VerifyDialog));
			this.btn_OK = new Button();
			this.btn_SaveReport = new Button();
			this.lv_SignedAttachments = new ListView();
			this.ch_FileName = new ColumnHeader();
			this.ch_Info = new ColumnHeader();
			this.imageList1 = new ImageList(this.components);
			base.SuspendLayout();
			this.btn_OK.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.btn_OK.Location = new Point(609, 327);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new Size(87, 27);
			this.btn_OK.TabIndex = 2;
			this.btn_OK.Text = "OK";
			this.btn_OK.UseVisualStyleBackColor = true;
			this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
			this.btn_SaveReport.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.btn_SaveReport.Location = new Point(461, 327);
			this.btn_SaveReport.Name = "btn_SaveReport";
			this.btn_SaveReport.Size = new Size(141, 27);
			this.btn_SaveReport.TabIndex = 3;
			this.btn_SaveReport.Text = "Reports speichern";
			this.btn_SaveReport.UseVisualStyleBackColor = true;
			this.btn_SaveReport.Click += new EventHandler(this.btn_SaveReport_Click);
			this.lv_SignedAttachments.Anchor = (AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom) | AnchorStyles.Left;
			this.lv_SignedAttachments.Columns.AddRange(new ColumnHeader[] { this.ch_FileName, this.ch_Info });
			this.lv_SignedAttachments.GridLines = true;
			this.lv_SignedAttachments.LargeImageList = this.imageList1;
			this.lv_SignedAttachments.Location = new Point(19, 14);
			this.lv_SignedAttachments.Name = "lv_SignedAttachments";
			this.lv_SignedAttachments.Size = new Size(677, 303);
			this.lv_SignedAttachments.SmallImageList = this.imageList1;
			this.lv_SignedAttachments.TabIndex = 4;
			this.lv_SignedAttachments.UseCompatibleStateImageBehavior = false;
			this.lv_SignedAttachments.View = View.Details;
			this.ch_FileName.Text = "Datei";
			this.ch_FileName.Width = 266;
			this.ch_Info.Text = "Informationen";
			this.ch_Info.Width = 433;
			this.imageList1.ImageStream = (ImageListStreamer) resources.GetObject("imageList1.ImageStream");
			this.imageList1.TransparentColor = Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "okay_16x16.png");
			this.imageList1.Images.SetKeyName(1, "error_16x16.png");
			this.imageList1.Images.SetKeyName(2, "info_16x16.png");
			this.imageList1.Images.SetKeyName(3, "warning_16x16.png");
			base.AutoScaleDimensions = new SizeF(7f, 15f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(710, 367);
			base.Controls.Add(this.lv_SignedAttachments);
			base.Controls.Add(this.btn_SaveReport);
			base.Controls.Add(this.btn_OK);
			base.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			base.Name = "VerifyDialog";
			this.Text = "Anhänge verifizieren";
			base.Load += new EventHandler(this.VerifyDialog_Load);
			base.ResumeLayout(false);
		}

		private void VerifyDialog_Load(object sender, EventArgs e)
		{
			try
			{
				if ((this.currentMailItem != null) && (this.currentMailItem.Attachments.Count > 0))
				{
					Logger.Log("get all attachments");
					List<string> fileNames = new List<string>();
					// Attachments are collected by file name and matched back by name later, so
					// two attachments with the same name both resolve to the first match and share
					// one temp path.
					foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in this.currentMailItem.Attachments)
					{
						fileNames.Add(attachment.FileName);
					}
					Logger.Log("create parameter object");
					// GetTempPath is the current user's temp folder; every verified file and the
					// result file are placed here.
					if (!Directory.Exists(System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify")))
					{
						Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify"));
					}
					OfficeSignerParameter parameters = new OfficeSignerParameter
					{
						mode = Mode.verify_protocol
					};
					foreach (string fileName in fileNames)
					{
						Logger.Log("save attachment " + fileName + " as tempfile");
						SignatureFile file = new SignatureFile
						{
							path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify", System.IO.Path.GetFileName(fileName)),
							mode = Mode.verify_protocol
						};
						foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in this.currentMailItem.Attachments)
						{
							if (attachment.FileName == fileName)
							{
								attachment.SaveAsFile(file.path);
								break;
							}
						}
						parameters.file.Add(file);
					}
					parameters.resultfile.path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify", "osresult.xml");
					if (!File.Exists(parameters.resultfile.path))
					{
						File.Create(parameters.resultfile.path).Close();
					}
					Logger.Log("call office signer");
					SignatureResult signatureResult = this.osTools.CallOfficeSigner(parameters);
					Logger.Log("parse verification protocols");
					this.protocols = this.osTools.GetVerificationReport(signatureResult);
					Logger.Log("show protocols in dialog");
					// With no reports, one warning row without a file name is added and the save
					// button is hidden.
					if (this.protocols.Count == 0)
					{
						ListViewItem item = new ListViewItem {
							ImageIndex = 3
						};
						item.UseItemStyleForSubItems = false;
						item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "Keine signierten Dateien gefunden") {
							ForeColor = Color.OrangeRed
						});
						this.lv_SignedAttachments.Items.Add(item);
						this.btn_SaveReport.Visible = false;
					}
					foreach (verification verification in this.protocols)
					{
						// FAILURE rows are skipped for a PDF with a signaturecount of 0, so
						// unsigned PDFs are not listed. Statuses other than FAILURE and SUCCESS
						// get no row.
						if (verification.summary.status == "FAILURE")
						{
							if ((verification.summary.checkprofile != "PDF") || (verification.summary.signaturecount != 0))
							{
								ListViewItem failedItem = new ListViewItem {
									Text = System.IO.Path.GetFileName(verification.document.name),
									ImageIndex = 1
								};
								failedItem.UseItemStyleForSubItems = false;
								string errors = "";
								// Each flag not equal to "true" (case ignored) adds its text;
								// integrity "TRUE", certchain "false", revocation "false" gives "
								// Fehler in der Zertifikatskette; Zertifikat gesperrt;".
								if (verification.summary.validations.integrity.ToLower() != "true")
								{
									errors = errors + " Fehler bei Integritätsprüfung;";
								}
								if (verification.summary.validations.certchain.ToLower() != "true")
								{
									errors = errors + " Fehler in der Zertifikatskette;";
								}
								if (verification.summary.validations.revocation.ToLower() != "true")
								{
									errors = errors + " Zertifikat gesperrt;";
								}
								ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(failedItem, errors) {
									ForeColor = Color.Red
								};
								failedItem.SubItems.Add(subItem);
								this.lv_SignedAttachments.Items.Add(failedItem);
							}
						}
						else if (verification.summary.status == "SUCCESS")
						{
							ListViewItem.ListViewSubItem subItem;
							ListViewItem validItem = new ListViewItem {
								Text = System.IO.Path.GetFileName(verification.document.name),
								ImageIndex = 0
							};
							validItem.UseItemStyleForSubItems = false;
							// A valid signature that uses a hash algorithm flagged by
							// ContainsUnsecureHashAlgos gets the warning icon and orange text
							// instead of green.
							if (this.osTools.ContainsUnsecureHashAlgos(verification))
							{
								validItem.ImageIndex = 3;
								subItem = new ListViewItem.ListViewSubItem(validItem, "ACHTUNG: Algorithmus gemäß SigG nicht mehr sicherheits geeignet") {
									ForeColor = Color.OrangeRed
								};
							}
							else
							{
								subItem = new ListViewItem.ListViewSubItem(validItem, "Signatur ist gültig.") {
									ForeColor = Color.Green
								};
							}
							validItem.SubItems.Add(subItem);
							this.lv_SignedAttachments.Items.Add(validItem);
						}
					}
					Logger.Log("cleanup");
					// Cleanup has its own try, so a failed delete is only logged and the dialog
					// stays open. Files are deleted first because Directory.Delete without
					// recursion needs an empty folder.
					try
					{
						foreach (string tempFile in Directory.GetFiles(System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify")))
						{
							File.Delete(tempFile);
						}
						Directory.Delete(System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify"));
					}
					catch (Exception exception)
					{
						Logger.Log("error delete folder " + System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify") + exception);
					}
				}
				else
				{
					MessageBox.Show("Diese Email hat keine Anhänge.");
					base.Close();
				}
			}
			catch (Exception ex)
			{
				// Any other failure during loading shows the full exception text and closes the
				// dialog.
				MessageBox.Show("Es gab einen Fehler bei der Verifikation: " + ex.ToString());
				base.Close();
			}
		}
	}
}
