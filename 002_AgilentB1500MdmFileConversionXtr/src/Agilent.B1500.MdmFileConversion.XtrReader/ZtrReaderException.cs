using System;
using Agilent.B1500.MdmFileConversion.Common;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class ZtrReaderException : CommonException
    {
        public ZtrReaderException() { }

        public ZtrReaderException(Exception inner)
            : base("10002: Reading ZTR file was aborted.", inner) { }
    }
}
