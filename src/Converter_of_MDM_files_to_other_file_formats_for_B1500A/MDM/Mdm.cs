/*
 * Holds the fixed keywords MdmWriter prints into an MDM file and the root of the in-memory model:
 * a name plus one header whose input and output lists carry every sweep definition and all data.
 */
namespace Agilent.B1500.MdmFileConversion.Mdm
{
    public class Mdm
    {
        public const string VERSION = "! VERSION = 6.00";
        public const string BEGIN_HEADER = "BEGIN_HEADER";
        public const string END_HEADER = "END_HEADER";
        public const string ICCAP_INPUTS = "ICCAP_INPUTS";
        public const string ICCAP_OUTPUTS = "ICCAP_OUTPUTS";
        public const string BEGIN_DB = "BEGIN_DB";
        public const string END_DB = "END_DB";
        public const string ICCAP_VAR = "ICCAP_VAR";
        public const string Ground = "GROUND";
        public const string CV_FREQ = "CV_FREQ";
        /// <summary>
        /// Placeholder that MdmPort.GetValue and GetImagValue return when an index lies outside the
        /// stored data; MdmWriter prints it like any other measured value.
        /// </summary>
        public const double NaN_value = 9.91e+37;

        private string name;
        /// <summary>
        /// Created once in the constructor and exposed read-only, so callers fill its Inputs and
        /// Outputs lists rather than replacing it.
        /// </summary>
        private MdmHeader header;

        public Mdm()
        {
            this.name = string.Empty;
            this.header = new MdmHeader();
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public MdmHeader Header
        {
            get { return header; }
        }
    }
}
