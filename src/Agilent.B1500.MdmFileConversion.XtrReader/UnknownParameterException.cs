/*
 * Error carrying a parameter key and its value. Both are exposed as properties and both appear in
 * Message. The key is also handed to the base as the element.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class UnknownParameterException : XtrFormatException
    {
        private string key;
        private string val;

        /// <summary>
        /// Unlike the other XtrFormatException subclasses here, there is no separate element
        /// argument; the key serves as the element.
        /// </summary>
        public UnknownParameterException(string key, string val) :base(key) 
        {
            this.key = key;
            this.val = val;
        }

        public string Key
        {
            get
            {
                return key;
            }
        }

        public string Value
        {
            get
            {
                return val;
            }
        }

        public override string Message
        {
            get
            {
                return string.Format("20008: Unknown parameter: {0}, Value: {1}.", key, val);
            }
        }
    }
}
