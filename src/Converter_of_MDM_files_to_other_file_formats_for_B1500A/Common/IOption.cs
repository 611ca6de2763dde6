namespace Agilent.B1500.MdmFileConversion.Common
{
    /// <summary>
    /// Options of the conversion, handed in by the caller.
    /// </summary>
    public interface IOption
    {
        /// <summary>
        /// Output force values of the ultra high current/voltage units (UHC, HVMC, UHV).
        /// </summary>
        bool OutputForceValueUltra { get; }

        /// <summary>
        /// Output force values of the HC, DHC, HV and MC units.
        /// </summary>
        bool OutputForceValueDigital { get; }

        /// <summary>
        /// Output force values of the other units.
        /// </summary>
        bool OutputForceValueOthers { get; }
    }
}
