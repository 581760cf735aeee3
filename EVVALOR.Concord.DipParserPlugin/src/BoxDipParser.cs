/*
 * Turns PDF documents that carry inline dip markups into an XML template of signature, stamp,
 * image and annotation positions. Each public entry point loads the document with PDFBox, rejects
 * encrypted files and passes the document to ParseDocument. ParseDocument runs the configured
 * extractor, converts the raw results through ToParsedElements, sorts them by Id with zero Ids
 * last, and builds the XML with one of two generators chosen by a setting. The extractor is picked
 * once in the constructor from the ParserMode setting and is reused by every later call on that
 * instance. ParsePDF hands the template back as an XDocument, while ParseAndEmbedToPDF writes it
 * into the PDF's document information and saves the file in place. Each entry point closes the
 * loaded document in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Ixnemex.Concord.EE.IExtensions;
using NLog;

namespace EVVALOR.Concord.DipParserPlugin
{
    /// <summary>
    /// lang: C#
    /// Plugin for Box Concord system
    /// thread safe: maybe
    /// plugin cardinality: one per catalog
    /// Identifies dip elements (Digital Input Positions) in the input pdf document and generates standard xml template.
    /// Dip markups: [dip:{ id=1 nm=Test Tester gp=Group1 ty=h sz=208:140 ms=1 }]
    /// </summary>
    [Export(typeof(IPDFParser))]
    public class BoxDipParser : IPDFParser
    {
        /// <summary>
        /// Shared by all instances and assigned in the static constructor, so it is ready before
        /// any instance method logs.
        /// </summary>
        private static readonly Logger logger;
        /// <summary>
        /// Set once by the constructor to either the DIP or the REGEX implementation and used by
        /// every ParseDocument call; nothing reassigns it afterwards.
        /// </summary>
        private IPDFExtractor dipExtractor;

        #region static constructor

        static BoxDipParser()
        {
            logger = LogManager.GetLogger("BoxDipParser");
            // Runs the first time the type is touched and logs the assembly's full name (name,
            // version, culture, public key token) at Info level, so the log shows which build was
            // loaded.
            logger.Info(System.Reflection.Assembly.GetExecutingAssembly().GetName().FullName);
        }

        #endregion

        #region constructors

        public BoxDipParser()
        {
            // ParserMode is compared with OrdinalIgnoreCase, so "dip", "Dip" and "DIP" all select
            // PDFDipExtractor; any value other than the two accepted ones falls through to the
            // throw.
            if (Properties.Settings.Default.ParserMode.Equals("DIP", StringComparison.OrdinalIgnoreCase))
            {
                // for new format: will be used
                dipExtractor = new PDFDipExtractor();
            }
            else if (Properties.Settings.Default.ParserMode.Equals("REGEX", StringComparison.OrdinalIgnoreCase))
            {
                // for old format: will be deprecated eventually
                dipExtractor = new PDFRegexExtractor();
            }
            else
            {
                // Throwing from the constructor means a misconfigured plugin cannot be created at
                // all, instead of failing later on its first parse; the message repeats the
                // configured value to make the bad setting visible.
                throw new System.Configuration.ConfigurationErrorsException("Config 'ParserMode' key value (" + Properties.Settings.Default.ParserMode + ") is not set correctly, expected values: DIP | REGEX");
            }

        }

        #endregion

        #region IPDFParser members

        /// <summary>
        /// Argument, missing-file and encryption problems are thrown to the caller, but a
        /// java.io.IOException raised by PDFBox while loading or reading is logged and turned into
        /// a null return.
        /// </summary>
        public XDocument ParsePDF(string pdfPath)
        {
            // The lambda overload defers building the message, so Path.GetFileName only runs when
            // Trace logging is enabled; this also means it runs before the null check below.
            logger.Trace(() => "=> 'ParsePDF(name: " + Path.GetFileName(pdfPath) + ")'");

            // An empty path is reported with ArgumentNullException as well, not ArgumentException.
            if (String.IsNullOrEmpty(pdfPath))
            {
                throw new ArgumentNullException("pdfPath");
            }

            // Checked before loading so that a missing file is reported as a .NET
            // FileNotFoundException carrying the path.
            if (!File.Exists(pdfPath))
            {
                throw new FileNotFoundException("Can't locate PDF file", pdfPath);
            }

            // Declared outside the try so the finally block can close whatever was loaded, even
            // when a later step throws.
            org.apache.pdfbox.pdmodel.PDDocument PDFdoc = null;

            try
            {
                PDFdoc = org.apache.pdfbox.pdmodel.PDDocument.load(pdfPath, true);

                // ApplicationException is not a java.io.IOException, so it skips the catch below
                // and reaches the caller after finally has closed the document.
                if (PDFdoc.isEncrypted())
                {
                    throw new System.ApplicationException(string.Format("Can't parse encrypted PDF: {0}", Path.GetFileName(pdfPath)));
                }

                // ParseDocument returns null when the extractor finds no dips.
                var template = ParseDocument(PDFdoc);

                // LINQ to XML ignores null content, so a null template gives the caller an
                // XDocument with no root element rather than a null reference.
                return new XDocument(template);
            }
            catch (java.io.IOException e)
            {
                // Only Java I/O failures are logged and swallowed here; .NET exceptions from the
                // steps above propagate.
                logger.Error(e);
                return null;
            }
            finally
            {
                // Null when load itself threw, in which case there is nothing to close.
                if (PDFdoc != null)
                {
                    PDFdoc.close();
                }
                // Runs after close on every exit path, including exceptional ones, so the exit
                // trace always pairs with the entry trace.
                logger.Trace("<= 'ParsePDF()'");
            }
        }

        /// <summary>
        /// Unlike the path overload there is no catch block, so a java.io.IOException from PDFBox
        /// propagates to the caller instead of becoming a null result.
        /// </summary>
        public XDocument ParsePDF(Stream pdfStream)
        {
            logger.Trace("=> 'ParsePDF()'");

            if (pdfStream == null)
            {
                throw new ArgumentNullException("pdfStream");
            }

            org.apache.pdfbox.pdmodel.PDDocument PDFdoc = null;

            try
            {
                // Rewinds so that a stream the caller has already read or written is parsed from
                // its start; a non-seekable stream throws NotSupportedException here, before any
                // loading.
                pdfStream.Seek(0, SeekOrigin.Begin);
                // InputStreamWrapper presents the .NET stream as the java.io.InputStream that
                // PDFBox's load expects.
                PDFdoc = org.apache.pdfbox.pdmodel.PDDocument.load(new ikvm.io.InputStreamWrapper(pdfStream));

                if (PDFdoc.isEncrypted())
                {
                    // Thrown inside the try, so finally still closes the document before the
                    // exception leaves the method.
                    throw new System.ApplicationException("Can't parse encrypted Pdf stream");
                }

                var template = ParseDocument(PDFdoc);

                // As in the path overload, finding no dips yields an XDocument without a root
                // element.
                return new XDocument(template);
            }
            finally
            {
                if (PDFdoc != null)
                {
                    PDFdoc.close();
                }
                logger.Trace("<= 'ParsePDF()'");
            }
        }

        /// <summary>
        /// Rewrites the source file itself. When dips exist, the compact template XML is stored in
        /// the document information and the PDF is saved over pdfPath; when none exist, the file on
        /// disk is left untouched.
        /// </summary>
        public void ParseAndEmbedToPDF(string pdfPath)
        {
            logger.Trace(() => "=> 'ParseAndEmbedToPDF(" + Path.GetFileName(pdfPath) + ")'");

            if (String.IsNullOrEmpty(pdfPath))
            {
                throw new ArgumentNullException("pdfPath");
            }

            if (!File.Exists(pdfPath))
            {
                throw new FileNotFoundException("Can't locate PDF file", pdfPath);
            }

            org.apache.pdfbox.pdmodel.PDDocument sigPDFdoc = null;

            try
            {
                sigPDFdoc = org.apache.pdfbox.pdmodel.PDDocument.load(pdfPath);

                // Checked before parsing, so an encrypted file is never modified or saved.
                if (sigPDFdoc.isEncrypted())
                {
                    throw new System.ApplicationException(string.Format("Can't parse encrypted PDF: {0}", Path.GetFileName(pdfPath)));
                }

                var template = ParseDocument(sigPDFdoc);
                // Returning here skips both the metadata update and the save; finally still closes
                // the document.
                if (template == null)
                {
                    return;
                }

                XDocument cTemplate = new XDocument(template);
                // DisableFormatting keeps the XML on a single line without indentation whitespace
                // before it is stored as a metadata string value.
                string metaValue = cTemplate.ToString(SaveOptions.DisableFormatting);

                // Stored as a custom entry in the PDF's document information dictionary under this
                // key.
                sigPDFdoc.getDocumentInformation().setCustomMetadataValue(@"\ConcordTemplate", metaValue);
                // Saved back to the same path while the document is still open; close runs
                // afterwards in the finally block.
                sigPDFdoc.save(pdfPath);
            }
            finally
            {
                if (sigPDFdoc != null)
                {
                    sigPDFdoc.close();
                }
            }
        }

        #endregion


        #region private methods

        /// <summary>
        /// Shared by all three public entry points. It returns the root ConcordTemplate element, or
        /// null when the extractor yields no dip markups.
        /// </summary>
        private XElement ParseDocument(org.apache.pdfbox.pdmodel.PDDocument doc)
        {
            logger.Trace($"=> 'ParseDocument()'");

            // Get boxDip markups
            var parsedElements = dipExtractor.Parse(doc).ToParsedElements().OrderBy(de => de.Id, new IdCompare()).ToList();

            // The list is already converted and sorted with IdCompare: Ids 3, 0, 1 come out as 1,
            // 3, 0, and several 0 Ids keep their extractor order because OrderBy is stable. ToList
            // ran the lazy conversion exactly once, so markup parse errors have already surfaced,
            // and this check and the counts below do not re-run the extractor.
            if (!parsedElements.Any())
            {
                // no boxDip was found inthe Pdf
                logger.Debug("No `dip` elements is located in the pdf document");
                // Callers depend on this null: ParseAndEmbedToPDF skips saving, and ParsePDF wraps
                // it into an empty XDocument.
                return null;
            }

            // The guard avoids four extra passes over the list when Debug logging is off.
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Total signaures parsed: {0}, Total stamps parsed: {1}, Total images parsed: {2}, Total annotations parsed: {3}",
                    parsedElements.Count(de => de.DipType == ParsedElement.ElementType.Signature),
                    parsedElements.Count(de => de.DipType == ParsedElement.ElementType.Stamp),
                    parsedElements.Count(de => de.DipType == ParsedElement.ElementType.Image),
                    parsedElements.Count(de => de.DipType == ParsedElement.ElementType.Annotations)
                    );
            }

            // Logged on every call, so Debug output shows which of the two layouts was produced.
            logger.Debug("Properties.Settings.Default.ExtendedXMLAttributes: {0}", Properties.Settings.Default.ExtendedXMLAttributes);
            XElement template;
            // True adds float coordinates and page size to every element; false writes the classic
            // integer-only layout. Both layouts use the same element and attribute names for the
            // fields they share.
            if (Properties.Settings.Default.ExtendedXMLAttributes)
            {
                template = GenerateXmlWithExtendedAttributes(parsedElements);
            } else 
            {
                template = GenerateClassicXmlTemplate(parsedElements);
            }

            logger.Trace($"<= 'ParseDocument()'");
            return template;
        }

        /// <summary>
        /// Always emits the four containers Signatures, Stamps, Images and AnnotationFields, even
        /// when some are empty. Each query filters the Id-sorted list by DipType, so elements
        /// inside a container keep that order.
        /// </summary>
        private XElement GenerateClassicXmlTemplate(List<ParsedElement> dipElements)
        {
            logger.Trace($"=> 'GenerateClassicXmlTemplate()'");

            // Booleans go through bool.ToString and are written as "True" or "False". Signer and
            // Group must be non-null because XAttribute rejects a null value, which is why
            // ParsedElement defaults both to String.Empty. Stamps carry the signer as an
            // Authorizer child element instead of a Signer attribute, and only Signature elements
            // carry Authentication and DigitalSigOnly.
            var template = new XElement("ConcordTemplate",
                                        new XElement("Signatures", // Signature DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Signature
                                                     select new XElement("Signature",
                                                                         new XAttribute("Signer", de.Signer),
                                                                         new XAttribute("Mandatory", de.IsMandatory.ToString()),
                                                                         new XAttribute("Authentication", de.IsBioAuthentication.ToString()),
                                                                         new XAttribute("Group", de.Group),
                                                                         new XAttribute("DigitalSigOnly", de.IsDigitalSignatureOnly.ToString()),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height)
                                                                        )
                                                    ),
                                        new XElement("Stamps", // Stamps DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Stamp
                                                     select new XElement("Stamp",
                                                                         new XAttribute("Mandatory", de.IsMandatory.ToString()),
                                                                         new XAttribute("Group", de.Group),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("Authorizer", de.Signer),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height)
                                                                        )
                                                    ),
                                        new XElement("Images", // Image DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Image
                                                     select new XElement("Image",
                                                                         new XAttribute("Signer", de.Signer),
                                                                         new XAttribute("Mandatory", de.IsMandatory.ToString()),
                                                                         new XAttribute("Group", de.Group),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height)
                                                                        )
                                                    ),
                                        new XElement("AnnotationFields", // Annotations DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Annotations
                                                     select new XElement("Annotations",
                                                                         new XAttribute("Group", de.Group),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height)
                                                                        )
                                                    )
                                        );

            return template;
        }

        /// <summary>
        /// Same containers, filters and attributes as GenerateClassicXmlTemplate, plus FX, FTopY,
        /// FBottomY, PageHeight and PageWidth children after Height on every element. The shared
        /// fields are written out twice rather than shared, so a change to one generator does not
        /// reach the other.
        /// </summary>
        private XElement GenerateXmlWithExtendedAttributes(List<ParsedElement> dipElements)
        {
            logger.Trace($"=> 'GenerateXmlWithExtendedAttributes()'");

            // LINQ to XML writes float content through XmlConvert, so the extended values always
            // use a dot as decimal separator whatever the thread culture.
            var template = new XElement("ConcordTemplate",
                                        new XElement("Signatures", // Signature DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Signature
                                                     select new XElement("Signature",
                                                                         new XAttribute("Signer", de.Signer),
                                                                         new XAttribute("Mandatory", de.IsMandatory.ToString()),
                                                                         new XAttribute("Authentication", de.IsBioAuthentication.ToString()),
                                                                         new XAttribute("Group", de.Group),
                                                                         new XAttribute("DigitalSigOnly", de.IsDigitalSignatureOnly.ToString()),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height),
                                                                         new XElement("FX", de.FX),
                                                                         new XElement("FTopY", de.FTopY),
                                                                         new XElement("FBottomY", de.FBottomY),
                                                                         new XElement("PageHeight", de.PageHeight),
                                                                         new XElement("PageWidth", de.PageWidth)
                                                                        )
                                                    ),
                                        new XElement("Stamps", // Stamps DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Stamp
                                                     select new XElement("Stamp",
                                                                         new XAttribute("Mandatory", de.IsMandatory.ToString()),
                                                                         new XAttribute("Group", de.Group),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("Authorizer", de.Signer),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height),
                                                                         new XElement("FX", de.FX),
                                                                         new XElement("FTopY", de.FTopY),
                                                                         new XElement("FBottomY", de.FBottomY),
                                                                         new XElement("PageHeight", de.PageHeight),
                                                                         new XElement("PageWidth", de.PageWidth)
                                                                        )
                                                    ),
                                        new XElement("Images", // Image DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Image
                                                     select new XElement("Image",
                                                                         new XAttribute("Signer", de.Signer),
                                                                         new XAttribute("Mandatory", de.IsMandatory.ToString()),
                                                                         new XAttribute("Group", de.Group),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height),
                                                                         new XElement("FX", de.FX),
                                                                         new XElement("FTopY", de.FTopY),
                                                                         new XElement("FBottomY", de.FBottomY),
                                                                         new XElement("PageHeight", de.PageHeight),
                                                                         new XElement("PageWidth", de.PageWidth)
                                                                        )
                                                    ),
                                        new XElement("AnnotationFields", // Annotations DIPs
                                                     from de in dipElements where de.DipType == ParsedElement.ElementType.Annotations
                                                     select new XElement("Annotations",
                                                                         new XAttribute("Group", de.Group),
                                                                         new XElement("ID", de.Id),
                                                                         new XElement("PageNumber", de.PageNumber),
                                                                         new XElement("X", de.X),
                                                                         new XElement("Y", de.Y),
                                                                         new XElement("Width", de.Width),
                                                                         new XElement("Height", de.Height),
                                                                         new XElement("FX", de.FX),
                                                                         new XElement("FTopY", de.FTopY),
                                                                         new XElement("FBottomY", de.FBottomY),
                                                                         new XElement("PageHeight", de.PageHeight),
                                                                         new XElement("PageWidth", de.PageWidth)
                                                                        )
                                                    )
                                        );

            return template;
        }

        


        #endregion

        #region private classes

        /// <summary>
        /// Helper class to compare Dips by Id. Id '0' goes to the end for not sorting.
        /// </summary>
        internal class IdCompare : System.Collections.Generic.IComparer<ushort>
        {
            /// <summary>
            /// Sorts nonzero Ids ascending and places Id 0 after every nonzero Id. For example
            /// Compare(0, 5) returns 1 and Compare(5, 0) returns -1, so a dip without an id= key
            /// sorts last.
            /// </summary>
            public int Compare(ushort x, ushort y)
            {
                // Checked first so that Compare(0, 0) returns 0, which keeps the ordering
                // consistent when several dips lack an id.
                if (x == y)
                    return 0;
                if (x == 0)
                {
                    return 1;
                }
                else
                {
                    if (y == 0)
                    {
                        return -1;
                    }
                    else
                    {
                        // Equality has already returned above, so this branch effectively tests x
                        // < y.
                        if (x <= y)
                            return -1;
                        else
                            return 1;
                    }
                }

            }
        }

        #endregion

    }
}
