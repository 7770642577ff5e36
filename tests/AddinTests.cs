/*
 * Drives the add-in end to end through OutlookHost. Each test registers the add-in, builds a
 * HostWindow for one ribbon kind and a mail folder, then clicks buttons, answers dialogs and
 * checks registry values and files. The helpers at the bottom run the signer and cryptor tools
 * from sibling build folders, create mail folders of attachment files, and answer modal dialogs
 * from a timer. Registry keys and open forms are shared state, so several tests delete the
 * settings key first to start blank.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using OutlookHost;
using Xunit;

// The tests share the registry and Windows Forms, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OC_OSOutlookAdd_In.Tests
{
    /// <summary>
    /// The jobs of the add-in as the stand-in Outlook (OutlookHost) registers, loads and shows it.
    /// </summary>
    public class AddinTests
    {
        /// <summary>
        /// Per-user key holding the use_OS and use_OC switches, read and written as strings.
        /// </summary>
        private const string SettingsKey = @"Software\Zalritec\OC_OSOutlookAdd_In";

        [Fact]
        public void RegisterLoadsModuleWithThreeTabsAndUnregisterRemovesIt()
        {
            string dll = typeof(AddinModule).Assembly.Location;
            Program.Register(dll, true);
            AddinModule module = Assert.IsType<AddinModule>(Assert.Single(Program.LoadAddins()));
            // The three tabs are counted as the ADXRibbonTab components in the module's container.
            Assert.Equal(3, module.GetContainer().Components.OfType<ADXRibbonTab>().Count());

            // Unregistering the same path must leave LoadAddins empty, so Register(dll, false)
            // undoes the first call.
            Program.Register(dll, false);
            Assert.Empty(Program.LoadAddins());
        }

        [Fact]
        public void KonfigurationStoresBothSwitchesAndShowsThemAgain()
        {
            // With throwOnMissingSubKey false, this also works when the key is absent, so the
            // dialog starts with nothing stored.
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            using (HostWindow explorer = Show(ADXRibbons.msrOutlookExplorer, null))
            {
                // The handler is armed before the click because the dialog is modal: PerformClick
                // only returns after the timer callback has closed it.
                OnDialog<OCOS_Configuration>(dialog =>
                {
                    foreach (CheckBox box in dialog.Controls.OfType<CheckBox>()) box.Checked = true;
                    FindButton(dialog, "OK").PerformClick();
                });
                FindButton(explorer, "Konfiguration").PerformClick();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                {
                    Assert.Equal("True", key.GetValue("use_OS"));
                    Assert.Equal("True", key.GetValue("use_OC"));
                }

                // This is filled inside the timer callback, which runs before the modal click
                // below returns, so it is set by the time it is asserted.
                bool[] shown = null;
                OnDialog<OCOS_Configuration>(dialog =>
                {
                    shown = dialog.Controls.OfType<CheckBox>().Select(box => box.Checked).ToArray();
                    // Cancel is used so the second opening only reads back what the first one
                    // stored.
                    FindButton(dialog, "Abbrechen").PerformClick();
                });
                FindButton(explorer, "Konfiguration").PerformClick();
                Assert.Equal(new[] { true, true }, shown);
            }
        }

        [Fact]
        public void InspectorActivationSetsReadTabFromSettingsToolsAndAttachments()
        {
            // Both tools are installed first, so only the settings key changes between the three
            // windows below.
            Tool("Cryptor", "encrypt.exe", "/install");
            Tool("Signer", "Officesigner.exe", "/install");
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            using (HostWindow read = Show(ADXRibbons.msrOutlookMailRead, Mail("a.pdf.encrypted")))
            {
                // With no settings key, the verify button is absent and FindButton returns null.
                Assert.Null(FindButton(read, "Signaturen überprüfen"));
            }

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("use_OS", "True");
                key.SetValue("use_OC", "True");
            }
            using (HostWindow read = Show(ADXRibbons.msrOutlookMailRead, Mail("a.pdf.encrypted", "b.txt")))
            {
                Assert.True(FindButton(read, "Anhänge entschlüsseln").Enabled);
                Assert.True(FindButton(read, "Signaturen überprüfen").Enabled);
            }
            // With no .encrypted attachment, decrypt is disabled even though both switches are on.
            using (HostWindow read = Show(ADXRibbons.msrOutlookMailRead, Mail("a.pdf", "b.txt")))
            {
                Assert.False(FindButton(read, "Anhänge entschlüsseln").Enabled);
            }
        }

        [Fact]
        public void EncryptedAttachmentsDecryptToTheirOriginalBytesAndDamagedOnesFail()
        {
            Tool("Cryptor", "encrypt.exe", "/install");
            string mail = Mail("a.pdf", "b.txt");
            using (HostWindow compose = Show(ADXRibbons.msrOutlookMailCompose, mail))
            {
                FindButton(compose, "Anhänge verschlüsseln").PerformClick();
                // The dialog lists one item per attachment, two here. It is closed before the
                // folder is checked.
                Assert.Equal(2, Application.OpenForms.OfType<EncryptDialog>().Single().Controls.OfType<ListView>().Single().Items.Count);
                Application.OpenForms.OfType<EncryptDialog>().Single().Close();
            }
            // Sorting makes files[0] a.pdf.encrypted and files[1] b.txt.encrypted. The plain
            // originals are expected to be gone.
            string[] files = Directory.GetFiles(mail).OrderBy(name => name).ToArray();
            Assert.Equal(new[] { "a.pdf.encrypted", "b.txt.encrypted" }, files.Select(Path.GetFileName));
            Assert.DoesNotContain("Inhalt", File.ReadAllText(files[0]));

            OfficeCryptorParameter param = new OfficeCryptorParameter();
            param.file.Add(new ParamFile { path = files[0] });
            Assert.True(new OfficeCryptorTools().Decrypt(param));
            Assert.Equal("Inhalt von a.pdf", File.ReadAllText(Path.Combine(mail, "a.pdf")));

            byte[] damaged = File.ReadAllBytes(files[1]);
            // Flipping the lowest bit of the last byte must make Decrypt return false. The same
            // param is reused by swapping its path.
            damaged[damaged.Length - 1] ^= 1;
            File.WriteAllBytes(files[1], damaged);
            param.file[0].path = files[1];
            Assert.False(new OfficeCryptorTools().Decrypt(param));

            // A file of the same name in the chosen folder stays, and no decrypted copy stays in temp.
            string known = Guid.NewGuid() + ".pdf";
            // A file already sits in the Personal folder under the name the decrypted attachment
            // will get. The test expects its content "schon da" to survive.
            string kept = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), known);
            File.WriteAllText(kept, "schon da");
            // With no names, Mail gives an empty folder, so the copied encrypted file is its only
            // attachment.
            string received = Mail();
            File.Copy(files[0], Path.Combine(received, known + ".encrypted"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("use_OS", "True");
                key.SetValue("use_OC", "True");
            }
            using (HostWindow read = Show(ADXRibbons.msrOutlookMailRead, received))
            {
                // Both handlers are armed before the click, and each waits for its own title. The
                // error box is closed and the folder picker is confirmed with OK.
                OnDialog<Form>(box => box.Close(), "Fehler beim Entschlüsseln");
                OnDialog<Form>(folder => FindButton(folder, "OK").PerformClick(), "Browse For Folder");
                FindButton(read, "Anhänge entschlüsseln").PerformClick();
            }
            Assert.Equal("schon da", File.ReadAllText(kept));
            File.Delete(kept);
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "zalritec", "decrypt")));

            // Without the cryptor's key both calls fail instead of throwing.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Zalritec\Cryptor");
            // After the cryptor's machine key is deleted, both calls are expected to return false.
            Assert.False(new OfficeCryptorTools().Encrypt(param));
            Assert.False(new OfficeCryptorTools().Decrypt(param));
        }

        [Fact]
        public void SignedAttachmentsVerifyAndChangedOrSha1SignedOnesAreFlagged()
        {
            Tool("Signer", "Officesigner.exe", "/install");
            string mail = Mail("a.pdf", "b.txt");
            using (HostWindow compose = Show(ADXRibbons.msrOutlookMailCompose, mail))
            {
                FindButton(compose, "Anhänge signieren").PerformClick();
            }
            string changed = Path.Combine(mail, "b.txt");
            // Editing b.txt after it was signed changes the hashed bytes, so its report should be
            // FAILURE with integrity "false".
            File.WriteAllText(changed, File.ReadAllText(changed).Replace("Inhalt", "Gehalt"));
            File.WriteAllText(Path.Combine(mail, "c.txt"), "Inhalt von c.txt");
            // c.txt gets an HMACSHA1 trailer. It still verifies as SUCCESS, but the signer reports
            // securitysuitable 2015-12-31 for sha1, so ContainsUnsecureHashAlgos should be true.
            Tool("Signer", "Officesigner.exe", "/sign sha1 \"" + Path.Combine(mail, "c.txt") + "\"");

            OfficeSignerParameter param = new OfficeSignerParameter { mode = Mode.verify_protocol };
            // Sorted by name, the reports come back for a.pdf, b.txt and c.txt, in the order
            // asserted below.
            foreach (string file in Directory.GetFiles(mail).OrderBy(name => name))
            {
                param.file.Add(new SignatureFile { path = file, mode = Mode.verify_protocol });
            }
            // The result file goes in a separate fresh folder so it is not among the files being
            // verified.
            param.resultfile.path = Path.Combine(Mail(), "osresult.xml");
            File.Create(param.resultfile.path).Close();
            OfficeSignerTools osTools = new OfficeSignerTools();
            List<verification> reports = osTools.GetVerificationReport(osTools.CallOfficeSigner(param));

            Assert.Equal(new[] { "SUCCESS", "FAILURE", "SUCCESS" }, reports.Select(report => report.summary.status));
            Assert.Equal("false", reports[1].summary.validations.integrity);
            Assert.False(osTools.ContainsUnsecureHashAlgos(reports[0]));
            Assert.True(osTools.ContainsUnsecureHashAlgos(reports[2]));
        }

        /// <summary>
        /// Runs a stand-in tool from its build folder beside this one and waits for it.
        /// </summary>
        internal static void Tool(string project, string program, string arguments)
        {
            // Swaps the tests\bin part of the path for stubs\<project>\bin and keeps the
            // subfolders after it. For example, ...\tests\bin\Debug\ becomes
            // ...\stubs\Signer\bin\Debug\.
            string folder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", project, "bin"));
            using (Process tool = Process.Start(Path.Combine(folder, program), arguments))
            {
                tool.WaitForExit();
                // A nonzero exit code fails the calling test at once.
                Assert.Equal(0, tool.ExitCode);
            }
        }

        /// <summary>
        /// A mail of the stand-in Outlook: a new folder holding one file per attachment name.
        /// </summary>
        internal static string Mail(params string[] attachments)
        {
            // A unique temp folder per call keeps tests apart. Each attachment holds "Inhalt von
            // <name>", the text the tests later search for.
            string folder = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            foreach (string name in attachments) File.WriteAllText(Path.Combine(folder, name), "Inhalt von " + name);
            return folder;
        }

        /// <summary>
        /// Registers the add-in and shows a window of the stand-in Outlook with it loaded.
        /// </summary>
        internal static HostWindow Show(ADXRibbons ribbon, string mailFolder)
        {
            // Registering on every call keeps this working even after another test has
            // unregistered the add-in.
            Program.Register(typeof(AddinModule).Assembly.Location, true);
            HostWindow window = new HostWindow(Program.LoadAddins(), ribbon, mailFolder);
            window.Show();
            // Lets the new window's pending messages run before the test searches its controls.
            Application.DoEvents();
            return window;
        }

        internal static Button FindButton(Control parent, string text)
        {
            // A depth-first search through nested controls that returns the first Button whose
            // Text matches exactly. It returns null if none is found.
            foreach (Control control in parent.Controls)
            {
                Button found = control as Button;
                if (found != null && found.Text == text) return found;
                found = FindButton(control, text);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Runs answer on the next open dialog of type T (with the title, if one is given), from the
        /// dialog's own message loop.
        /// </summary>
        internal static void OnDialog<T>(Action<T> answer, string title = null) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // loop that a click opens. It checks every 100 ms until a matching form is open.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => title == null || form.Text == title);
                if (dialog == null) return;
                // The timer is disposed before answer runs, so it cannot fire again during a
                // nested loop that answer's own click may start.
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }
    }
}
