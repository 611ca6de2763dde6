/*
 * Error naming an application test that is not converted. Message shows only testName, while the
 * element given to the base stays in Element.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class UnsupportedApplicationTestException : XtrFormatException
    {
        private string testName;

        public UnsupportedApplicationTestException(string element, string testName) : base(element)
        {
            this.testName = testName;
        }

        public override string Message
        {
            get
            {
                return string.Format("20002: Unsupported application test: {0}.", testName);
            }
        }
    }
}
