/*
 * Error naming an impedance mode that is not converted. Message shows the mode text, and the
 * element passed to the base stays in Element.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class UnsupportedImpedanceModeException : XtrFormatException
    {
        private string mode;

        public UnsupportedImpedanceModeException(string element, string mode) :base(element) 
        {
            this.mode = mode;
        }

        public override string Message
        {
            get
            {
                return string.Format("20005: Unsupported impedance model: {0}.", mode);
            }
        }
    }
}
