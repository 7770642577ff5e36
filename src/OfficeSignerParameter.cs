/*
 * Parameter document for the signer program, serialized with root element fileparams. Signing
 * options are attributes, input files are repeated file elements, and there is one resultfile
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    [Serializable()]
    [XmlRoot("fileparams", IsNullable = false)]
    public class OfficeSignerParameter
    {
        public OfficeSignerParameter()
        {
            file = new List<SignatureFile>();
            // resultfile starts non-null so callers can set its path directly; CallOfficeSigner
            // reads the signer's output back from that path.
            resultfile = new SignatureFile();
        }

        [XmlAttribute]
        public Mode mode { get; set; }

        [XmlAttribute]
        public string reason { get; set; }

        [XmlAttribute]
        public string location { get; set; }

        [XmlAttribute]
        public bool enableedit { get; set; }

        [XmlAttribute]
        public bool enabledelete { get; set; }

        [XmlAttribute]
        public string posmark { get; set; }

        [XmlElement("resultfile")]
        public SignatureFile resultfile { get; set; }

        [XmlElement("file")]
        public List<SignatureFile> file { get; set; }
    }
}
