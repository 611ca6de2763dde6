namespace Agilent.B1500.MdmFileConversion.Common
{
    /// <summary>
    /// The conversion was canceled by the caller.
    /// </summary>
    public class CanceledException : CommonException
    {
        public CanceledException()
        {
        }

        /// <summary>
        /// The message is fixed; no constructor takes a text.
        /// </summary>
        public override string Message
        {
            get
            {
                return "10001: Conversion was canceled.";
            }
        }
    }
}
