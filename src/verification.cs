/*
 * Maps the signer's per-file verification report onto nested classes for XmlSerializer, whose
 * elements take the names of the properties.
 */
using System;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    /// <summary>
    /// Verification report that the signer writes per file in verify_protocol mode.
    /// </summary>
    [Serializable()]
    [XmlRoot("verification", IsNullable = false)]
    public class verification
    {
        /// <summary>
        /// An element missing from the report leaves its property null, so code that reads document
        /// or summary must allow for that.
        /// </summary>
        public verificationDocument document { get; set; }

        public verificationSummary summary { get; set; }

        /// <summary>
        /// Items are read from
        /// &lt;signatures&gt;&lt;signature&gt;…&lt;/signature&gt;&lt;/signatures&gt;; without this
        /// attribute each item would be expected under the type name verificationSignature.
        /// </summary>
        [XmlArrayItem("signature", IsNullable = false)]
        public verificationSignature[] signatures { get; set; }
    }

    [Serializable()]
    public class verificationDocument
    {
        public string name { get; set; }
    }

    [Serializable()]
    public class verificationSummary
    {
        public string status { get; set; }

        public string checkprofile { get; set; }

        /// <summary>
        /// This value is parsed as an int, so an empty or non-numeric value makes Deserialize throw
        /// instead of leaving zero.
        /// </summary>
        public int signaturecount { get; set; }

        public verificationSummaryValidations validations { get; set; }
    }

    [Serializable()]
    public class verificationSummaryValidations
    {
        public string integrity { get; set; }

        public string certchain { get; set; }

        public string revocation { get; set; }
    }

    [Serializable()]
    public class verificationSignature
    {
        public verificationSignatureDetails details { get; set; }
    }

    [Serializable()]
    public class verificationSignatureDetails
    {
        public verificationSignatureDetailsAlgorithms algorithms { get; set; }
    }

    [Serializable()]
    public class verificationSignatureDetailsAlgorithms
    {
        public verificationSignatureDetailsAlgorithmsDigest digest { get; set; }
    }

    [Serializable()]
    public class verificationSignatureDetailsAlgorithmsDigest
    {
        /// <summary>
        /// Reached as verification/signatures/signature/details/algorithms/digest/securitysuitable
        /// and kept as text, not parsed.
        /// </summary>
        public string securitysuitable { get; set; }
    }
}
