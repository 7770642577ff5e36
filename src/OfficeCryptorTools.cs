/*
 * Runs the external encrypt or decrypt program on a set of files. Encrypt and Decrypt each
 * serialize the parameter object to UTF-8 XML and write it to OCparam.xml in the zalritec temp
 * subfolder. They then look up the program paths with GetOfficeCryptorInformation, start the
 * program with a /paramfile argument and block until it exits. Success means exit code 0, and a
 * missing registry entry yields false without starting anything. Both methods write the same file,
 * so each call overwrites the previous parameters.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace OC_OSOutlookAdd_In
{
    public class OfficeCryptorTools
    {
        /// <summary>
        /// Returns true only when the encrypt program exits with code 0. The parameter file is
        /// written before the registry check, so it is left behind even when false comes back
        /// because no cryptor is registered.
        /// </summary>
        public bool Encrypt(OfficeCryptorParameter param)
        {
            bool result = false;

            Logger.Log("create parameter string");
            string pstr = Tools.SerializeObjectToXmlString(param, Encoding.UTF8);

            // The zalritec temp subfolder must already exist; Path.Combine does not create it.
            string paramFile = Path.Combine(Path.GetTempPath(), "zalritec", "OCparam.xml");
            Logger.Log("save parameter file to " + paramFile);
            using (StreamWriter writer = new StreamWriter(paramFile))
            {
                writer.Write(pstr);
            }


            Logger.Log("call encrypt.exe");
            OfficeCryptorInformation info = GetOfficeCryptorInformation();
            if (info == null)
            {
                Logger.Log("no officecryptor found, return false");
                return result;
            }


            // The path is wrapped in quotes because the temp folder can contain spaces, giving
            // /paramfile="...\zalritec\OCparam.xml".
            string arg = "/paramfile=\"" + paramFile + "\"";

            Logger.Log("create process");
            Process p = new Process();
            p.StartInfo.FileName = info.encrypt;
            p.StartInfo.Arguments = arg;

            Logger.Log(info.encrypt);
            Logger.Log(arg);

            Logger.Log("start process");
            p.Start();
            // WaitForExit blocks the calling thread until the program ends, with no timeout;
            // ExitCode can only be read after that exit.
            p.WaitForExit();

            Logger.Log("check exitcode");
            result = p.ExitCode == 0;

            p.Close();

            return result;
        }


        /// <summary>
        /// Mirrors Encrypt but starts the decrypt program, rewriting the same OCparam.xml on each
        /// call.
        /// </summary>
        public bool Decrypt(OfficeCryptorParameter param)
        {
            bool result = false;

            Logger.Log("create parameter string");
            string pstr = Tools.SerializeObjectToXmlString(param, Encoding.UTF8);

            string paramFile = Path.Combine(Path.GetTempPath(), "zalritec", "OCparam.xml");
            Logger.Log("save parameter file to " + paramFile);
            using (StreamWriter writer = new StreamWriter(paramFile))
            {
                writer.Write(pstr);
            }


            Logger.Log("call decrypt.exe");
            OfficeCryptorInformation info = GetOfficeCryptorInformation();
            if (info == null)
            {
                Logger.Log("no officecryptor found, return false");
                return result;
            }


            string arg = "/paramfile=\"" + paramFile + "\"";

            Logger.Log("create process");
            Process p = new Process();
            p.StartInfo.FileName = info.decrypt;
            p.StartInfo.Arguments = arg;

            Logger.Log("start process");
            p.Start();
            p.WaitForExit();

            Logger.Log("check exitcode");
            result = p.ExitCode == 0;

            p.Close();

            return result;
        }


        /// <summary>
        /// Opens HKLM in the view matching the OS bitness, so a 32-bit process still reads 64-bit
        /// entries. Returns null if the Zalritec or Cryptor key is missing.
        /// </summary>
        public OfficeCryptorInformation GetOfficeCryptorInformation()
        {
            Logger.Log("get officecryptor information from registry");
            OfficeCryptorInformation result = new OfficeCryptorInformation();
            Logger.Log("open root path");

            RegistryKey rootKey = null;

            // A 32-bit OS has only the 32-bit view, so Registry32 is opened there.
            if (Environment.Is64BitOperatingSystem)
            {
                rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            
            rootKey = rootKey.OpenSubKey("SOFTWARE");

            Logger.Log("open zalritec key");
            rootKey = rootKey.OpenSubKey("Zalritec");

            if (rootKey == null)
            {
                Logger.Log("no zalritec key found, return null");
                return null;
            }

            Logger.Log("open officecryptor key");
            rootKey = rootKey.OpenSubKey("Cryptor");

            if (rootKey == null)
            {
                Logger.Log("no officecryptor key found, return null");
                return null;
            }

            Logger.Log("get folder");
            // A missing Folder value becomes an empty string, and the two fallbacks below build on
            // it.
            result.folder = rootKey.GetValue("Folder", "").ToString();

            Logger.Log("get encrypt");
            // Without an encrypt value the path is derived from Folder. For example, Folder
            // D:\Cryptor gives D:\Cryptor\encrypt.exe, and an empty Folder gives a bare
            // encrypt.exe.
            result.encrypt = rootKey.GetValue("encrypt", Path.Combine(result.folder, "encrypt.exe")).ToString();

            Logger.Log("get decrypt");
            // Same fallback as encrypt, yielding decrypt.exe under Folder.
            result.decrypt = rootKey.GetValue("decrypt", Path.Combine(result.folder, "decrypt.exe")).ToString();

            return result;
        }
    }
}
