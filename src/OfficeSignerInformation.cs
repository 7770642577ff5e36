/*
 * Carries the signer's Folder value as Path, its default language and its product version.
 */
namespace OC_OSOutlookAdd_In
{
    public class OfficeSignerInformation
    {
        public string ProductVersion { get; set; }

        public string Path { get; set; }
        
        public string DefaultLanguage { get; set; }
    }
}
