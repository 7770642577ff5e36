using System;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    /// <summary>
    /// One file entry, or the result file, in the signer parameter file.
    /// </summary>
    [Serializable()]
    public class SignatureFile
    {
        [XmlAttribute]
        public string path { get; set; }

        [XmlAttribute]
        public Mode mode { get; set; }
    }
}
