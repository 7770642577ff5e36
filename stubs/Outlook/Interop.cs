// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): only the types and
// members that the add-in uses. A mail is a folder on disk; its files are its attachments.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        Inspector ActiveInspector();
    }

    public class Application : _Application
    {
        /// <summary>
        /// The inspector window that the host shows, if any.
        /// </summary>
        internal static Inspector Active;

        public Inspector ActiveInspector()
        {
            return Active;
        }
    }

    public class Inspector
    {
        internal Inspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; private set; }
    }

    public class MailItem
    {
        public MailItem(string folder)
        {
            Attachments = new Attachments(folder);
        }

        public Attachments Attachments { get; private set; }
    }

    public class Attachments : IEnumerable
    {
        private readonly string folder;

        internal Attachments(string folder)
        {
            this.folder = folder;
        }

        public int Count
        {
            get { return Directory.GetFiles(folder).Length; }
        }

        /// <summary>
        /// Copies the file into the mail.
        /// </summary>
        public Attachment Add(object Source)
        {
            string path = Path.Combine(folder, Path.GetFileName((string)Source));
            File.Copy((string)Source, path, true);
            return new Attachment(path);
        }

        public IEnumerator GetEnumerator()
        {
            return Directory.GetFiles(folder).OrderBy(path => path).Select(path => new Attachment(path)).GetEnumerator();
        }
    }

    public class Attachment
    {
        private readonly string path;

        internal Attachment(string path)
        {
            this.path = path;
        }

        public string FileName
        {
            get { return Path.GetFileName(path); }
        }

        public void SaveAsFile(string Path)
        {
            File.Copy(path, Path, true);
        }

        public void Delete()
        {
            File.Delete(path);
        }
    }
}
