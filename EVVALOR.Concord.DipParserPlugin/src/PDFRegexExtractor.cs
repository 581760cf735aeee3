/*
 * Finds configured regular-expression phrases in the text of a whole PDF and reports where each
 * match starts. Parse walks every page through PDFBox, whose per-glyph callback appends each
 * character to Glyphs with its position and 1-based page. It also records page heights when Y is
 * measured from the bottom. The letters are then joined into one string, so a match index is also
 * an index into Glyphs, and each match of each phrase becomes a result whose content comes from
 * application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.util;
using EVVALOR.Concord.DipParserPlugin.Properties;
using java.util;
using PDPage = org.apache.pdfbox.pdmodel.PDPage;

namespace EVVALOR.Concord.DipParserPlugin
{
    /// <summary>
    /// One extracted character with its position and 1-based page. It is a value type, so a copy
    /// taken from the list can be changed without affecting the stored entry.
    /// </summary>
    struct Glyph
    {
        #region props
        internal char Letter { get; set; }
        internal float X { get; set; }
        internal float Y { get; set; }
        internal ushort Page { get; set; }
        #endregion
    }

    class PDFRegexExtractor : PDFTextStripper, IPDFExtractor
    {
        #region fields
        private IList<ParseResult> results = new List<ParseResult>();
        private IList<Glyph> Glyphs = new List<Glyph>();
        /// <summary>
        /// A height is added for every page, whether it has content or not, so pagesHeight[page -
        /// 1] lines up with a glyph's page number. The list stays empty when YAxisFromPageBottom is
        /// off.
        /// </summary>
        private IList<float> pagesHeight = new List<float>();
        private static readonly Logger logger = LogManager.GetLogger("PDFRegexExtractor");
        private int _pageRotation = 0;
        /// <summary>
        /// Zero-based index of the page being processed; processTextPosition reads it while
        /// processStream runs.
        /// </summary>
        private ushort currPage;
        #endregion

        public IEnumerable<ParseResult> Parse(PDDocument document)
        {
            logger.Trace("=> 'Parse()'");
            Glyphs.Clear(); results.Clear();
            pagesHeight.Clear();
            _pageRotation = 0;

            // Go through all pages
            List pages = document.getDocumentCatalog().getAllPages();
            logger.Debug(() => $"Total pages to parse: {pages.size()}");
            currPage = 0;
            while (currPage < pages.size())
            {
                PDPage page = pages.get(currPage) as PDPage;

                //Get height for calcualte glyph real position
                if (Settings.Default.YAxisFromPageBottom)
                    pagesHeight.Add(Math.Max(page.findMediaBox().getHeight(), page.findCropBox().getHeight()));


                org.apache.pdfbox.pdmodel.common.PDStream contents = page.getContents();
                if (contents != null)
                {
                    _pageRotation = page.findRotation();
                    logger.Debug(() => $"Page Rotation: {_pageRotation}");
                    processStream(page, page.findResources(), contents.getStream());
                    logger.Debug(() => $"Page {currPage} parsed");
                }

                currPage++;
            }

            // Holds one character per glyph, in extraction order, across all pages. For example,
            // glyphs A, B, C give "ABC", and a match of "BC" at index 1 maps to glyph B.
            string strPage = new string(Glyphs.Select(g => g.Letter).ToArray());

            for (int i = 0; i < Settings.Default.Phrases.Count; i++)
            {
                string strPattern = Settings.Default.Phrases[i];
                logger.Debug("Regex phrase: {0}", strPattern);
                // Empty phrases are skipped, but their index still counts toward the Phrase
                // setting key.
                if (string.IsNullOrEmpty(strPattern))
                    continue;

                Regex reg = new Regex(strPattern, Settings.Default.RegexIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                foreach (Match m in reg.Matches(strPage))
                {
                    // Only the first glyph of a match gives the position. g is a copy of the
                    // struct, so flipping its Y leaves Glyphs unchanged for later matches.
                    Glyph g = Glyphs[m.Index];

                    if (Settings.Default.YAxisFromPageBottom)
                    {
                        g.Y = this.pagesHeight[g.Page - 1] - g.Y;
                    }

                    // Content comes from the app setting Phrase{i+1}, so the phrase at index 0
                    // reads Phrase1. X and Y are rounded to whole units, and PageH is 0 unless Y
                    // was flipped.
                    ParseResult t = new ParseResult()
                    {
                        Content = System.Configuration.ConfigurationManager.AppSettings[string.Format("Phrase{0}", i + 1)] ?? string.Empty,
                        pageNum = g.Page,
                        X = (float)Math.Round(g.X, 0),
                        Y = (float)Math.Round(g.Y, 0),
                        PageH = Settings.Default.YAxisFromPageBottom ? this.pagesHeight[g.Page - 1] : 0
                    };

                    //If content is empty and value Phrase is in a settings file.
                    if (t.Content == string.Empty)
                        t.Content = System.Configuration.ConfigurationManager.AppSettings[m.Value] ?? string.Empty;

                    results.Add(t);
                }
            }

            logger.Trace("<= 'Parse()'");
            return results;
        }

        protected override void processTextPosition(TextPosition text)
        {
            // Only the first character of each text position is kept; currPage is 0-based, hence
            // the +1.
            Glyphs.Add(new Glyph()
            {
                Letter = text.getCharacter()[0],
                X = text.getX(),
                Y = text.getY(),
                Page = (ushort)(currPage + 1)   //Enumerable start with 0
            });
        }
    }
}
