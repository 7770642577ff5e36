namespace OC_OSOutlookAdd_In
{
	using Microsoft.Office.Interop.Outlook;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog that saves every attachment of one mail to a temp folder, has the signer check them
	/// in verify_protocol mode and lists one row per returned verification report.
	/// </summary>
	public class VerifyDialog : Form
	{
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
		/// Replaced by the reports from VerifyDialog_Load and read by the save button. It stays
		/// empty if loading fails.
		/// </summary>
		private List<verification> protocols = new List<verification>();

		public VerifyDialog(MailItem mailItem)
		{
			this.InitializeComponent();
			this.currentMailItem = mailItem;
		}

		private void btn_SaveReport_Click(object sender, EventArgs e)
		{
			try
			{
				Logger.Log("save reports");
				string path = "";
				FolderBrowserDialog dialog = new FolderBrowserDialog();
				SaveFileDialog dialog2 = new SaveFileDialog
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
						// The report file takes the document's file name, not an .xml name. If
						// that file already exists, the user can pick another name; cancelling
						// that dialog overwrites the existing file.
						if (File.Exists(System.IO.Path.Combine(path, System.IO.Path.GetFileName(verification.document.name))) && (dialog2.ShowDialog() == DialogResult.OK))
						{
							fileName = dialog2.FileName;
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
		/// The ImageList key order here (0 okay, 1 error, 2 info, 3 warning) is what the ImageIndex
		/// values in VerifyDialog_Load rely on.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager manager = new ComponentResourceManager(typeof(VerifyDialog));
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
			this.imageList1.ImageStream = (ImageListStreamer) manager.GetObject("imageList1.ImageStream");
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
				// A null mail or one without attachments only shows a message and closes the
				// dialog.
				if ((this.currentMailItem != null) && (this.currentMailItem.Attachments.Count > 0))
				{
					Logger.Log("get all attachments");
					List<string> list = new List<string>();
					foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in this.currentMailItem.Attachments)
					{
						list.Add(attachment.FileName);
					}
					Logger.Log("create parameter object");
					if (!Directory.Exists(System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify")))
					{
						Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify"));
					}
					OfficeSignerParameter parameters = new OfficeSignerParameter
					{
						mode = Mode.verify_protocol
					};
					foreach (string str in list)
					{
						Logger.Log("save attachment " + str + " as tempfile");
						SignatureFile file = new SignatureFile
						{
							path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify", System.IO.Path.GetFileName(str)),
							mode = Mode.verify_protocol
						};
						// The attachment is found by file name. With duplicate names the first
						// match is saved each time, to the same temp path.
						foreach (Microsoft.Office.Interop.Outlook.Attachment attachment2 in this.currentMailItem.Attachments)
						{
							if (attachment2.FileName == str)
							{
								attachment2.SaveAsFile(file.path);
								break;
							}
						}
						parameters.file.Add(file);
					}
					parameters.resultfile.path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify", "osresult.xml");
					// The result file must exist, even empty, before the signer is called.
					if (!File.Exists(parameters.resultfile.path))
					{
						File.Create(parameters.resultfile.path).Close();
					}
					Logger.Log("call office signer");
					SignatureResult signatureResult = this.osTools.CallOfficeSigner(parameters);
					Logger.Log("parse verification protocols");
					this.protocols = this.osTools.GetVerificationReport(signatureResult);
					Logger.Log("show protocols in dialog");
					// With no reports, a warning row is shown and saving is hidden, since there is
					// nothing to write.
					if (this.protocols.Count == 0)
					{
						ListViewItem item = new ListViewItem {
							ImageIndex = 3
						};
						item.UseItemStyleForSubItems = false;
						string text = "Keine signierten Dateien gefunden";
						ListViewItem.ListViewSubItem item2 = new ListViewItem.ListViewSubItem(item, text) {
							ForeColor = Color.OrangeRed
						};
						item.SubItems.Add(item2);
						this.lv_SignedAttachments.Items.Add(item);
						this.btn_SaveReport.Visible = false;
					}
					foreach (verification verification in this.protocols)
					{
						if (verification.summary.status == "FAILURE")
						{
							// A failed PDF report with zero signatures is an unsigned PDF and gets
							// no row. Statuses other than FAILURE and SUCCESS are never listed.
							if ((verification.summary.checkprofile != "PDF") || (verification.summary.signaturecount != 0))
							{
								ListViewItem item3 = new ListViewItem {
									Text = System.IO.Path.GetFileName(verification.document.name),
									ImageIndex = 1
								};
								item3.UseItemStyleForSubItems = false;
								string paramName = "";
								// Each flag counts as passed only when it equals "true" in any
								// case. A null flag throws, and the outer catch closes the dialog.
								if (verification.summary.validations.integrity.ToLower() != "true")
								{
									paramName = paramName + " Fehler bei Integritätsprüfung;";
								}
								if (verification.summary.validations.certchain.ToLower() != "true")
								{
									paramName = paramName + " Fehler in der Zertifikatskette;";
								}
								if (verification.summary.validations.revocation.ToLower() != "true")
								{
									paramName = paramName + " Zertifikat gesperrt;";
								}
								ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(item3, paramName) {
									ForeColor = Color.Red
								};
								item3.SubItems.Add(subItem);
								this.lv_SignedAttachments.Items.Add(item3);
							}
						}
						else if (verification.summary.status == "SUCCESS")
						{
							string str3;
							ListViewItem.ListViewSubItem item5;
							ListViewItem item4 = new ListViewItem {
								Text = System.IO.Path.GetFileName(verification.document.name),
								ImageIndex = 0
							};
							item4.UseItemStyleForSubItems = false;
							// A valid signature that uses an outdated hash algorithm gets the
							// warning icon instead of the okay icon.
							if (this.osTools.ContainsUnsecureHashAlgos(verification))
							{
								item4.ImageIndex = 3;
								str3 = "ACHTUNG: Algorithmus gemäß SigG nicht mehr sicherheits geeignet";
								item5 = new ListViewItem.ListViewSubItem(item4, str3) {
									ForeColor = Color.OrangeRed
								};
							}
							else
							{
								item5 = new ListViewItem.ListViewSubItem(item4, "Signatur ist gültig.") {
									ForeColor = Color.Green
								};
							}
							item4.SubItems.Add(item5);
							this.lv_SignedAttachments.Items.Add(item4);
						}
					}
					Logger.Log("cleanup");
					// Cleanup removes the saved attachments and the result file. Failures are only
					// logged, so the list still shows.
					try
					{
						foreach (string str4 in Directory.GetFiles(System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"zalritec\verify")))
						{
							File.Delete(str4);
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
			catch (Exception exception2)
			{
				MessageBox.Show("Es gab einen Fehler bei der Verifikation: " + exception2.ToString());
				base.Close();
			}
		}
	}
}
