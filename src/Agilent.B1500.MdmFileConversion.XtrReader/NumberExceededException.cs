/*
 * Error for an element whose value is over its limit; it keeps the name and maximum so the message
 * (code 20006) can report both, and exposes the name.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class NumberExceededException : XtrFormatException
    {
        private string name;
        private int max;

        /// <summary>
        /// The element goes to the base, while name is what the message reports, so the two can
        /// differ.
        /// </summary>
        public NumberExceededException(string element, string name, int max) : base(element) 
        {
            this.name = name;
            this.max = max;
        }
    
        public string Name
        {
            get{
                return name;
            }
        }

        public override string Message
        {
            get
            {
                return string.Format("20006: Invalid value for the element: {0}. Maximum limit is {1}.", name, max);
            }
        }
    }
}
