using System;

namespace EVVALOR.Concord.DipParserPlugin
{
    /// <summary>
    /// Represents information about parsed dip pdf markup: 
    /// content, page number, x,y position in the PDF document
    /// </summary>
    struct ParseResult
    {

        #region properties

        /// <summary>
        /// A UInt16 caps page numbers at 65535.
        /// </summary>
        public UInt16 pageNum { get; set; }
        /// <summary>
        /// ParseResult is a struct, so a copy taken from a collection does not share later changes.
        /// </summary>
        public float X { get; set; }
        public float Y { get; set; }
        public float PageW { get; set; }
        public float PageH { get; set; }
        public string Content { get; set; }

        #region Methods

        /// <summary>
        /// Override for diplay purposes
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Page width and height are not shown in this text.
            return string.Format("dip: {0}, page: {1}, X: {2}, Y: {3}", Content, pageNum, X, Y);
        }

        #endregion

        #endregion



    }
}
