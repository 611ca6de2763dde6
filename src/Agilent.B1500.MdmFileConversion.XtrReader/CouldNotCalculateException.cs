/*
 * Error for a log sweep that could not be calculated from its start and stop values. Message shows
 * only those two values; the element passed to the base stays in Element.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class CouldNotCalculateException : XtrFormatException
    {
        private double start;
        private double stop;

        public CouldNotCalculateException(string element, double start, double stop) : base(element)
        {
            this.start = start;
            this.stop = stop;
        }

        public override string Message
        {
            get
            {
                return string.Format("20003: Could not calculate log sweep from start: {0} to stop: {1}.", start, stop);
            }
        }
    }
}
