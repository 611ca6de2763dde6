/*
 * Error for VAR1 channels that use different V/I modes; the message is fixed, and only the element
 * name is passed to the base.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class NoModeOfVar1IsSameException : XtrFormatException
    {
        public NoModeOfVar1IsSameException(string element) : base(element) 
        {
        }

        public override string Message
        {
            get
            {
                return "20004: Could not convert test setup using different V/I mode for VAR1 channels.";
            }
        }
    }
}
