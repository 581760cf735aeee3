/*
 * Holds the program's settings as one mutable object whose public properties each carry a default
 * through a property initializer. A freshly constructed instance is therefore already a complete
 * default configuration, and callers overwrite only what they need. The type has no methods,
 * validation or static state; every value lives on the instance. Sizes, positions and rectangles
 * are comma-separated text, choices are free strings, and paths are literal strings, so parsing
 * and interpreting them is left to whatever reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace ConcordConfigUI.Models
{
    /// <summary>
    /// A public parameterless constructor and public read-write properties are the shape
    /// XmlSerializer requires. No attributes rename or skip members, so under that serializer each
    /// property would map to an element of its own name.
    /// </summary>
    public class ConcordConfig
    {
        #region Boolean Flags
        /// <summary>
        /// In this region only this flag and HideAcquireLicenseDialog start as true; every other
        /// flag takes the bool default of false.
        /// </summary>
        public bool AllowKeyboardShorts { get; set; } = true;
        public bool ServiceHost { get; set; }
        public bool HideBorders { get; set; }
        public bool UCMode { get; set; }
        public bool RTLLayout { get; set; }
        public bool EnableSaveOnUnsignedMandatories { get; set; }
        public bool MouseSupport { get; set; }
        public bool OneClickDialogOpen { get; set; }
        public bool MinimizeOnClose { get; set; }
        public bool ShowAccessibility { get; set; }
        public bool ServerMode { get; set; }
        public bool DisablePlugins { get; set; }
        public bool CheckCompDomain { get; set; }
        public bool ActivateTracer { get; set; }
        public bool ActivateDataExtraction { get; set; }
        public bool InsertSigDate { get; set; }
        public bool InsertStampDate { get; set; }
        public bool IgnorePressure { get; set; }
        public bool OpenSigDialogOnSigTreeClick { get; set; }
        public bool AutoSyncExtendedFromMain { get; set; }
        public bool AllowHorizontalScroll { get; set; }
        public bool SnapDocToTheRight { get; set; }
        public bool HideExtScreenControls { get; set; }
        public bool UseSigDeviceCustomDisplay { get; set; }
        public bool AllowSTUStandbyOnClose { get; set; }
        public bool AllowStampFromAnyDirectory { get; set; }
        public bool AllowZippedStamps { get; set; }
        public bool UsePKCS11Lib { get; set; }
        public bool HideAcquireLicenseDialog { get; set; } = true;
        public bool PdfCompression { get; set; }
        public bool TriggerAutoSaveOnMandatorySignatures { get; set; }
        public bool CloseDocOnAutoSave { get; set; }
        public bool WebSignAutoSaveOnSend { get; set; }
        public bool WebSignLogJsonElements { get; set; }
        public bool WebSignShowVerbalConsentTooltip { get; set; }
        #endregion

        #region Window and UI Settings
        /// <summary>
        /// Window geometry is text holding two comma-separated integers, so "0, 0" sets both
        /// numbers to zero. Nothing here checks the format, so a reader must split and parse it
        /// itself.
        /// </summary>
        public string MainWinLocation { get; set; } = "0, 0";
        public string MainWinSize { get; set; } = "0, 0";
        public int LastFilesCount { get; set; } = 4;
        public string ControlSize { get; set; } = "630, 450";
        public int TreePanelWidth { get; set; } = -1;
        public string EmailSubject { get; set; } = "Signed Contract";
        public string EmailBody { get; set; } = "Your signed contract is attached as PDF file";
        /// <summary>
        /// The initializer gives each new instance its own list that already holds one entry. When
        /// XmlSerializer fills this property it appends to the existing list rather than replacing
        /// it, so stored entries arrive after that default.
        /// </summary>
        public List<string> HideControls { get; set; } = new List<string> { "mnuAcquireLicense" };
        #endregion

        #region Signature Settings
        public bool AutoAcceptAnnotationsOnFirstSignature { get; set; } = true;
        public string PromptUnfilledObjectsOnExternalEdit { get; set; } = "C";
        public string ExtendedScreenName { get; set; } = "";
        public string SigningMode { get; set; } = "AutoDetect";
        public bool RunPdfParser { get; set; } = true;
        public string SignatureBoxSize { get; set; } = "174, 76";
        public string ImageDefaultSize { get; set; } = "220, 130";
        /// <summary>
        /// Unlike the neighbouring sizes, this value has no space after the comma, so "720,450"
        /// stays whole if split on ", " while "220, 130" splits in two.
        /// </summary>
        public string SignatureDialogSize { get; set; } = "720,450";
        public int SigRenderDpi { get; set; } = 120;
        /// <summary>
        /// Text in TimeSpan's constant format, which TimeSpan.Parse reads as one and a half
        /// seconds.
        /// </summary>
        public string SignatureCompleted { get; set; } = "00:00:01.5000000";
        public string SignedReason { get; set; } = "Document Approved";
        public string SignedLocation { get; set; } = "";
        public string SigDateFormat { get; set; } = "";
        public bool SaveBioSignature { get; set; } = true;
        #endregion

        #region WinTab Settings
        public int WintabMaxPressure { get; set; } = 1023;
        public bool WintabScrollSupport { get; set; } = true;
        public int WintabPenScrollAccelerator { get; set; } = 2;
        #endregion

        #region Image and File Settings
        public bool ResampleImages { get; set; } = true;
        public int ResampleDpi { get; set; } = 150;
        public bool AutoLoadTemplate { get; set; } = true;
        /// <summary>
        /// Composite format string with three placeholders; string.Format throws FormatException if
        /// it is given fewer than three arguments.
        /// </summary>
        public string QRMessageFormat { get; set; } = "whatsapp://send?text={0}|{1}|{2}";
        public string ExternalImageEditor { get; set; } = "";
        /// <summary>
        /// Unlike the directory settings below, this path and TextFontPath are absolute and contain
        /// no environment tokens.
        /// </summary>
        public string ExternalReaderExe { get; set; } = @"C:\Program Files (x86)\Adobe\Acrobat Reader DC\Reader\AcroRd32.exe";
        #endregion

        #region Directory Settings
        /// <summary>
        /// The percent-delimited tokens are stored literally and this class never expands them;
        /// Environment.ExpandEnvironmentVariables can do so and leaves unknown tokens as they are.
        /// These four directories end with a backslash while StandbyFilesDirectory and
        /// DefaultImageFolder do not, so joining by plain concatenation gives different results,
        /// whereas Path.Combine handles both forms.
        /// </summary>
        public string SigTemplatesDir { get; set; } = @"%appdata%\Concord.EE\Templates\";
        public string StampsDir { get; set; } = @"%appdata%\Concord.EE\Stamps\";
        public string DataExtractionProfilesDir { get; set; } = @"%appdata%\Concord.EE\Data Extraction Profiles\";
        public string HTMLsDir { get; set; } = @"%appdata%\Concord.EE\HTML Data Templates\";
        public string LicensePath { get; set; } = @"%Public%\Documents\Concord License\License.xml";
        public string DefaultImageFolder { get; set; } = @"%userprofile%\Pictures";
        #endregion

        #region Standby PDF Settings
        public string StandbyFilesDirectory { get; set; } = @"%public%\Documents\Concord Standby PDFs";
        public string StandbySTUImagePath { get; set; } = @"%userprofile%\Pictures\stu-standby-image.png";
        public string StandbyPDFEmailSubject { get; set; } = "Please find the document you've requested attached here";
        #endregion

        #region DTU Devices Settings
        public string DefaultPageZoom { get; set; } = "ActualSize";
        public string DTUWinSize { get; set; } = "1200, 520";
        public bool DTUOffsetCorrection { get; set; } = true;
        public string SigDeviceDisplayName { get; set; } = "DTU-";
        public string ForceLoadingAllTemplateObjects { get; set; } = "Off";
        /// <summary>
        /// Four comma-separated integers rather than two. The accept and decline defaults share
        /// their last three numbers and differ only in the first, 646 against 455.
        /// </summary>
        public string PreSigningButtonAccept { get; set; } = "646, 443, 148, 34";
        public string PreSigningButtonDecline { get; set; } = "455, 443, 148, 34";
        public string SignerDeclineMessage { get; set; } = "Signer has decline the contract summary";
        public string SaveStuImg2Dir { get; set; } = "";
        #endregion

        #region WinPKI Settings
        /// <summary>
        /// This value, SigningMode, AutoSaveMode and the log levels are plain strings rather than
        /// enums, so nothing here rejects a misspelt value.
        /// </summary>
        public string ZipEncryption { get; set; } = "PkzipWeak";
        public bool StampPasswordSinglePrompt { get; set; } = true;
        public bool dpRegister { get; set; } = true;
        public bool CreateCertPrompt { get; set; } = true;
        public string BioEndpointConfigName { get; set; } = "BasicHttpBinding_ISigAuthService";
        #endregion

        #region Licensing and Certificate Settings
        public string ConcordLicenseServer { get; set; } = "https://www.license-server.example/";
        /// <summary>
        /// Holds one placeholder, {0}, which must be filled by formatting before the text is used
        /// as an address.
        /// </summary>
        public string LicenseSiteUrl { get; set; } = "https://www.license-server.example/License/Acquire/{0}";
        public string InternalCert { get; set; } = "Concord";
        public string CertRsaPublicKey { get; set; } = "";
        public string SignOidAlgorithm { get; set; } = "SHA256";
        public bool SilentCms { get; set; } = true;
        public string TextFontPath { get; set; } = "C:\\Windows\\Fonts\\Arial.ttf";
        public string SigAlgorithm { get; set; } = "SHA512WITHRSA";
        public int CertTotalYears { get; set; } = 3;
        public int KeyStrength { get; set; } = 2048;
        public string CASApiDomain { get; set; } = "https://www.cas-api.example";
        public string GuidExchangeDomain { get; set; } = "http://guid-exchange.example:8733/OrgGuidProvider";
        public string PdfPrinterLink { get; set; } = "https://www.license-server.example/Downloads/File?fileName=dplt.msi";
        public string O10tixDomain { get; set; } = "https://www.o10tix.com/";
        #endregion

        #region Display, Resize and White Background
        /// <summary>
        /// Repeats SignatureBoxSize's default "174, 76" in a separate property, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public string DipDefaultSigSize { get; set; } = "174, 76";
        public string DipDefaultImageSize { get; set; } = "240, 180";
        public string DipDefaultOffset { get; set; } = "0, 0";
        public string DipParserMode { get; set; } = "DIP";
        public bool DipRegexIgnoreCase { get; set; } = true;
        public double PadActiveAreaRatio { get; set; } = 0.4948;
        #endregion

        #region Auto Save
        public string AutoSaveMode { get; set; } = "Off";
        public string AutoSaveDestinationFolder { get; set; } = "";
        public string AutoSavePromptMessage { get; set; } = "Save the document with the signed signaures?";
        #endregion

        #region Web Sign
        public string WebSignDomain { get; set; } = "https://www.web-sign.example/";
        public string WebSignCountyCode { get; set; } = "+972";
        #endregion

        #region Logging
        public string LogMinLevel { get; set; } = "Debug";
        public string DbgViewMinLevel { get; set; } = "Off";
        #endregion

        #region Other settings
        public string UserCulture { get; set; } = "";
        public string DefaultStamp { get; set; } = "";
        public string LastDocsFolder { get; set; } = "";
        public string WebcamName { get; set; } = "";
        /// <summary>
        /// TextFontSize and TextFontFamily are separate from TextFontPath in the licensing region.
        /// Nothing links the family name to the file that path names, so changing one does not
        /// update the other.
        /// </summary>
        public int TextFontSize { get; set; } = 13;
        public string TextFontFamily { get; set; } = "Arial";
        public string CertLocation { get; set; } = "Internal";
        public string CertSerialNumber { get; set; } = "";
        public string CertificatePath { get; set; } = "";
        public string CertPassword { get; set; } = "";
        #endregion
    }
}
