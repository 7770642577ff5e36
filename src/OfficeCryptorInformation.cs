/*
 * Carries the cryptor folder and the encrypt and decrypt program paths read from the registry.
 */
namespace OC_OSOutlookAdd_In
{
    public class OfficeCryptorInformation
    {
        public string decrypt { get; set; }
        public string encrypt { get; set; }
        public string folder { get; set; }
    }
}
