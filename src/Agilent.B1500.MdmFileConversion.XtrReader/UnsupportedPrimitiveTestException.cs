/*
 * Error naming a primitive test that is not converted. Message shows the name, and JobTests
 * expects this text for a test named Sampling.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class UnsupportedPrimitiveTestException : XtrFormatException
    {
        private string testName;

        public UnsupportedPrimitiveTestException(string element, string testName) : base(element)
        {
            this.testName = testName;
        }

        public override string Message
        {
            get
            {
                return string.Format("20001: Unsupported primitive test: {0}.", testName);
            }
        }
    }
}
