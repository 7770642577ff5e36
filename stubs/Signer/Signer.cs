// Stand-in for the signer program (the maker's, with a signing device behind it), which cannot
// be had here. Every answer is computed from the files it is given:
//   Officesigner.exe /paramfile="<xml>"          the ISO-8859-1 parameter file: root fileparams
//       with a mode attribute, a resultfile element and one file element per file (path).
//       mode="sign": signs each file in place (its content plus a trailer with a keyed hash) and
//       reports it as outpath; mode="verify_protocol": writes a verification report beside each
//       file and reports that as outpath. The result file goes to resultfile/@path.
//   Officesigner.exe /sign <sha256|sha1> <file>  signs one file with that algorithm (sha1 gives a
//       signature whose algorithm is no longer suitable)
//   Officesigner.exe /install                    writes HKLM SOFTWARE\Zalritec\Officesigner
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;

static class Signer
{
    private static readonly byte[] Key = Encoding.ASCII.GetBytes("Zalritec Officesigner Stand-in");
    private const string Marker = "\n%%SIGNATURE:";
    private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

    static int Main(string[] args)
    {
        if (args[0] == "/install")
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zalritec\Officesigner"))
            {
                key.SetValue("Folder", Assembly.GetEntryAssembly().Location);
                key.SetValue("DefaultLanguage", "de");
                key.CreateSubKey("Info").SetValue("ProductVersion", Assembly.GetEntryAssembly().GetName().Version.ToString());
            }
            return 0;
        }
        if (args[0] == "/sign")
        {
            Sign(args[2], args[1]);
            return 0;
        }
        XElement param = XDocument.Load(args[0].Substring("/paramfile=".Length).Trim('"')).Root;
        string mode = (string)param.Attribute("mode");
        XElement result = new XElement("SignatureResult");
        foreach (XElement file in param.Elements("file"))
        {
            string path = (string)file.Attribute("path");
            XElement entry = new XElement("file", new XAttribute("path", path), new XAttribute("mode", mode));
            try
            {
                string outpath = path;
                if (mode == "sign")
                {
                    Sign(path, "sha256");
                }
                else
                {
                    outpath = path + ".xml";
                    Save(Verify(path), outpath);
                }
                entry.Add(new XAttribute("outpath", outpath), new XAttribute("returncode", 0), new XAttribute("returnmsg", "OK"));
            }
            catch (Exception ex)
            {
                entry.Add(new XAttribute("returncode", 1), new XAttribute("returnmsg", ex.Message));
            }
            result.Add(entry);
        }
        Save(result, (string)param.Element("resultfile").Attribute("path"));
        return result.Elements().All(entry => (int)entry.Attribute("returncode") == 0) ? 0 : 1;
    }

    private static HMAC Hash(string algorithm)
    {
        if (algorithm == "sha1") return new HMACSHA1(Key);
        return new HMACSHA256(Key);
    }

    private static void Sign(string path, string algorithm)
    {
        byte[] content = File.ReadAllBytes(path);
        string trailer = algorithm + ":" + Convert.ToBase64String(Hash(algorithm).ComputeHash(content));
        File.WriteAllBytes(path, content.Concat(Latin1.GetBytes(Marker + trailer)).ToArray());
    }

    /// <summary>
    /// No trailer: FAILURE with 0 signatures; a trailer that fits: SUCCESS; one that does not fit:
    /// FAILURE with integrity "false".
    /// </summary>
    private static XElement Verify(string path)
    {
        byte[] data = File.ReadAllBytes(path);
        string text = Latin1.GetString(data);
        int at = text.LastIndexOf(Marker, StringComparison.Ordinal);
        bool signed = at >= 0, fits = false;
        XElement signatures = new XElement("signatures");
        if (signed)
        {
            string[] trailer = text.Substring(at + Marker.Length).Split(':');
            fits = Convert.ToBase64String(Hash(trailer[0]).ComputeHash(data, 0, at)) == trailer[1];
            DateTime suitable = trailer[0] == "sha1" ? new DateTime(2015, 12, 31) : DateTime.Today.AddYears(7);
            signatures.Add(new XElement("signature", new XElement("details", new XElement("algorithms",
                new XElement("digest", new XElement("securitysuitable", suitable.ToString("yyyy-MM-dd")))))));
        }
        string valid = (signed && fits).ToString().ToLower(), chain = signed.ToString().ToLower();
        return new XElement("verification",
            new XElement("document", new XElement("name", path)),
            new XElement("summary",
                new XElement("status", signed && fits ? "SUCCESS" : "FAILURE"),
                new XElement("checkprofile", path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "PDF" : "FILE"),
                new XElement("signaturecount", signed ? 1 : 0),
                new XElement("validations", new XElement("integrity", valid), new XElement("certchain", chain), new XElement("revocation", chain))),
            signatures);
    }

    private static void Save(XElement element, string path)
    {
        using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Encoding = Latin1, Indent = true }))
        {
            element.Save(writer);
        }
    }
}
