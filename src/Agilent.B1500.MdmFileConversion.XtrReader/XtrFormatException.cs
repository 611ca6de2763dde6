using Agilent.B1500.MdmFileConversion.Common;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    /// <summary>
    /// The test in the XTR file could not be converted.
    /// </summary>
    public class XtrFormatException : CommonException
    {
        private string element;

        public XtrFormatException(string element)
        {
            this.element = element;
        }

        /// <summary>
        /// Re-wraps a format error and copies its element. The inner exception's overridden Message
        /// becomes this exception's base message.
        /// </summary>
        public XtrFormatException(XtrFormatException inner)
            : base(inner.Message, inner)
        {
            this.element = inner.Element;
        }

        public string Element
        {
            get { return element; }
        }
    }
}
