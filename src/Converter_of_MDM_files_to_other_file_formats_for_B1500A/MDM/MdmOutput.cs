/*
 * Describes an output port: on top of the shared port data it carries an output type, a Y or Z
 * selector and a separate name for the imaginary part. OutputType has no setter, so it stays B.
 */
namespace Agilent.B1500.MdmFileConversion.Mdm
{
    public enum MdmOutputType
    {
        M,
        S,
        B
    }

    public enum MdmAdmittanceImpedanceType
    {
        Y = 0,
        Z = 1
    }

    public class MdmOutput : MdmPort
    {
        private MdmOutputType type;
        /// <summary>
        /// MdmWriter writes this field only for outputs in mode X.
        /// </summary>
        private MdmAdmittanceImpedanceType y_or_z;

        /// <summary>
        /// FindOutputPort also matches on this name.
        /// </summary>
        private string imagName;

        public MdmOutput(string name, MdmMode mode, string node1, string node2, string unit)
            : base(name, mode, node1, node2, unit)
        {
            this.type = MdmOutputType.B;
            this.y_or_z = MdmAdmittanceImpedanceType.Y;
            this.imagName = string.Empty;
        }

        public MdmOutputType OutputType
        {
            get { return type; }
        }

        public MdmAdmittanceImpedanceType YorZ
        {
            get { return y_or_z; }
            set { y_or_z = value; }
        }

        public string ImagName
        {
            get { return imagName; }
            set { imagName = value; }
        }
    }
}
