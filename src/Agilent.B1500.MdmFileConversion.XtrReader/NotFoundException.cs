/*
 * Error for a name that was looked up in a named search target and not found there. RuleTests
 * expects its text among the warnings, with Parameter as the target.
 */
namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    public class NotFoundException : XtrFormatException
    {
        private string name;
        private string target;

        public NotFoundException(string element, string name, string target) : base(element)
        {
            this.name = name;
            this.target = target;
        }

        public override string Message
        {
            get
            {
                return string.Format("20009: The element: {0} is not found in the search target: {1}.", name, target);
            }
        }
    }
}
