/*
 * Finds marked text runs in a PDF and reports each one with its page, position and page size.
 * Parse resets all state, then for each page with a content stream stores the page index, size and
 * rotation in fields and hands the stream to PDFBox, which calls processTextPosition once per
 * glyph. That method matches the opening sequence backtick, d, i, p one character at a time and
 * collects everything up to the next backtick. It then passes the whole run to AddParseResult,
 * which builds the result from the fields Parse set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.util;
using EVVALOR.Concord.DipParserPlugin.Properties;
using java.util;
using PDPage = org.apache.pdfbox.pdmodel.PDPage;

namespace EVVALOR.Concord.DipParserPlugin
{
    class PDFDipExtractor : PDFTextStripper, IPDFExtractor
    {
        #region fields
        /// <summary>
        /// Parse returns this same list instance and clears it on the next call, so a caller
        /// holding an earlier result will see it emptied.
        /// </summary>
        private IList<ParseResult> results = new List<ParseResult>();
        /// <summary>
        /// Characters of the marker being matched, newest on top; it holds the opening sequence and
        /// then the whole run until the closing backtick.
        /// </summary>
        private Stack<char> dipStack = new Stack<char>();
        private static readonly Logger logger = LogManager.GetLogger("PDFDipExtractor");
        private int _pageRotation = 0;
        private int _pageIdx = 0;
        /// <summary>
        /// Set once the full opening sequence has been seen, which switches processTextPosition
        /// from matching the opening to collecting the body.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Position of the 'd' of the current marker, which becomes the position of the result.
        /// </summary>
        private float _posX = 0;
        private float _posY = 0;
        private float _pageHeight;
        private float _pageWidth;
        #endregion

        public IEnumerable<ParseResult> Parse(PDDocument document)
        {
            logger.Trace("=> 'Parse()'");
            results.Clear();
            dipStack.Clear();
            _isLoaded = false;
            _pageRotation = 0;
            _pageIdx = 0;

            // Go through all pages
            List pages = document.getDocumentCatalog().getAllPages();
            logger.Debug(() => $"Total pages to parse: {pages.size()}");
            for (int i = 0; i < pages.size(); i++)
            {
                PDPage page = pages.get(i) as PDPage;
                org.apache.pdfbox.pdmodel.common.PDStream contents = page.getContents();
                if (contents != null)
                {
                    _pageIdx = i;
                    // Takes the larger of the media box and crop box dimensions; this height is
                    // what AddParseResult flips Y against.
                    _pageHeight = Math.Max(page.findMediaBox().getHeight(), page.findCropBox().getHeight());
                    _pageWidth = Math.Max(page.findMediaBox().getWidth(), page.findCropBox().getWidth());
                    _pageRotation = page.findRotation();
                    logger.Debug(() => $"Page Rotation: {_pageRotation}");
                    processStream(page, page.findResources(), contents.getStream());
                    logger.Debug(() => $"Page {i} parsed");
                }
            }
            logger.Trace("<= 'Parse()'");
            return results;
        }

        protected override void processTextPosition(TextPosition text)
        {
            string rawChar = text.getCharacter();
            // Text positions with no character or with several are skipped without resetting the
            // match, so they neither break a marker nor extend it.
            if (rawChar.Length != 1)
            {
                return;//Not importand for us 
            }

            char c = rawChar[0];
            if (_isLoaded)
            {
                dipStack.Push(c);

                if (c == '`')
                {
                    //Get text from stack
                    char[] arrChar = dipStack.ToArray();
                    // Stack.ToArray lists the newest character first, so the array must be
                    // reversed: the pushes backtick, d, i, p, x, backtick come out as backtick, x,
                    // p, i, d, backtick and become "`dipx`" again. The stored content keeps both
                    // backticks and the dip prefix.
                    Array.Reverse(arrChar);
                    string txt = new string(arrChar);

                    //Add result
                    AddParseResult(txt);
                    dipStack.Clear();

                    //Clear
                    _posX = 0;
                    _posY = 0;
                    _isLoaded = false;
                    return;
                }
            }
            else
            {
                // A backtick starts a new candidate without clearing the stack, so a doubled
                // backtick before dip still matches, because Peek sees the last one.
                if (c == '`')
                {
                    dipStack.Push(c);
                    return;
                }

                // Each letter is accepted only when the stack top is the letter before it in the
                // sequence; any other character falls through to the clear below.
                if (c == 'd' && dipStack.Any() && dipStack.Peek() == '`')
                {
                    _posX = text.getX();
                    _posY = text.getY();
                    dipStack.Push(c);
                    return;
                }

                if (c == 'i' && dipStack.Any() && dipStack.Peek() == 'd')
                {
                    dipStack.Push(c);
                    return;
                }

                if (c == 'p' && dipStack.Any() && dipStack.Peek() == 'i')
                {
                    dipStack.Push(c);
                    _isLoaded = true;
                    return;
                }

                if (dipStack.Any())
                {
                    dipStack.Clear();
                }

            }
        }

        private void AddParseResult(string dip)
        {
            logger.Trace(() => $"=> 'AddParseResult(page: {_pageIdx + 1}, raw position: ({_posX}, {_posY}))'");
            //Change point from top to bottom
            if (Settings.Default.YAxisFromPageBottom)
            {
                // For example, a page height of 842 and a raw Y of 100 give 742.
                _posY = _pageHeight - _posY;
            }

            // Page numbers are stored 1-based, so page index 0 becomes pageNum 1.
            results.Add(new ParseResult
            {
                Content = dip,
                pageNum = (ushort)(_pageIdx + 1),
                X = _posX,
                Y = _posY,
                PageH = _pageHeight,
                PageW = _pageWidth
            });
        }
    }
}
