/*
 * Defines the measurement modes shared by all ports, and the input port, which adds a compliance,
 * a parameter name and the sweep that generates its values. Both constructors start with a NONE
 * sweep, compliance 0 and an empty parameter name, so a real Sweep must be assigned before
 * MdmWriter can write the input.
 */
namespace Agilent.B1500.MdmFileConversion.Mdm
{
    public enum MdmMode
    {
        V,
        I,
        C,
        G,
        P,
        R,
        X
    }

    public class MdmInput : MdmPort
    {
        private double compliance;
        private string paramName;

        private MdmSweep sweep;

        public MdmInput(string name, MdmMode mode)
            : base(name, mode)
        {
            this.compliance = 0;
            this.paramName = string.Empty;
            this.sweep = new MdmSweep(MdmSweepType.NONE);
        }

        public MdmInput(string name, MdmMode mode, string node1, string node2, string unit)
            : base(name, mode, node1, node2, unit)
        {
            this.compliance = 0;
            this.paramName = string.Empty;
            this.sweep = new MdmSweep(MdmSweepType.NONE);
        }

        public double Compliance
        {
            get { return compliance; }
            set { compliance = value; }
        }

        public string ParamName
        {
            get { return paramName; }
            set { paramName = value; }
        }

        public MdmSweep Sweep
        {
            get { return sweep; }
            set { sweep = value; }
        }
    }
}
