// Stand-in for the cryptor tools encrypt.exe and decrypt.exe, the maker's programs that cannot be
// had here. One program under both names (the build copies encrypt.exe to decrypt.exe):
//   encrypt.exe /paramfile="<xml>"  writes <file>.encrypted beside each file of the parameter file
//   decrypt.exe /paramfile="<xml>"  writes each <name>.encrypted back to <name> beside it
//   encrypt.exe /install            writes HKLM SOFTWARE\Zalritec\Cryptor (Folder = this folder)
// The parameter file has the root fileparams with one file element (attribute path) per file.
// Files are encrypted with AES (key from a fixed phrase) and carry an HMAC-SHA256, so that a
// damaged file fails. Exit code 0 on success, 1 when any file fails.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;

static class Cryptor
{
    private const string Phrase = "Zalritec Cryptor Stand-in";
    private const string Extension = ".encrypted";

    static int Main(string[] args)
    {
        string self = Assembly.GetEntryAssembly().Location;
        if (args.Length == 1 && args[0] == "/install")
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zalritec\Cryptor"))
            {
                key.SetValue("Folder", Path.GetDirectoryName(self));
            }
            return 0;
        }
        bool encrypt = Path.GetFileNameWithoutExtension(self) == "encrypt";
        string paramFile = args[0].Substring("/paramfile=".Length).Trim('"');
        int failures = 0;
        foreach (XElement file in XDocument.Load(paramFile).Root.Elements("file"))
        {
            string path = (string)file.Attribute("path");
            try
            {
                if (encrypt)
                {
                    File.WriteAllBytes(path + Extension, Transform(File.ReadAllBytes(path), true));
                }
                else if (path.EndsWith(Extension))
                {
                    File.WriteAllBytes(path.Substring(0, path.Length - Extension.Length), Transform(File.ReadAllBytes(path), false));
                }
                else
                {
                    throw new ArgumentException("not an encrypted file");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(path + ": " + ex.Message);
                failures++;
            }
        }
        return failures == 0 ? 0 : 1;
    }

    /// <summary>
    /// Encrypted form: HMAC (32 bytes) over IV (16 bytes) and AES-CBC cipher text, then both.
    /// </summary>
    private static byte[] Transform(byte[] data, bool encrypt)
    {
        byte[] keys = new Rfc2898DeriveBytes(Phrase, Encoding.ASCII.GetBytes("Zalritec"), 10000).GetBytes(64);
        using (Aes aes = Aes.Create())
        using (HMACSHA256 mac = new HMACSHA256(keys.Skip(32).ToArray()))
        {
            aes.Key = keys.Take(32).ToArray();
            if (encrypt)
            {
                byte[] body = aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray();
                return mac.ComputeHash(body).Concat(body).ToArray();
            }
            byte[] rest = data.Skip(32).ToArray();
            if (rest.Length < 32 || !mac.ComputeHash(rest).SequenceEqual(data.Take(32)))
            {
                throw new CryptographicException("damaged file");
            }
            aes.IV = rest.Take(16).ToArray();
            return aes.CreateDecryptor().TransformFinalBlock(rest, 16, rest.Length - 16);
        }
    }
}
