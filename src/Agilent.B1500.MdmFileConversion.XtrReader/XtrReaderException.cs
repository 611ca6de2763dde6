/*
 * Error for an aborted read. The one-argument constructor sets a fixed message and keeps the cause
 * as InnerException.
 */
using System;
using Agilent.B1500.MdmFileConversion.Common;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class XtrReaderException : CommonException
    {
        public XtrReaderException() { }

        public XtrReaderException(Exception inner)
            : base("10002: Reading XTR file was aborted.", inner) { }
    }
}
