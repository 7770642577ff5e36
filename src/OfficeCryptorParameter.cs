/*
 * Parameter document for the cryptor programs: a fileparams root holding one file element per
 * entry, with the list created empty by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    [Serializable()]
    [XmlRoot("fileparams", IsNullable = false)]
    public class OfficeCryptorParameter
    {
        public OfficeCryptorParameter()
        {
            file = new List<ParamFile>();
        }

        [XmlElement("file")]
        public List<ParamFile> file { get; set; }
    }
}
