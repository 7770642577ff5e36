namespace OC_OSOutlookAdd_In
{
    using System;

    /// <summary>
    /// Kennzeichnet die Krypto-Operation für die die Daten verwendet werden sollen.
    /// </summary>
    [Serializable()]
    public enum Mode
    {
        /// <summary>
        /// Erstellt eine signierte PDF-Datei aus einer bestehenden PDF-Datei.
        /// </summary>
        sign,

        sign_external,

        sign_internal,

        /// <summary>
        /// Erstellt eine signierte PDF-Datei aus einer bestehenden PDF-Datei mit sichtbarer Signatur.
        /// </summary>
        sign_visible,

        /// <summary>
        /// Verifiziert eine signierte PDF-Datei.
        /// </summary>
        verify,

        /// <summary>
        /// VerifyDialog sets this both on the signer parameters and on each attachment file before
        /// it reads the verification reports back.
        /// </summary>
        verify_protocol,

        append,

        /// <summary>
        /// Erstellt einen Hashwert zu einer bestehenden Datei.
        /// </summary>
        hash,

        /// <summary>
        /// Erzeugt einer Zeitstempel für einen Hashwert
        /// </summary>
        timestamp,

        /// <summary>
        /// Zeigt den Konfigurationsdialog an.
        /// </summary>
        config,

        /// <summary>
        /// Zeigt den Dialog "about" an.
        /// </summary>
        about,

        /// <summary>
        /// Zeigt den Dialog zum Lizenzimport an.
        /// </summary>
        import_license,

        /// <summary>
        /// Aktiviert Debug-Logging
        /// </summary>
        enadbg,

        /// <summary>
        /// Deaktiviert Debug-Logging
        /// </summary>
        disdbg,

        /// <summary>
        /// Zeigt Anwendungsbeispiele an
        /// </summary>
        usage
    }
}
