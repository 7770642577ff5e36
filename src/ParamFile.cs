/*
 * One file element of the cryptor parameter XML, holding its path as an attribute.
 */
using System;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    [Serializable()]
    public class ParamFile
    {
        [XmlAttribute]
        public string path { get; set; }
    }
}
