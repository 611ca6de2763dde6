/*
 * Builds the header for a plain IV sweep by running the shared input, sweep and output conversion
 * steps in that order.
 */
using System.Collections.Generic;
using M = Agilent.B1500.MdmFileConversion.Mdm;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    internal class XtrReaderIVSweep : XtrReader
    {
        public XtrReaderIVSweep(XtrReader reader)
            : base(reader)
        {
        }

        protected override void ConvertHeader(Dictionary<string, List<string>> param)
        {
            ConvertInput(param);
            ConvertSweep(param);
            ConvertOutput(param);
        }
    }
}
