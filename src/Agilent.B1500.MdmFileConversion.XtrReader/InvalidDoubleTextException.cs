/*
 * Conversion error for text that cannot be parsed as a double; the message, code 20011, shows the
 * offending text, and the element name goes to the base.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class InvalidDoubleTextException : XtrFormatException
    {
        private string str;
        public InvalidDoubleTextException(string element, string str) :base(element) 
        {
            this.str = str;
        }

        public override string Message
        {
            get
            {
                return string.Format("20011: Invalid character: {0}. Could not convert to double.", str);
            }
        }
    }
}
