using System;

namespace Agilent.B1500.MdmFileConversion.Common
{
    /// <summary>
    /// Base of the exceptions that the conversion reports to its caller.
    /// </summary>
    public class CommonException : Exception
    {
        public CommonException()
        {
        }

        /// <summary>
        /// Derived exceptions pass their coded message and the underlying failure here.
        /// </summary>
        public CommonException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
