/*
 * Drives the external signer program and reads back what it produced. CallOfficeSigner serializes
 * the parameter object as ISO-8859-1 XML into OSparam.xml in the zalritec temp subfolder. It
 * starts the program found through GetOfficeSignerInformation with a /paramfile argument, waits
 * for it, and deserializes the file named by the parameter's resultfile into a SignatureResult.
 * GetVerificationReport then loads each verification report that result points to.
 * ContainsUnsecureHashAlgos checks a report's digest suitability dates against the current time.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace OC_OSOutlookAdd_In
{
    public class OfficeSignerTools
    {
        /// <summary>
        /// Unlike the cryptor lookup, this opens HKLM in the process's own registry view. Returns
        /// null without the Zalritec or Officesigner key; without Info, ProductVersion is empty.
        /// </summary>
        public OfficeSignerInformation GetOfficeSignerInformation()
        {
            Logger.Log("get officesigner information from registry");
            OfficeSignerInformation result = new OfficeSignerInformation();
            
            Logger.Log("open root path");
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey("SOFTWARE");
            
            Logger.Log("open zalritec key");
            rootKey = rootKey.OpenSubKey("Zalritec");

            if (rootKey == null)
            {
                Logger.Log("no zalritec key found, return null");
                return null;
            }

            Logger.Log("open officesigner key");
            rootKey = rootKey.OpenSubKey("Officesigner");
            
            if (rootKey == null)
            {
                Logger.Log("no officesigner key found, return null");
                return null;
            }
            
            Logger.Log("get path");
            result.Path = rootKey.GetValue("Folder", "").ToString();
            
            Logger.Log("get defaultlanguage");
            // Without a DefaultLanguage value the language falls back to "de".
            result.DefaultLanguage = rootKey.GetValue("DefaultLanguage", "de").ToString();

            Logger.Log("open info key");
            // Info is a subkey of Officesigner; if it is absent this is not an error, and
            // ProductVersion is just left empty.
            rootKey = rootKey.OpenSubKey("Info");

            if (rootKey == null)
            {
                Logger.Log("no info key found");
                result.ProductVersion = "";
            }
            else
            {
                result.ProductVersion = rootKey.GetValue("ProductVersion").ToString();
                Logger.Log("officesigner in version " + result.ProductVersion + " found");
            }

            return result;
        }

        public SignatureResult CallOfficeSigner(OfficeSignerParameter param)
        {
            Logger.Log("create parameter string");
            // ISO-8859-1 is used here and for the writer below, and the result file is read back
            // with the same encoding.
            string pstr = Tools.SerializeObjectToXmlString(param, Encoding.GetEncoding("ISO-8859-1"));

            string paramFile = Path.Combine(Path.GetTempPath(), "zalritec", "OSparam.xml");
            Logger.Log("save parameter file to " + paramFile);
            using (StreamWriter writer = new StreamWriter(paramFile, false, Encoding.GetEncoding("ISO-8859-1")))
            {
                writer.Write(pstr);
            }


            Logger.Log("call officesigner");
            // param.resultfile.path must be set before this call, because the private overload
            // reads the signer's output from it.
            return CallOfficeSigner(paramFile, param.resultfile);
        }


        /// <summary>
        /// Files whose outpath is null add nothing, so the returned list can be shorter than
        /// resultfile.file and its indexes need not match.
        /// </summary>
        public List<verification> GetVerificationReport(SignatureResult resultfile)
        {
            Logger.Log("parse verification reports from file");
            List<verification> result = new List<verification>();

            foreach (ResultFile file in resultfile.file)
            {
                if (file.outpath != null)
                {
                    Logger.Log("parse report " + file.outpath);
                    // Each report is read as ISO-8859-1 text and deserialized into one
                    // verification.
                    result.Add(Tools.DeserializeXmlStringToObject<verification>(File.ReadAllText(file.outpath, Encoding.GetEncoding("ISO-8859-1")), Encoding.GetEncoding("ISO-8859-1")));
                }
            }

            return result;
        }


        /// <summary>
        /// Returns true if any signature's digest suitability date lies before now. The loop does
        /// not stop at the first hit, so every date is still parsed.
        /// </summary>
        public bool ContainsUnsecureHashAlgos(verification verification)
        {
            bool result = false;

            Logger.Log("check hash algos");

            foreach (verificationSignature signature in verification.signatures)
            {
                // Convert.ToDateTime parses with the current culture, so the text must be in a
                // format that culture accepts; text it cannot parse throws FormatException.
                DateTime suitableTime = Convert.ToDateTime(signature.details.algorithms.digest.securitysuitable);

                if (suitableTime < DateTime.Now)
                {
                    result = true;
                }
            }

            return result;
        }



        //------------------------- private methods ---------------------//

        private SignatureResult CallOfficeSigner(string path, SignatureFile resultfile)
        {
            Logger.Log("get officesigner information");
            OfficeSignerInformation info = GetOfficeSignerInformation();

            if (info == null)
            {
                // A missing signer install surfaces as an ArgumentException rather than a false
                // result, unlike the cryptor methods.
                throw new ArgumentException("Officesigner ist nicht installiert!");
            }

            Logger.Log("create process");
            string arg = "/paramfile=\"" + path + "\"";

            Process p = new Process();
            // info.Path holds the registry Folder value and is started directly as the program.
            p.StartInfo.FileName = info.Path; 
            p.StartInfo.Arguments = arg;

            Logger.Log("start process");
            p.Start();
            // The exit code is not checked; success is judged only from the result file below.
            p.WaitForExit();
            p.Close();

            Logger.Log("parse result");
            SignatureResult result = null;

            // An empty result file is treated as a cancelled signing and thrown as an
            // ArgumentException. A missing file makes FileInfo.Length throw FileNotFoundException
            // instead.
            if (new FileInfo(resultfile.path).Length == 0)
            {
                throw new ArgumentException("Signieren abgebrochen!");
            }

            using (StreamReader reader = new StreamReader(resultfile.path, Encoding.GetEncoding("ISO-8859-1")))
            {
                result = Tools.DeserializeXmlStringToObject<SignatureResult>(reader.ReadToEnd(), Encoding.GetEncoding("ISO-8859-1"));
            }

            return result;
        }
    }
}
