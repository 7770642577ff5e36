// Stand-in for the Add-in Express framework (AddinExpress.MSO): only the types and members that
// AddinModule uses. The host program in this folder (Program.cs) plays the part of Outlook.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    [Flags]
    public enum ADXRibbons
    {
        msrOutlookExplorer = 1,
        msrOutlookMailRead = 2,
        msrOutlookMailCompose = 4
    }

    public enum ADXRibbonXControlSize
    {
        Regular,
        Large
    }

    public enum ADXOfficeHostApp
    {
        ohaOutlook
    }

    public interface IRibbonControl
    {
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);

    public class ADXAddinModule : Component
    {
        /// <summary>
        /// Registry key under HKCU that lists the add-ins which the host loads.
        /// </summary>
        public const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins\";

        public static ADXAddinModule CurrentInstance { get; internal set; }

        public object HostApplication { get; internal set; }

        public string AddinName { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        /// <summary>
        /// Registers the add-in under its ProgId (there is no COM class registry here, so the key
        /// keeps the assembly's path for the host).
        /// </summary>
        public static void ADXRegister(Type t)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinsKey + ProgId(t)))
            {
                key.SetValue("LoadBehavior", 3);
                key.SetValue("Assembly", t.Assembly.Location);
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinsKey + ProgId(t), false);
        }

        internal static string ProgId(Type t)
        {
            ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            return progId != null ? progId.Value : t.FullName;
        }
    }

    public class ADXRibbonControl : Component, IRibbonControl
    {
        public ADXRibbonControl(IContainer container)
        {
            container.Add(this);
            Visible = true;
            Enabled = true;
        }

        public string Caption { get; set; }

        public string Id { get; set; }

        public ADXRibbons Ribbons { get; set; }

        public Color ImageTransparentColor { get; set; }

        public bool Visible { get; set; }

        public bool Enabled { get; set; }
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
            Controls = new List<ADXRibbonGroup>();
        }

        public List<ADXRibbonGroup> Controls { get; private set; }
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
            Controls = new List<ADXRibbonButton>();
        }

        public List<ADXRibbonButton> Controls { get; private set; }
    }

    public class ADXRibbonButton : ADXRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public int Image { get; set; }

        public ImageList ImageList { get; set; }

        public ADXRibbonXControlSize Size { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        internal void RaiseClick()
        {
            if (OnClick != null) OnClick(this, this, false);
        }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXOlInspector_EventHandler InspectorActivate;

        internal void RaiseInspectorActivate(object inspector, string folderName)
        {
            if (InspectorActivate != null) InspectorActivate(this, inspector, folderName);
        }
    }
}
