using System;

namespace Agilent.B1500.MdmFileConversion.Mdm
{
    /// <summary>
    /// Detected abnormal condition that may be caused by internal error.
    /// </summary>
    public class InternalErrorException : Exception
    {
        /// <summary>
        /// Raised when a sweep type or port mode reaches a branch that does not handle it.
        /// </summary>
        public InternalErrorException(string message)
            : base(message)
        {
        }
    }
}
