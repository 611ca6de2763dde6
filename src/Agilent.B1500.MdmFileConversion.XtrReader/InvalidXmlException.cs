/*
 * Wraps an XmlException raised for one .xtr file. The parser's message and the exception go to the
 * base, and Message puts the file path in front of the parser's text.
 */
using System.Xml;
using Agilent.B1500.MdmFileConversion.Common;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class InvalidXmlException : CommonException
    {
        private string xtrFile;

        public InvalidXmlException(string xtrFile, XmlException inner)
            : base(inner.Message, inner)
        {
            this.xtrFile = xtrFile;
        }

        public override string Message
        {
            get
            {
                return string.Format("20007: Invalid XML file: {0}. {1}", xtrFile, InnerException.Message);
            }
        }
    }
}
