// Stand-in for Outlook as the host program of add-ins:
//   Outlook.exe /regserver <dll>      calls the assembly's [ComRegisterFunction] methods, as regasm does
//   Outlook.exe /unregserver <dll>    calls its [ComUnregisterFunction] methods
//   Outlook.exe                       loads the registered add-ins and shows the explorer window
//   Outlook.exe read <mail folder>    shows a mail-read window for the mail (a folder of attachments)
//   Outlook.exe compose <mail folder> shows a mail-compose window for the mail
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 2 && (args[0] == "/regserver" || args[0] == "/unregserver"))
            {
                Register(args[1], args[0] == "/regserver");
                return;
            }
            List<ADXAddinModule> modules = LoadAddins();
            if (args.Length == 2)
            {
                System.Windows.Forms.Application.Run(new HostWindow(modules, args[0] == "read" ? ADXRibbons.msrOutlookMailRead : ADXRibbons.msrOutlookMailCompose, args[1]));
            }
            else
            {
                System.Windows.Forms.Application.Run(new HostWindow(modules, ADXRibbons.msrOutlookExplorer, null));
            }
        }

        /// <summary>
        /// Unlike regasm, which also writes the COM class entries, this only invokes the marked
        /// static methods and passes each one the type that declares it.
        /// </summary>
        public static void Register(string dll, bool register)
        {
            Type attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            foreach (Type t in Assembly.LoadFrom(dll).GetTypes())
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(attribute, false)) method.Invoke(null, new object[] { t });
                }
            }
        }

        /// <summary>
        /// Creates the module of every add-in registered with LoadBehavior 3.
        /// </summary>
        public static List<ADXAddinModule> LoadAddins()
        {
            List<ADXAddinModule> modules = new List<ADXAddinModule>();
            using (RegistryKey addins = Registry.CurrentUser.CreateSubKey(ADXAddinModule.AddinsKey))
            {
                foreach (string progId in addins.GetSubKeyNames())
                {
                    using (RegistryKey key = addins.OpenSubKey(progId))
                    {
                        // Only LoadBehavior 3 loads here; Outlook also acts on other values such
                        // as 9 or 16, which this host skips.
                        if (!"3".Equals(key.GetValue("LoadBehavior", "").ToString())) continue;
                        // Outlook creates an add-in through its COM ProgId; here the assembly
                        // comes from the path in the Assembly value, and the first type whose
                        // ProgId matches, ignoring case, is instantiated.
                        Assembly assembly = Assembly.LoadFrom((string)key.GetValue("Assembly"));
                        Type type = assembly.GetTypes().First(t => string.Equals(ADXAddinModule.ProgId(t), progId, StringComparison.OrdinalIgnoreCase));
                        ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(type);
                        module.HostApplication = new Microsoft.Office.Interop.Outlook.Application();
                        ADXAddinModule.CurrentInstance = module;
                        modules.Add(module);
                    }
                }
            }
            return modules;
        }
    }

    /// <summary>
    /// The explorer window, or an inspector window for one mail: the add-ins' tabs for that ribbon
    /// as plain buttons, and the mail's attachments.
    /// </summary>
    public class HostWindow : Form
    {
        private readonly List<ADXAddinModule> modules;
        private readonly ADXRibbons ribbon;
        private readonly string mailFolder;
        private readonly Inspector inspector;
        private readonly FlowLayoutPanel ribbonPanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly ListBox attachmentList = new ListBox { Dock = DockStyle.Fill };

        public HostWindow(List<ADXAddinModule> modules, ADXRibbons ribbon, string mailFolder)
        {
            this.modules = modules;
            this.ribbon = ribbon;
            this.mailFolder = mailFolder;
            Size = new System.Drawing.Size(640, 360);
            if (mailFolder == null)
            {
                Text = "Outlook";
            }
            else
            {
                inspector = new Inspector(new MailItem(mailFolder));
                Microsoft.Office.Interop.Outlook.Application.Active = inspector;
                Text = Path.GetFileName(Path.GetFullPath(mailFolder).TrimEnd('/')) + " - Nachricht";
                Controls.Add(attachmentList);
            }
            Controls.Add(ribbonPanel);
            ShowRibbon();
        }

        /// <summary>
        /// Showing the window is its first activation (Xvfb without a window manager activates
        /// no window).
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            RaiseInspectorActivate();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            RaiseInspectorActivate();
        }

        private void RaiseInspectorActivate()
        {
            if (inspector == null) return;
            Microsoft.Office.Interop.Outlook.Application.Active = inspector;
            foreach (ADXOutlookAppEvents events in modules.SelectMany(m => m.GetContainer().Components.OfType<ADXOutlookAppEvents>()))
            {
                Catch(() => events.RaiseInspectorActivate(inspector, Path.GetFileName(mailFolder)));
            }
            ShowRibbon();
        }

        private void ShowRibbon()
        {
            ribbonPanel.Controls.Clear();
            foreach (ADXRibbonTab tab in modules.SelectMany(m => m.GetContainer().Components.OfType<ADXRibbonTab>()))
            {
                if ((tab.Ribbons & ribbon) == 0 || !tab.Visible) continue;
                ribbonPanel.Controls.Add(new Label { Text = tab.Caption + ":", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
                foreach (ADXRibbonButton button in tab.Controls.SelectMany(g => g.Controls))
                {
                    Button control = new Button { Text = button.Caption, Enabled = button.Enabled, AutoSize = true };
                    control.Click += (sender, e) =>
                    {
                        Catch(button.RaiseClick);
                        ShowRibbon();
                    };
                    ribbonPanel.Controls.Add(control);
                }
            }
            if (mailFolder != null)
            {
                attachmentList.Items.Clear();
                foreach (Attachment attachment in ((MailItem)inspector.CurrentItem).Attachments)
                {
                    attachmentList.Items.Add(attachment.FileName);
                }
            }
        }

        /// <summary>
        /// Like the real framework, an exception that a handler throws is caught and printed.
        /// </summary>
        private static void Catch(Action handler)
        {
            try
            {
                handler();
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine("add-in handler failed: " + ex);
            }
        }
    }
}
