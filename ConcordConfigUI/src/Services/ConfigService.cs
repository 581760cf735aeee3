/*
 * Reads a settings XML file into a ConcordConfig object and writes edited values back into the
 * same XML tree. Load parses the file once and keeps both the tree and its path. Parse walks a
 * fixed set of named sections under applicationSettings and userSettings, plus a logger
 * configuration found anywhere in the document, and copies each setting's text into a typed
 * property, with a fallback value for each setting. Save walks the same sections with the same key
 * strings, overwrites the text of settings that already exist, and writes the tree to disk. Load
 * must run before Parse or Save, because both dereference the loaded document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ConcordConfigUI.Models;

namespace ConcordConfigUI.Services
{
    /// <summary>
    /// Holds one loaded document between calls, so an instance works on one file at a time. Calling
    /// Load again replaces both the tree and the path for every later Parse and Save.
    /// </summary>
    public class ConfigService
    {
        /// <summary>
        /// The in-memory tree that Parse reads and Save changes in place. It is null until Load
        /// runs, so Parse or Save before then throw NullReferenceException when they dereference
        /// it.
        /// </summary>
        private XDocument _doc;
        /// <summary>
        /// Default destination for Save when no path is passed. Only Load sets it, so saving to
        /// another path leaves it unchanged.
        /// </summary>
        private string _filePath;

        /// <summary>
        /// XDocument.Load throws if the file cannot be read or is not well-formed XML.
        /// </summary>
        public void Load(string filePath)
        {
            // The path is assigned before the document is loaded. If the load throws, _filePath
            // already holds the new path while _doc still holds the previous tree, or null.
            _filePath = filePath;
            // PreserveWhitespace keeps the whitespace text nodes from the source file in the tree,
            // so the spacing between elements is carried through to Save instead of being dropped.
            _doc = XDocument.Load(filePath, LoadOptions.PreserveWhitespace);
        }

        /// <summary>
        /// Builds a fresh ConcordConfig from the current tree on every call, so a Parse after Save
        /// shows the values just written. Each section block runs only if its element exists. For a
        /// missing section, the related properties keep whatever ConcordConfig itself gives them,
        /// not the fallbacks passed to the Get helpers.
        /// </summary>
        public ConcordConfig Parse()
        {
            var cfg = new ConcordConfig();
            // Both lookups match only direct children of the root, by unqualified name. If either
            // one is absent, the null-conditional chain makes every section under it null, and
            // those blocks are skipped.
            var appSettings = _doc.Root?.Element("applicationSettings");
            var userSettings = _doc.Root?.Element("userSettings");

            // --- applicationSettings: Wpf.Properties.Settings ---
            var wpfSection = appSettings?.Element("Ixnemex.Concord.EE.Wpf.Properties.Settings");
            // The fallbacks here apply when a setting element is missing or, for the typed
            // readers, when its text does not parse. A value element that is present but empty
            // gives an empty string from GetString, not the fallback. For example, a SigningMode
            // setting with an empty value gives "" rather than "AutoDetect".
            if (wpfSection != null)
            {
                cfg.ServiceHost            = GetBool(wpfSection, "ServiceHost");
                cfg.HideBorders            = GetBool(wpfSection, "HideBorders");
                // Window location and size are kept as raw "x, y" text with no splitting or
                // checks. "0, 0" is used only when the setting or its value element is missing.
                cfg.MainWinLocation        = GetString(wpfSection, "MainWinLocation", "0, 0");
                cfg.MainWinSize            = GetString(wpfSection, "MainWinSize", "0, 0");
                cfg.UCMode                 = GetBool(wpfSection, "UCMode");
                cfg.ExternalReaderExe      = GetString(wpfSection, "ExternalReaderExe");
                // The true fallback matters here. A missing or unparsable AllowKeyboardShorts
                // value, such as "yes", reads as true, while settings read through GetBool without
                // a fallback read as false.
                cfg.AllowKeyboardShorts    = GetBool(wpfSection, "AllowKeyboardShorts", true);
                cfg.RTLLayout              = GetBool(wpfSection, "RTLLayout");
                cfg.SigTemplatesDir        = GetString(wpfSection, "SigTemplatesDir");
                cfg.ResampleImages         = GetBool(wpfSection, "ResampleImages", true);
                cfg.AutoLoadTemplate       = GetBool(wpfSection, "AutoLoadTemplate", true);
                cfg.SignedReason           = GetString(wpfSection, "SignedReason");
                cfg.SignedLocation         = GetString(wpfSection, "SignedLocation");
                // SigRenderDpi falls back to 120 when the text is missing or is not an integer
                // within int range, for example "120dpi" or "99999999999".
                cfg.SigRenderDpi           = GetInt(wpfSection, "SigRenderDpi", 120);
                cfg.SignatureBoxSize       = GetString(wpfSection, "SignatureBoxSize");
                cfg.ImageDefaultSize       = GetString(wpfSection, "ImageDefaultSize");
                cfg.EnableSaveOnUnsignedMandatories = GetBool(wpfSection, "EnableSaveOnUnsignedMandatories");
                cfg.SignatureCompleted     = GetString(wpfSection, "SignatureCompleted");
                cfg.ExternalImageEditor    = GetString(wpfSection, "ExternalImageEditor");
                cfg.ActivateTracer         = GetBool(wpfSection, "ActivateTracer");
                cfg.LicensePath            = GetString(wpfSection, "LicensePath");
                cfg.SigningMode            = GetString(wpfSection, "SigningMode", "AutoDetect");
                cfg.ExtendedScreenName     = GetString(wpfSection, "ExtendedScreenName");
                cfg.SignatureDialogSize    = GetString(wpfSection, "SignatureDialogSize");
                cfg.MouseSupport           = GetBool(wpfSection, "MouseSupport");
                cfg.StampsDir              = GetString(wpfSection, "StampsDir");
                cfg.AllowStampFromAnyDirectory = GetBool(wpfSection, "AllowStampFromAnyDirectory");
                cfg.OneClickDialogOpen     = GetBool(wpfSection, "OneClickDialogOpen");
                cfg.MinimizeOnClose        = GetBool(wpfSection, "MinimizeOnClose");
                cfg.HideAcquireLicenseDialog = GetBool(wpfSection, "HideAcquireLicenseDialog", true);
                cfg.EmailSubject           = GetString(wpfSection, "EmailSubject");
                cfg.EmailBody              = GetString(wpfSection, "EmailBody");
                cfg.IgnorePressure         = GetBool(wpfSection, "IgnorePressure");
                cfg.LicenseSiteUrl         = GetString(wpfSection, "LicenseSiteUrl");
                cfg.RunPdfParser           = GetBool(wpfSection, "RunPdfParser", true);
                cfg.CheckCompDomain        = GetBool(wpfSection, "CheckCompDomain");
                cfg.ResampleDpi            = GetInt(wpfSection, "ResampleDpi", 150);
                cfg.WintabMaxPressure      = GetInt(wpfSection, "WintabMaxPressure", 1023);
                cfg.OpenSigDialogOnSigTreeClick = GetBool(wpfSection, "OpenSigDialogOnSigTreeClick");
                cfg.DefaultPageZoom        = GetString(wpfSection, "DefaultPageZoom", "ActualSize");
                cfg.QRMessageFormat        = GetString(wpfSection, "QRMessageFormat");
                cfg.InsertSigDate          = GetBool(wpfSection, "InsertSigDate");
                cfg.InsertStampDate        = GetBool(wpfSection, "InsertStampDate");
                cfg.SigDateFormat          = GetString(wpfSection, "SigDateFormat");
                cfg.WintabScrollSupport    = GetBool(wpfSection, "WintabScrollSupport", true);
                cfg.WintabPenScrollAccelerator = GetInt(wpfSection, "WintabPenScrollAccelerator", 2);
                cfg.BioEndpointConfigName  = GetString(wpfSection, "BioEndpointConfigName");
                cfg.ConcordLicenseServer   = GetString(wpfSection, "ConcordLicenseServer");
                cfg.ShowAccessibility      = GetBool(wpfSection, "ShowAccessibility");
                cfg.dpRegister             = GetBool(wpfSection, "dpRegister", true);
                cfg.CreateCertPrompt       = GetBool(wpfSection, "CreateCertPrompt", true);
                cfg.DefaultImageFolder     = GetString(wpfSection, "DefaultImageFolder");
                cfg.AutoSyncExtendedFromMain = GetBool(wpfSection, "AutoSyncExtendedFromMain");
                cfg.UsePKCS11Lib           = GetBool(wpfSection, "UsePKCS11Lib");
                cfg.CASApiDomain           = GetString(wpfSection, "CASApiDomain");
                cfg.GuidExchangeDomain     = GetString(wpfSection, "GuidExchangeDomain");
                cfg.PdfPrinterLink         = GetString(wpfSection, "PdfPrinterLink");
                cfg.LastFilesCount         = GetInt(wpfSection, "LastFilesCount", 4);
                cfg.SaveBioSignature       = GetBool(wpfSection, "SaveBioSignature", true);
                cfg.AllowHorizontalScroll  = GetBool(wpfSection, "AllowHorizontalScroll");
                cfg.SnapDocToTheRight      = GetBool(wpfSection, "SnapDocToTheRight");
                cfg.AllowZippedStamps      = GetBool(wpfSection, "AllowZippedStamps");
                cfg.ZipEncryption          = GetString(wpfSection, "ZipEncryption", "PkzipWeak");
                cfg.StampPasswordSinglePrompt = GetBool(wpfSection, "StampPasswordSinglePrompt", true);
                cfg.ServerMode             = GetBool(wpfSection, "ServerMode");
                cfg.DisablePlugins         = GetBool(wpfSection, "DisablePlugins");
                cfg.PromptUnfilledObjectsOnExternalEdit = GetString(wpfSection, "PromptUnfilledObjectsOnExternalEdit", "C");
                cfg.StandbyFilesDirectory  = GetString(wpfSection, "StandbyFilesDirectory");
                cfg.StandbyPDFEmailSubject = GetString(wpfSection, "StandbyPDFEmailSubject");
                cfg.ControlSize            = GetString(wpfSection, "ControlSize", "630, 450");
                cfg.AutoAcceptAnnotationsOnFirstSignature = GetBool(wpfSection, "AutoAcceptAnnotationsOnFirstSignature", true);
                cfg.O10tixDomain           = GetString(wpfSection, "O10tixDomain");
                cfg.HideExtScreenControls  = GetBool(wpfSection, "HideExtScreenControls");
                cfg.ForceLoadingAllTemplateObjects = GetString(wpfSection, "ForceLoadingAllTemplateObjects", "Off");
                cfg.DTUWinSize                     = GetString(wpfSection, "DTUWinSize");
                cfg.DTUOffsetCorrection            = GetBool(wpfSection, "DTUOffsetCorrection", true);
                cfg.SigDeviceDisplayName           = GetString(wpfSection, "SigDeviceDisplayName", "DTU-");
                cfg.ActivateDataExtraction         = GetBool(wpfSection, "ActivateDataExtraction");
                cfg.DataExtractionProfilesDir      = GetString(wpfSection, "DataExtractionProfilesDir");
                cfg.StandbySTUImagePath            = GetString(wpfSection, "StandbySTUImagePath");
                cfg.SignerDeclineMessage           = GetString(wpfSection, "SignerDeclineMessage");
                cfg.PreSigningButtonAccept         = GetString(wpfSection, "PreSigningButtonAccept");
                cfg.PreSigningButtonDecline        = GetString(wpfSection, "PreSigningButtonDeclie");
                cfg.UseSigDeviceCustomDisplay      = GetBool(wpfSection, "UseSigDeviceCustomDisplay");
                cfg.HTMLsDir                       = GetString(wpfSection, "HTMLsDir");
                cfg.AllowSTUStandbyOnClose         = GetBool(wpfSection, "AllowSTUStandbyOnClose");
                cfg.SaveStuImg2Dir                 = GetString(wpfSection, "SaveStuImg2Dir");

                // HideControls list
                cfg.HideControls = GetStringList(wpfSection, "HideControls");
            }

            // --- PDFTools.Properties.Settings ---
            var pdfToolsSection = appSettings?.Element("WN.Gemini.Common.PDFTools.Properties.Settings");
            if (pdfToolsSection != null)
            {
                // This section and the ones after it repeat the same pattern under their own
                // element names. Each block is independent, so any subset of them may be present
                // in the file.
                cfg.InternalCert    = GetString(pdfToolsSection, "InternalCert", "Concord");
                cfg.CertRsaPublicKey= GetString(pdfToolsSection, "CertRsaPublicKey");
            }

            // --- PDFTools.iTextSharp.Properties.Settings ---
            var iTextSection = appSettings?.Element("WN.Gemini.Common.PDFTools.iTextSharp.Properties.Settings");
            if (iTextSection != null)
            {
                cfg.PdfCompression   = GetBool(iTextSection, "PdfCompression");
                cfg.SignOidAlgorithm = GetString(iTextSection, "SignOidAlgorithm", "SHA256");
                cfg.SilentCms        = GetBool(iTextSection, "SilentCms", true);
                cfg.TextFontPath     = GetString(iTextSection, "TextFontPath");
            }

            // --- DipParserPlugin.Properties.Settings ---
            var dipSection = appSettings?.Element("EVVALOR.Concord.DipParserPlugin.Properties.Settings");
            if (dipSection != null)
            {
                // Sizes and offsets stay as raw strings such as "174, 76". Nothing splits or
                // validates them here, so whatever text the file holds is passed through
                // unchanged.
                cfg.DipDefaultSigSize  = GetString(dipSection, "DefaultSigSize",  "174, 76");
                cfg.DipDefaultImageSize= GetString(dipSection, "DefaultImageSize","240, 180");
                cfg.DipDefaultOffset   = GetString(dipSection, "DefaultOffset",   "0, 0");
                cfg.DipParserMode      = GetString(dipSection, "ParserMode",      "DIP");
                cfg.DipRegexIgnoreCase = GetBool(dipSection,  "RegexIgnoreCase",  true);
            }

            // --- SigDeviceAdapter ---
            var sigAdapterSection = appSettings?.Element("WN.Concord.SigDeviceAdapter.Properties.Settings");
            if (sigAdapterSection != null)
            {
                // GetDouble parses with the invariant culture, so "0.4948" reads the same on any
                // system locale. Comma-decimal text like "0,4948" fails to parse and yields the
                // 0.4948 fallback.
                cfg.PadActiveAreaRatio = GetDouble(sigAdapterSection, "PadActiveAreaRatio", 0.4948);
            }

            // --- Bouncy Castle crypto settings ---
            var bouncySection = appSettings?.Element("EVVALOR.Gemini.Common.CertTools.Bouncy.Properties.Settings");
            if (bouncySection != null)
            {
                cfg.SigAlgorithm   = GetString(bouncySection, "SigAlgorithm", "SHA512WITHRSA");
                // The key in the file is TotalYears, while the property is CertTotalYears. Save
                // uses the same key, so the key strings in Parse and Save must change together, as
                // with DefaultSigSize and DestinationFolder.
                cfg.CertTotalYears = GetInt(bouncySection, "TotalYears", 3);
                cfg.KeyStrength    = GetInt(bouncySection, "KeyStrength", 2048);
            }

            // --- AutoSave Plugin ---
            var autoSaveSection = appSettings?.Element("Symphony.AutoSavePlugin.Properties.Settings");
            if (autoSaveSection != null)
            {
                // AutoSaveMode is kept as free text, with "Off" as the fallback. No check limits
                // it to particular modes.
                cfg.AutoSaveMode           = GetString(autoSaveSection, "AutoSaveMode", "Off");
                cfg.AutoSaveDestinationFolder = GetString(autoSaveSection, "DestinationFolder");
                cfg.TriggerAutoSaveOnMandatorySignatures = GetBool(autoSaveSection, "TriggerAutoSaveOnMandatorySignatures");
                cfg.CloseDocOnAutoSave     = GetBool(autoSaveSection, "CloseDocOnAutoSave");
                cfg.AutoSavePromptMessage  = GetString(autoSaveSection, "AutoSavePromptMessage");
            }

            // --- WebSign plugin ---
            var webSignSection = appSettings?.Element("EVVALOR.Concord.WebSign.plugin.Properties.Settings");
            if (webSignSection != null)
            {
                cfg.WebSignDomain                 = GetString(webSignSection, "WebSignDomain", "https://www.esign-portal.example/");
                cfg.WebSignAutoSaveOnSend         = GetBool(webSignSection, "AutoSaveOnSend");
                cfg.WebSignCountyCode             = GetString(webSignSection, "CountyCode", "+972");
                cfg.WebSignLogJsonElements        = GetBool(webSignSection, "LogJsonElements");
                cfg.WebSignShowVerbalConsentTooltip = GetBool(webSignSection, "ShowVerbalConsentTooltip");
            }

            // --- NLog.config ---
            var nlogSection = _doc.Root?.Descendants().FirstOrDefault(e => e.Name.LocalName == "nlog");
            // The nlog element is found by local name among all descendants of the root. It
            // therefore matches at any depth and whatever its XML namespace; only the first match
            // is used.
            if (nlogSection != null)
            {
                // Selects the first logger element whose writeTo attribute is exactly "file". A
                // rule that lists several targets in one attribute value, such as "file,dbgview",
                // does not match, and LogMinLevel then falls back to "Debug".
                var fileRule = nlogSection.Descendants().FirstOrDefault(e => e.Name.LocalName == "logger" && (string)e.Attribute("writeTo") == "file");
                cfg.LogMinLevel = fileRule?.Attribute("minlevel")?.Value ?? "Debug";
                // Same lookup for the dbgview target. If there is no such rule, or the rule has no
                // minlevel attribute, DbgViewMinLevel is "Off".
                var dbgRule  = nlogSection.Descendants().FirstOrDefault(e => e.Name.LocalName == "logger" && (string)e.Attribute("writeTo") == "dbgview");
                cfg.DbgViewMinLevel = dbgRule?.Attribute("minlevel")?.Value ?? "Off";
            }

            // --- userSettings: Wpf.Properties.Settings ---
            var userWpfSection = userSettings?.Element("Ixnemex.Concord.EE.Wpf.Properties.Settings");
            if (userWpfSection != null)
            {
                // A missing or unparsable TreePanelWidth comes back as -1 rather than the 0 that
                // GetInt would give without a fallback.
                cfg.TreePanelWidth  = GetInt(userWpfSection, "TreePanelWidth", -1);
                cfg.UserCulture     = GetString(userWpfSection, "UserCulture");
                cfg.DefaultStamp    = GetString(userWpfSection, "DefaultStamp");
                cfg.LastDocsFolder  = GetString(userWpfSection, "LastDocsFolder");
                cfg.WebcamName      = GetString(userWpfSection, "WebcamName");
                cfg.TextFontSize    = GetInt(userWpfSection, "TextFontSize", 13);
                cfg.TextFontFamily  = GetString(userWpfSection, "TextFontFamily", "Arial");

                // DefaultCertificate (XML blob)
                var certSetting = userWpfSection.Elements("setting")
                    .FirstOrDefault(e => (string)e.Attribute("name") == "DefaultCertificate");
                // DefaultCertificate is not plain text: its value element wraps a
                // CertificateSettings element. It is read child by child instead of through
                // GetString, which would return the text of all children joined together.
                if (certSetting != null)
                {
                    var certEl = certSetting.Element("value")?.Element("CertificateSettings");
                    if (certEl != null)
                    {
                        // Each child element is optional. Location falls back to "Internal" and
                        // the other three to empty strings. These fallbacks apply only when
                        // CertificateSettings exists; otherwise the four properties keep their
                        // initial values.
                        cfg.CertLocation      = certEl.Element("Location")?.Value ?? "Internal";
                        cfg.CertSerialNumber  = certEl.Element("SerialNumber")?.Value ?? "";
                        cfg.CertificatePath   = certEl.Element("CertificatePath")?.Value ?? "";
                        cfg.CertPassword      = certEl.Element("CertPassword")?.Value ?? "";
                    }
                }
            }

            // The returned object is not tied to the tree. Changing it alters nothing until it is
            // passed to Save.
            return cfg;
        }

        /// <summary>
        /// Writes cfg back by overwriting the text of settings already in the loaded tree, then
        /// saves the whole tree. It never adds missing sections, settings or value elements, so a
        /// property whose setting is absent from the file is silently not stored. Text that Parse
        /// could not parse is replaced by the property's current value.
        /// </summary>
        public void Save(ConcordConfig cfg, string filePath = null)
        {
            // A null filePath falls back to the path given to Load. Passing another path writes a
            // copy there, but _filePath and later default saves still point at the loaded file.
            filePath = filePath ?? _filePath;
            // Sections are looked up again on each call rather than cached, so Save always works
            // on the tree from the latest Load. The same null chain as in Parse skips absent
            // sections.
            var appSettings  = _doc.Root?.Element("applicationSettings");
            var userSettings = _doc.Root?.Element("userSettings");

            var wpfSection = appSettings?.Element("Ixnemex.Concord.EE.Wpf.Properties.Settings");
            // The blocks follow the same order and keys as Parse, so a setting added to one method
            // should be added at the same place in the other to keep reading and writing in step.
            if (wpfSection != null)
            {
                // Booleans are written with bool.ToString, giving "True" or "False", which GetBool
                // reads back. String properties go straight to SetString, which assigns
                // XElement.Value. That setter throws ArgumentNullException on null, so a null
                // property whose setting exists aborts Save after earlier settings in the tree
                // have changed but before the file is written.
                SetString(wpfSection, "ServiceHost",             cfg.ServiceHost.ToString());
                SetString(wpfSection, "HideBorders",             cfg.HideBorders.ToString());
                SetString(wpfSection, "MainWinLocation",         cfg.MainWinLocation);
                SetString(wpfSection, "MainWinSize",             cfg.MainWinSize);
                SetString(wpfSection, "UCMode",                  cfg.UCMode.ToString());
                SetString(wpfSection, "ExternalReaderExe",       cfg.ExternalReaderExe);
                SetString(wpfSection, "AllowKeyboardShorts",     cfg.AllowKeyboardShorts.ToString());
                SetString(wpfSection, "RTLLayout",               cfg.RTLLayout.ToString());
                SetString(wpfSection, "SigTemplatesDir",         cfg.SigTemplatesDir);
                SetString(wpfSection, "ResampleImages",          cfg.ResampleImages.ToString());
                SetString(wpfSection, "AutoLoadTemplate",        cfg.AutoLoadTemplate.ToString());
                SetString(wpfSection, "SignedReason",            cfg.SignedReason);
                SetString(wpfSection, "SignedLocation",          cfg.SignedLocation);
                // Integers use ToString with the current culture. GetInt parses with that same
                // culture, so the values round-trip on the same machine.
                SetString(wpfSection, "SigRenderDpi",            cfg.SigRenderDpi.ToString());
                SetString(wpfSection, "SignatureBoxSize",        cfg.SignatureBoxSize);
                SetString(wpfSection, "ImageDefaultSize",        cfg.ImageDefaultSize);
                SetString(wpfSection, "EnableSaveOnUnsignedMandatories", cfg.EnableSaveOnUnsignedMandatories.ToString());
                SetString(wpfSection, "SignatureCompleted",      cfg.SignatureCompleted);
                SetString(wpfSection, "ExternalImageEditor",     cfg.ExternalImageEditor);
                SetString(wpfSection, "ActivateTracer",          cfg.ActivateTracer.ToString());
                SetString(wpfSection, "LicensePath",             cfg.LicensePath);
                SetString(wpfSection, "SigningMode",             cfg.SigningMode);
                SetString(wpfSection, "ExtendedScreenName",      cfg.ExtendedScreenName);
                SetString(wpfSection, "SignatureDialogSize",     cfg.SignatureDialogSize);
                SetString(wpfSection, "MouseSupport",            cfg.MouseSupport.ToString());
                SetString(wpfSection, "StampsDir",               cfg.StampsDir);
                SetString(wpfSection, "AllowStampFromAnyDirectory", cfg.AllowStampFromAnyDirectory.ToString());
                SetString(wpfSection, "OneClickDialogOpen",      cfg.OneClickDialogOpen.ToString());
                SetString(wpfSection, "MinimizeOnClose",         cfg.MinimizeOnClose.ToString());
                SetString(wpfSection, "HideAcquireLicenseDialog",cfg.HideAcquireLicenseDialog.ToString());
                SetString(wpfSection, "EmailSubject",            cfg.EmailSubject);
                SetString(wpfSection, "EmailBody",               cfg.EmailBody);
                SetString(wpfSection, "IgnorePressure",          cfg.IgnorePressure.ToString());
                SetString(wpfSection, "LicenseSiteUrl",          cfg.LicenseSiteUrl);
                SetString(wpfSection, "RunPdfParser",            cfg.RunPdfParser.ToString());
                SetString(wpfSection, "CheckCompDomain",         cfg.CheckCompDomain.ToString());
                SetString(wpfSection, "ResampleDpi",             cfg.ResampleDpi.ToString());
                SetString(wpfSection, "WintabMaxPressure",       cfg.WintabMaxPressure.ToString());
                SetString(wpfSection, "OpenSigDialogOnSigTreeClick", cfg.OpenSigDialogOnSigTreeClick.ToString());
                SetString(wpfSection, "DefaultPageZoom",         cfg.DefaultPageZoom);
                SetString(wpfSection, "QRMessageFormat",         cfg.QRMessageFormat);
                SetString(wpfSection, "InsertSigDate",           cfg.InsertSigDate.ToString());
                SetString(wpfSection, "InsertStampDate",         cfg.InsertStampDate.ToString());
                SetString(wpfSection, "SigDateFormat",           cfg.SigDateFormat);
                SetString(wpfSection, "WintabScrollSupport",     cfg.WintabScrollSupport.ToString());
                SetString(wpfSection, "WintabPenScrollAccelerator", cfg.WintabPenScrollAccelerator.ToString());
                SetString(wpfSection, "BioEndpointConfigName",   cfg.BioEndpointConfigName);
                SetString(wpfSection, "ConcordLicenseServer",    cfg.ConcordLicenseServer);
                SetString(wpfSection, "ShowAccessibility",       cfg.ShowAccessibility.ToString());
                SetString(wpfSection, "dpRegister",              cfg.dpRegister.ToString());
                SetString(wpfSection, "CreateCertPrompt",        cfg.CreateCertPrompt.ToString());
                SetString(wpfSection, "DefaultImageFolder",      cfg.DefaultImageFolder);
                SetString(wpfSection, "AutoSyncExtendedFromMain",cfg.AutoSyncExtendedFromMain.ToString());
                SetString(wpfSection, "UsePKCS11Lib",            cfg.UsePKCS11Lib.ToString());
                SetString(wpfSection, "CASApiDomain",            cfg.CASApiDomain);
                SetString(wpfSection, "GuidExchangeDomain",      cfg.GuidExchangeDomain);
                SetString(wpfSection, "PdfPrinterLink",          cfg.PdfPrinterLink);
                SetString(wpfSection, "LastFilesCount",          cfg.LastFilesCount.ToString());
                SetString(wpfSection, "SaveBioSignature",        cfg.SaveBioSignature.ToString());
                SetString(wpfSection, "AllowHorizontalScroll",   cfg.AllowHorizontalScroll.ToString());
                SetString(wpfSection, "SnapDocToTheRight",       cfg.SnapDocToTheRight.ToString());
                SetString(wpfSection, "AllowZippedStamps",       cfg.AllowZippedStamps.ToString());
                SetString(wpfSection, "ZipEncryption",           cfg.ZipEncryption);
                SetString(wpfSection, "StampPasswordSinglePrompt", cfg.StampPasswordSinglePrompt.ToString());
                SetString(wpfSection, "ServerMode",              cfg.ServerMode.ToString());
                SetString(wpfSection, "DisablePlugins",          cfg.DisablePlugins.ToString());
                SetString(wpfSection, "PromptUnfilledObjectsOnExternalEdit", cfg.PromptUnfilledObjectsOnExternalEdit);
                SetString(wpfSection, "StandbyFilesDirectory",   cfg.StandbyFilesDirectory);
                SetString(wpfSection, "StandbyPDFEmailSubject",  cfg.StandbyPDFEmailSubject);
                SetString(wpfSection, "ControlSize",             cfg.ControlSize);
                SetString(wpfSection, "AutoAcceptAnnotationsOnFirstSignature", cfg.AutoAcceptAnnotationsOnFirstSignature.ToString());
                SetString(wpfSection, "O10tixDomain",            cfg.O10tixDomain);
                SetString(wpfSection, "HideExtScreenControls",   cfg.HideExtScreenControls.ToString());
                SetString(wpfSection, "ForceLoadingAllTemplateObjects", cfg.ForceLoadingAllTemplateObjects);
                SetString(wpfSection, "DTUWinSize",              cfg.DTUWinSize);
                SetString(wpfSection, "DTUOffsetCorrection",     cfg.DTUOffsetCorrection.ToString());
                SetString(wpfSection, "SigDeviceDisplayName",    cfg.SigDeviceDisplayName);
                SetString(wpfSection, "ActivateDataExtraction",  cfg.ActivateDataExtraction.ToString());
                SetString(wpfSection, "DataExtractionProfilesDir", cfg.DataExtractionProfilesDir);
                SetString(wpfSection, "StandbySTUImagePath",     cfg.StandbySTUImagePath);
                SetString(wpfSection, "SignerDeclineMessage",    cfg.SignerDeclineMessage);
                SetString(wpfSection, "PreSigningButtonAccept",  cfg.PreSigningButtonAccept);
                SetString(wpfSection, "PreSigningButtonDeclie",  cfg.PreSigningButtonDecline);
                SetString(wpfSection, "UseSigDeviceCustomDisplay", cfg.UseSigDeviceCustomDisplay.ToString());
                SetString(wpfSection, "HTMLsDir",                cfg.HTMLsDir);
                SetString(wpfSection, "AllowSTUStandbyOnClose",  cfg.AllowSTUStandbyOnClose.ToString());
                SetString(wpfSection, "SaveStuImg2Dir",          cfg.SaveStuImg2Dir);
            }

            var pdfToolsSection = appSettings?.Element("WN.Gemini.Common.PDFTools.Properties.Settings");
            if (pdfToolsSection != null)
            {
                SetString(pdfToolsSection, "InternalCert",     cfg.InternalCert);
                SetString(pdfToolsSection, "CertRsaPublicKey", cfg.CertRsaPublicKey);
            }

            var iTextSection = appSettings?.Element("WN.Gemini.Common.PDFTools.iTextSharp.Properties.Settings");
            if (iTextSection != null)
            {
                SetString(iTextSection, "PdfCompression",   cfg.PdfCompression.ToString());
                SetString(iTextSection, "SignOidAlgorithm", cfg.SignOidAlgorithm);
                SetString(iTextSection, "SilentCms",        cfg.SilentCms.ToString());
                SetString(iTextSection, "TextFontPath",     cfg.TextFontPath);
            }

            var dipSection = appSettings?.Element("EVVALOR.Concord.DipParserPlugin.Properties.Settings");
            if (dipSection != null)
            {
                SetString(dipSection, "DefaultSigSize",  cfg.DipDefaultSigSize);
                SetString(dipSection, "DefaultImageSize",cfg.DipDefaultImageSize);
                SetString(dipSection, "DefaultOffset",   cfg.DipDefaultOffset);
                SetString(dipSection, "ParserMode",      cfg.DipParserMode);
                SetString(dipSection, "RegexIgnoreCase", cfg.DipRegexIgnoreCase.ToString());
            }

            // The ratio is written with G4 and the invariant culture, which matches GetDouble's
            // invariant parse, but only four significant digits survive. 0.4948 stays "0.4948",
            // while 0.123456 is written as "0.1235".
            var sigAdapterSection = appSettings?.Element("WN.Concord.SigDeviceAdapter.Properties.Settings");
            if (sigAdapterSection != null)
                SetString(sigAdapterSection, "PadActiveAreaRatio", cfg.PadActiveAreaRatio.ToString("G4", System.Globalization.CultureInfo.InvariantCulture));

            var bouncySection = appSettings?.Element("EVVALOR.Gemini.Common.CertTools.Bouncy.Properties.Settings");
            if (bouncySection != null)
            {
                SetString(bouncySection, "SigAlgorithm",   cfg.SigAlgorithm);
                SetString(bouncySection, "TotalYears",     cfg.CertTotalYears.ToString());
                SetString(bouncySection, "KeyStrength",    cfg.KeyStrength.ToString());
            }

            var autoSaveSection = appSettings?.Element("Symphony.AutoSavePlugin.Properties.Settings");
            if (autoSaveSection != null)
            {
                SetString(autoSaveSection, "AutoSaveMode",                    cfg.AutoSaveMode);
                SetString(autoSaveSection, "DestinationFolder",               cfg.AutoSaveDestinationFolder);
                SetString(autoSaveSection, "TriggerAutoSaveOnMandatorySignatures", cfg.TriggerAutoSaveOnMandatorySignatures.ToString());
                SetString(autoSaveSection, "CloseDocOnAutoSave",              cfg.CloseDocOnAutoSave.ToString());
                SetString(autoSaveSection, "AutoSavePromptMessage",           cfg.AutoSavePromptMessage);
            }

            var webSignSection = appSettings?.Element("EVVALOR.Concord.WebSign.plugin.Properties.Settings");
            if (webSignSection != null)
            {
                SetString(webSignSection, "WebSignDomain",                 cfg.WebSignDomain);
                SetString(webSignSection, "AutoSaveOnSend",                cfg.WebSignAutoSaveOnSend.ToString());
                SetString(webSignSection, "CountyCode",                    cfg.WebSignCountyCode);
                SetString(webSignSection, "LogJsonElements",               cfg.WebSignLogJsonElements.ToString());
                SetString(webSignSection, "ShowVerbalConsentTooltip",      cfg.WebSignShowVerbalConsentTooltip.ToString());
            }

            var nlogSection = _doc.Root?.Descendants().FirstOrDefault(e => e.Name.LocalName == "nlog");
            // SetAttributeValue replaces minlevel on the matched rule or adds it if missing, and a
            // null level removes the attribute. When no matching rule exists, nothing is written,
            // even though Parse reports "Debug" or "Off" in that case.
            if (nlogSection != null)
            {
                var fileRule = nlogSection.Descendants().FirstOrDefault(e => e.Name.LocalName == "logger" && (string)e.Attribute("writeTo") == "file");
                fileRule?.SetAttributeValue("minlevel", cfg.LogMinLevel);
                var dbgRule = nlogSection.Descendants().FirstOrDefault(e => e.Name.LocalName == "logger" && (string)e.Attribute("writeTo") == "dbgview");
                dbgRule?.SetAttributeValue("minlevel", cfg.DbgViewMinLevel);
            }

            var userWpfSection = userSettings?.Element("Ixnemex.Concord.EE.Wpf.Properties.Settings");
            if (userWpfSection != null)
            {
                // Same overwrite-only pattern for the per-user section. Settings absent from the
                // file are skipped, exactly as in the application section.
                SetString(userWpfSection, "TreePanelWidth",  cfg.TreePanelWidth.ToString());
                SetString(userWpfSection, "UserCulture",     cfg.UserCulture);
                SetString(userWpfSection, "DefaultStamp",    cfg.DefaultStamp);
                SetString(userWpfSection, "LastDocsFolder",  cfg.LastDocsFolder);
                SetString(userWpfSection, "WebcamName",      cfg.WebcamName);
                SetString(userWpfSection, "TextFontSize",    cfg.TextFontSize.ToString());
                SetString(userWpfSection, "TextFontFamily",  cfg.TextFontFamily);

                var certSetting = userWpfSection.Elements("setting")
                    .FirstOrDefault(e => (string)e.Attribute("name") == "DefaultCertificate");
                if (certSetting != null)
                {
                    var certEl = certSetting.Element("value")?.Element("CertificateSettings");
                    if (certEl != null)
                    {
                        // Only existing child elements are updated. A missing Location,
                        // SerialNumber, CertificatePath or CertPassword element is not created, so
                        // that value from cfg is not stored.
                        certEl.Element("Location")?.SetValue(cfg.CertLocation);
                        // Null is turned into empty text here because XElement.SetValue throws
                        // ArgumentNullException on null.
                        certEl.Element("SerialNumber")?.SetValue(cfg.CertSerialNumber ?? "");
                        certEl.Element("CertificatePath")?.SetValue(cfg.CertificatePath ?? "");
                        certEl.Element("CertPassword")?.SetValue(cfg.CertPassword ?? "");
                    }
                }
            }

            // Everything above edits only the in-memory tree; the file on disk changes only here,
            // in one write. An exception from an earlier step leaves the file untouched but the
            // tree partly updated, and a later Parse on this instance would see those changes.
            _doc.Save(filePath);
        }

        /// <summary>
        /// Returns the path from the last Load, or null before any Load. Saving with an explicit
        /// path does not change it.
        /// </summary>
        public string GetFilePath() => _filePath;

        // --- Helpers ---
        private string GetString(XElement section, string name, string defaultValue = "")
        {
            // Searches only the direct setting children of the section and uses the first whose
            // name attribute matches exactly, including letter case. A duplicate setting later in
            // the section is ignored both here and by SetString.
            var el = section.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == name);
            // Value joins all text under the value element. A missing setting or value element
            // gives the fallback, but an empty value element gives "". With the default fallback
            // of "", callers cannot tell a missing setting from an empty one.
            return el?.Element("value")?.Value ?? defaultValue;
        }

        private bool GetBool(XElement section, string name, bool defaultValue = false)
        {
            // Reads through GetString with its empty fallback, so a missing setting becomes "",
            // which fails to parse and selects defaultValue.
            var str = GetString(section, name);
            // bool.TryParse accepts "True" and "False" in any letter case. Anything else,
            // including "1" or "yes", returns defaultValue instead of throwing.
            return bool.TryParse(str, out bool b) ? b : defaultValue;
        }
        private int GetInt(XElement section, string name, int defaultValue = 0)
        {
            var str = GetString(section, name);
            // int.TryParse uses the current culture and integer style here. Text with a decimal
            // point such as "1.5", or a number outside the Int32 range, returns defaultValue.
            return int.TryParse(str, out int i) ? i : defaultValue;
        }
        private double GetDouble(XElement section, string name, double defaultValue = 0.0)
        {
            var str = GetString(section, name);
            // Float style allows a sign, a decimal point and an exponent, but no thousands
            // separators. With the invariant culture the decimal separator is always '.', so
            // "1e-2" gives 0.01 and "1,000" gives defaultValue.
            return double.TryParse(str, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : defaultValue;
        }

        /// <summary>
        /// Collects, in document order, the text of every element named string anywhere beneath the
        /// setting, so any wrapper element inside value needs no name here. Empty entries are
        /// dropped: items "A", "", "B" yield [A, B]. A missing setting yields an empty list, never
        /// null, so callers can enumerate the result directly.
        /// </summary>
        private List<string> GetStringList(XElement section, string name)
        {
            var result = new List<string>();
            var el = section.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == name);
            if (el == null) return result;
            foreach (var item in el.Descendants("string"))
                if (!string.IsNullOrEmpty(item.Value)) result.Add(item.Value);
            return result;
        }

        /// <summary>
        /// Counterpart of GetString. It finds the same first matching setting and replaces the
        /// whole content of its value element with value. If either the setting or its value
        /// element is missing, it returns without error, which is why Save never creates structure.
        /// </summary>
        private void SetString(XElement section, string name, string value)
        {
            var el = section.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == name);
            if (el == null) return;
            var valEl = el.Element("value");
            // Assigning Value removes any child elements, so calling this on a setting whose value
            // holds nested XML, such as DefaultCertificate, would flatten it. That setting is
            // written through its child elements instead.
            if (valEl != null) valEl.Value = value;
        }
    }
}
