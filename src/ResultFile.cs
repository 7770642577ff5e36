/*
 * Entries of a signer result's file list. When outpath is set, it names the verification report
 * that GetVerificationReport parses, and entries without it are skipped there.
 */
using System;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    [Serializable()]
    public class ResultFile
    {
        [XmlAttribute]
        public string path { get; set; }

        [XmlAttribute]
        public string outpath { get; set; }

        [XmlAttribute]
        public string mode { get; set; }

        [XmlAttribute]
        public string returnmsg { get; set; }

        [XmlAttribute]
        public long returncode { get; set; }
    }
}
