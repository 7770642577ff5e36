using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    /// <summary>
    /// The result file that the signer writes: one file element per handled file.
    /// </summary>
    [Serializable()]
    public class SignatureResult
    {
        public SignatureResult()
        {
            file = new List<ResultFile>();
        }

        [XmlElement("file")]
        public List<ResultFile> file { get; set; }
    }
}
