/*
 * Exception for a conversion failure where the caller supplies the whole message text; only the
 * element name goes to the XtrFormatException base.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    internal class CouldNotConvertException : XtrFormatException
    {
        private string message;

        public CouldNotConvertException(string message, string element)
            : base(element) 
        {
            this.message = message;
        }

        public override string Message
        {
            get
            {
                return message;
            }
        }
    }
}
