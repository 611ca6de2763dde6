/*
 * Error carrying text that failed to convert to an integer. Message shows that text, while the
 * element name stays available through the base Element property.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class InvalidIntTextException : XtrFormatException
    {
        private string str;
        public InvalidIntTextException(string element, string str) : base(element) 
        {
            this.str = str;
        }

        public override string Message
        {
            get
            {
                return string.Format("20010: Invalid character: {0}. Could not convert to integer.", str);
            }
        }
    }
}
