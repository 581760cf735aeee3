/*
 * Holds one dip's position, size, type and flags, and converts the extractor's raw ParseResult
 * text into it. ToParsedElement turns soft hyphens into ASCII hyphens, reads each key=value field
 * with its own regular expression, and falls back to settings when size or offset is missing. It
 * then derives integer and float coordinates from the markup position, the page height and the
 * offset. ToParsedElements applies that conversion lazily to a sequence, so parse errors appear
 * only when the caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace EVVALOR.Concord.DipParserPlugin
{

    /// <summary>
    /// Represents parsed dip markup, where soft hyphen characters were replaced and 
    /// X,Y position in the PDF document were identified.
    /// </summary>
    class ParsedElement
    {

        /// <summary>
        /// Chosen from the ty= key; the XML generators use it to decide which container the element
        /// goes into.
        /// </summary>
        internal enum ElementType
        {
            Signature,
            Stamp,
            Image,
            Annotations
        }

        #region properties

        /// <summary>
        /// Stays 0 when the markup has no id= key, and IdCompare then sorts it after every numbered
        /// dip.
        /// </summary>
        internal ushort Id { get; set; }
        internal ushort PageNumber { get; set; }
        /// <summary>
        /// Rounded, offset-adjusted integer coordinates; FX, FTopY and FBottomY hold float versions
        /// of the same positions.
        /// </summary>
        internal ushort X { get; set; }
        internal ushort Y { get; set; }
        internal ushort Width { get; set; }
        internal ushort Height { get; set; }
        internal ElementType DipType { get; set; }
        /// <summary>
        /// Defaults to String.Empty so a markup without nm= or gp= still supplies a non-null value
        /// for the XML attributes.
        /// </summary>
        internal string Signer { get; set; } = String.Empty;
        internal string Group { get; set; } = String.Empty;
        internal bool IsMandatory { get; set; }
        internal bool IsBioAuthentication { get; set; }
        internal bool IsDigitalSignatureOnly { get; set; }
        public float PageHeight { get; set; }
        public float PageWidth { get; set; }
        internal float FX { get; set; }
        internal float FTopY { get; set; }
        internal float FBottomY { get; set; }

        #endregion

    }

    /// <summary>
    /// Helper class to generate ParsedElement from ParseResult.
    /// test string:
    /// dip { id=1 ty=s nm=B7 V9CG6FG gp=Client of=84:-20 sz=208:140 ms=0 ba=0 dso=1}
    /// </summary>
    internal static class ParseResultExtenstions
    {
        // v.2.5.0
        private static readonly Regex idRgx = new Regex(@"id=(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Lazily matches letters, digits, underscore, whitespace, dots, hyphens, parentheses and
        /// @, and stops at whitespace before the next key=, at any other character, or at the end
        /// of the text. For "nm=Test Tester gp=Group1 }" the lookahead fails after "Test", because
        /// "Tester" is followed by a space rather than "=". It succeeds before " gp=", giving "Test
        /// Tester".
        /// </summary>
        private static readonly Regex nameRgx = new Regex(@"nm=([\w\s\.\-\(\)@]+?)(?=\s+\w+=|[^\w\s\.\-\(\)@]|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Only \w+ is captured, so a group name ends at the first space or punctuation mark.
        /// </summary>
        private static readonly Regex groupRgx = new Regex(@"gp=(\w+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Only h, s, p or a after ty= match, in either case; any other letter leaves the Signature
        /// fallback in effect.
        /// </summary>
        private static readonly Regex typeRgx = new Regex(@"ty=(h|s|p|a)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Either offset may be negative, but \- matches only the ASCII hyphen.
        /// </summary>
        private static readonly Regex offsetRgx = new Regex(@"of=(\-?\d+)\:(\-?\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex sizeRgx = new Regex(@"sz=(\d+)\:(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// \d{1} takes only the first digit, so ms=10 is read as 1; the same holds for ba= and
        /// dso=.
        /// </summary>
        private static readonly Regex mandatoryRgx = new Regex(@"ms=(\d{1})", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex bioAuthenticationRgx = new Regex(@"ba=(\d{1})", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Without IgnoreCase, DSO=1 does not match and the flag stays false.
        /// </summary>
        private static readonly Regex digitalSignatureOnlyRgx = new Regex(@"dso=(\d{1})"); // case-sensitive

        /// <summary>
        /// Each field is searched anywhere in the text, so key order in the markup does not matter;
        /// when a key appears twice, Match returns the leftmost occurrence.
        /// </summary>
        internal static ParsedElement ToParsedElement(this ParseResult dip)
        {
            // Soft hyphens become ASCII hyphens here so that negative offsets and hyphenated names
            // can match the regexes above.
            var rxDip = dip.Content.Replace('\u00AD', '-');
            // Goes to System.Diagnostics trace listeners, not to the NLog logger.
            Trace.WriteLine(rxDip);

            var pe = new ParsedElement
            {
                PageNumber = dip.pageNum,
                PageHeight = dip.PageH,
                PageWidth = dip.PageW
            };

            // type
            if (typeRgx.IsMatch(rxDip))
            {
                // The group always captures exactly one letter; lowering it makes ty=S and ty=s
                // both give Stamp.
                switch (char.ToLowerInvariant(typeRgx.Match(rxDip).Groups[1].Value[0]))
                {
                    case 'p':
                        pe.DipType = ParsedElement.ElementType.Image;
                        break;
                    case 's':
                        pe.DipType = ParsedElement.ElementType.Stamp;
                        break;
                    case 'a':
                        pe.DipType = ParsedElement.ElementType.Annotations;
                        break;
                    case 'h':
                    // typeRgx admits only h, s, p and a, so this shared branch in practice handles
                    // h.
                    default:
                        pe.DipType = ParsedElement.ElementType.Signature;
                        break;
                }
            }
            else
            {
                pe.DipType = ParsedElement.ElementType.Signature;
            }

            // id
            if (idRgx.IsMatch(rxDip))
            {
                // ushort.Parse throws OverflowException for ids above 65535; the exception
                // surfaces where ParseDocument enumerates the sequence.
                pe.Id = ushort.Parse(idRgx.Match(rxDip).Groups[1].Value);
            }

            // name
            if (nameRgx.IsMatch(rxDip))
            {
                pe.Signer = nameRgx.Match(rxDip).Groups[1].Value;
            }

            // group
            if (groupRgx.IsMatch(rxDip))
            {
                pe.Group = groupRgx.Match(rxDip).Groups[1].Value;
            }

            // size
            if (sizeRgx.IsMatch(rxDip))
            {
                // Width and Height above 65535 throw OverflowException.
                pe.Width = ushort.Parse(sizeRgx.Match(rxDip).Groups[1].Value);
                pe.Height = ushort.Parse(sizeRgx.Match(rxDip).Groups[2].Value);
            }
            else if (pe.DipType == ParsedElement.ElementType.Signature || pe.DipType == ParsedElement.ElementType.Stamp /* for older templates */ )
            {
                // require width/height
                // set to defaults
                pe.Width = (ushort)EVVALOR.Concord.DipParserPlugin.Properties.Settings.Default.DefaultSigSize.Width;
                // Setting sizes are cast to ushort. Together, the two fallback branches cover
                // every ElementType, so Width and Height are always set before the Y calculations
                // below use Height.
                pe.Height = (ushort)EVVALOR.Concord.DipParserPlugin.Properties.Settings.Default.DefaultSigSize.Height;
            }
            else if (pe.DipType == ParsedElement.ElementType.Image || pe.DipType == ParsedElement.ElementType.Annotations)
            {
                // Image can have auto width/height
                pe.Width = (ushort)EVVALOR.Concord.DipParserPlugin.Properties.Settings.Default.DefaultImageSize.Width;
                pe.Height = (ushort)EVVALOR.Concord.DipParserPlugin.Properties.Settings.Default.DefaultImageSize.Height;
            }

            // x,y offset
            Int16 dipOffsetX = 0, dipOffsetY = 0;
            if (offsetRgx.IsMatch(rxDip))
            {
                // Offsets outside the Int16 range -32768..32767 throw OverflowException.
                dipOffsetX = Int16.Parse(offsetRgx.Match(rxDip).Groups[1].Value);
                dipOffsetY = Int16.Parse(offsetRgx.Match(rxDip).Groups[2].Value);
            }
            else
            {
                // use default values
                dipOffsetX = (Int16)EVVALOR.Concord.DipParserPlugin.Properties.Settings.Default.DefaultOffset.X;
                dipOffsetY = (Int16)EVVALOR.Concord.DipParserPlugin.Properties.Settings.Default.DefaultOffset.Y;
            }

            // Math.Round with zero digits rounds halves to even: a markup X of 100.5 with of=84
            // gives 100 + 84 = 184, while FX keeps 184.5.
            pe.X = (ushort)(Math.Round(dip.X, 0) + dipOffsetX);
            // extended attribute: v5.0.1
            pe.FX = dip.X + dipOffsetX;

            // Selects which Y goes into the XML; both branches read Height, so the size block must
            // stay above. For a top-based example, markup Y 700, offset Y -20 and Height 140 give
            // 700 + 20 - 140 = 580, truncated to ushort.
            if (EVVALOR.Concord.DipParserPlugin.Properties.Settings.Default.YAxisFromPageBottom)
            {
                // Bottom-based example: PageH 842, markup Y 700 and offset Y -20 give round(142) -
                // 20 = 122, the same value as FBottomY below.
                pe.Y = (ushort)(Math.Round(dip.PageH - dip.Y, 0) + dipOffsetY);
            }
            else
            {
                // v 2.9.0: Y as Distance from top, point 18, 'o' = x + y
                pe.Y = (ushort)(dip.Y - dipOffsetY - pe.Height); // use pe.Height after the Height definition above
            }

            // extended attribute: v5.0.1
            pe.FTopY = dip.Y - dipOffsetY - pe.Height; // use pe.Height after the Height definition above.
            // Computed whatever the setting; the same numbers give 842 - 700 - 20 = 122.
            pe.FBottomY = dip.PageH - dip.Y + dipOffsetY;

            // is mandatory? ms=1
            if (mandatoryRgx.IsMatch(rxDip))
            {
                // Any other first digit, such as ms=0 or ms=2, gives false, and without ms= the
                // default false remains.
                if (Int32.Parse(mandatoryRgx.Match(rxDip).Groups[1].Value) == 1)
                {
                    pe.IsMandatory = true;
                }
                else
                {
                    pe.IsMandatory = false;
                }
            }

            // bio athentication: ba=1
            if (bioAuthenticationRgx.IsMatch(rxDip))
            {
                // Only ever set to true; ba=0, any other digit or a missing ba= leaves the default
                // false.
                if (Int32.Parse(bioAuthenticationRgx.Match(rxDip).Groups[1].Value) == 1)
                {
                    pe.IsBioAuthentication = true;
                }
            }

            // digital signature only: dso=1
            if (digitalSignatureOnlyRgx.IsMatch(rxDip))
            {
                // As with ba=, only dso=1 sets the flag, and the match is case-sensitive.
                if (Int32.Parse(digitalSignatureOnlyRgx.Match(rxDip).Groups[1].Value) == 1)
                {
                    pe.IsDigitalSignatureOnly = true;
                }
            }

            return pe;
        }

        /// <summary>
        /// A deferred iterator: nothing is converted until the result is enumerated, which in
        /// ParseDocument happens in ToList. A markup that fails to parse ends the whole enumeration
        /// with its exception.
        /// </summary>
        internal static IEnumerable<ParsedElement> ToParsedElements(this IEnumerable<ParseResult> dips)
        {
            foreach (var dip in dips)
            {
                yield return dip.ToParsedElement();
            }
        }
    }
}
