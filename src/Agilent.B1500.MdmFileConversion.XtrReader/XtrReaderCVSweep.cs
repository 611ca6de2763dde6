/*
 * Builds the MDM header for a CV sweep from a parameter map in which each key holds a list of
 * values, one per channel row for Channel.* keys. ConvertHeader appends inputs and outputs to the
 * shared Mdm header in a fixed order: the frequency input first, then the DC bias input, an
 * optional constant CMU bias input, and finally the outputs for the impedance model. Channel rows
 * are found by searching Channel.UnitTyp for "SMU" or "CMU", and that row index is then used to
 * read Channel.VName and Channel.Unit.
 */
using System;
using System.Collections.Generic;
using M = Agilent.B1500.MdmFileConversion.Mdm;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    internal class XtrReaderCVSweep : XtrReader
    {
        public XtrReaderCVSweep(XtrReader reader) : base(reader) { }

        /// <summary>
        /// The order matters because each step appends to Inputs and then edits its own entry
        /// through Count - 1, so frequency always comes before the bias entries.
        /// </summary>
        protected override void ConvertHeader(Dictionary<string, List<string>> param)
        {
            ConvertFreq(param);
            ConvertBias(param);
            ConvertOutput(param);
        }

        /// <summary>
        /// The frequency becomes a LIST sweep of order 2 whose point count equals the number of
        /// frequency entries. For example, three frequency strings give Number 3 and three parsed
        /// values, in the same order.
        /// </summary>
        private void ConvertFreq(Dictionary<string, List<string>> param)
        {
            string vName = param["Measurement.Secondary.FName"][0];
            int index = FindParameter(param, "Channel.UnitTyp", "CMU");
            this.Mdm.Header.Inputs.Add(new M.MdmInput(vName, M.MdmMode.P));
            // This is the index of the entry that was just added, so the following lines configure
            // that entry and no other input.
            int cur = this.Mdm.Header.Inputs.Count - 1;
            this.Mdm.Header.Inputs[cur].ParamName = "CV_FREQ";
            this.Mdm.Header.Inputs[cur].Unit = param["Channel.Unit"][index];
            this.Mdm.Header.Inputs[cur].Sweep.Type = M.MdmSweepType.LIST;
            this.Mdm.Header.Inputs[cur].Sweep.Order = 2;
            this.Mdm.Header.Inputs[cur].Sweep.Number = param["Measurement.Secondary.Frequency"].Count;

            for (int i = 0; i < param["Measurement.Secondary.Frequency"].Count; ++i)
            {
                this.Mdm.Header.Inputs[cur].Sweep.Values.Add(DoubleParse("Measurement.Secondary.Frequency", param["Measurement.Secondary.Frequency"][i]));
            }
        }

        /// <summary>
        /// When an SMU row exists, it drives the swept bias and the CMU gets only a constant input.
        /// When there is no SMU, the CMU itself is swept. When there is neither, the conversion
        /// throws.
        /// </summary>
        private void ConvertBias(Dictionary<string, List<string>> param)
        {
            // convert to MDM
            int indexSmu = FindParameter(param, "Channel.UnitTyp", "SMU");
            int indexCmu = FindParameter(param, "Channel.UnitTyp", "CMU");
            string vName;
            string unit;

            // check whether SMU or CMU is set
            // prior to CMU, Set SMU of DIV value
            if (indexSmu != -1)
            { 
                vName = param["Channel.VName"][indexSmu];
                unit = param["Channel.Unit"][indexSmu];
            }
            else if (indexCmu != -1)
            {
                vName = param["Channel.VName"][indexCmu];
                unit = param["Channel.Unit"][indexCmu];
            }
            else
            {
                // SMU or CMU does not exist
                throw new NotFoundException( "Channel.UnitTyp", "Channel.UnitTyp", "SMU or CMU");
            }

            // The bias is a voltage input measured from the chosen channel's unit to GROUND, and
            // its sweep settings come from ConvertSweepVar1.
            this.Mdm.Header.Inputs.Add(new M.MdmInput(vName, M.MdmMode.V));
            int cur = this.Mdm.Header.Inputs.Count - 1;
            this.Mdm.Header.Inputs[cur].Node1 = unit;
            this.Mdm.Header.Inputs[cur].Node2 = "GROUND";
            this.Mdm.Header.Inputs[cur].Unit = unit;
            ConvertSweepVar1(param, this.Mdm.Header.Inputs[cur], 0);

            // The second input is added only when both units exist. Its constant value is read at
            // the CMU's row, so the SMU sweep and the CMU bias each keep their own settings.
            if ((indexSmu != -1) && (indexCmu != -1))
            {
                // set CMU rank parameter
                vName = param["Channel.VName"][indexCmu];
                unit = param["Channel.Unit"][indexCmu];
                this.Mdm.Header.Inputs.Add(new M.MdmInput(vName, M.MdmMode.V));
                cur = this.Mdm.Header.Inputs.Count - 1;
                this.Mdm.Header.Inputs[cur].Node1 = unit;
                this.Mdm.Header.Inputs[cur].Node2 = "GROUND";
                this.Mdm.Header.Inputs[cur].Unit = unit;
                ConvertSweepConst(param, this.Mdm.Header.Inputs[cur], indexCmu);
            }
        }

        /// <summary>
        /// All outputs are measured from the CMU unit to GROUND. Cp-G and Cs-Rs add two real
        /// outputs each. G-B and R-X add one complex output, marked as admittance (Y) or impedance
        /// (Z), and ImagName names its imaginary part.
        /// </summary>
        private void ConvertOutput(Dictionary<string, List<string>> param)
        {
            // convert to MDM
            List<M.MdmOutput> output = this.Mdm.Header.Outputs;
            int index = FindParameter(param, "Channel.UnitTyp", "CMU");
            string node1 = param["Channel.Unit"][index];
            string node2 = "GROUND";
            string unit = param["Channel.Unit"][index];

            switch (param["Measurement.ImpedanceMode.Model"][0])
            {
                case "Cp-G": // Capacitance Parallel - Conductance
                    output.Add(new M.MdmOutput(param["Measurement.ImpedanceMode.CName"][0], M.MdmMode.C, node1, node2, unit));
                    output.Add(new M.MdmOutput(param["Measurement.ImpedanceMode.GName"][0], M.MdmMode.G, node1, node2, unit));
                    break;
                case "Cs-Rs": // Capacitance Series - Resistance
                    output.Add(new M.MdmOutput(param["Measurement.ImpedanceMode.CName"][0], M.MdmMode.C, node1, node2, unit));
                    output.Add(new M.MdmOutput(param["Measurement.ImpedanceMode.RName"][0], M.MdmMode.R, node1, node2, unit));
                    break;
                case "G-B": // Conductance-Susceptance
                    output.Add(new M.MdmOutput(param["Measurement.ImpedanceMode.GName"][0], M.MdmMode.X, node1, node2, unit));
                    output[output.Count - 1].YorZ = M.MdmAdmittanceImpedanceType.Y;
                    // When no susceptance name is given, a 20009 warning is logged and "B" is
                    // used, so the conversion carries on.
                    if (param.ContainsKey("Measurement.ImpedanceMode.BName"))
                    {
                        output[output.Count - 1].ImagName = param["Measurement.ImpedanceMode.BName"][0];
                    }
                    else
                    {
                        Logging.AppendWarningText(string.Format("20009: The element: {0} is not found in the search target: {1}.", "Measurement.ImpedanceMode.BName", "Parameter"));
                        Logging.AppendText(string.Format("Using 'B' for {0}.", "Measurement.ImpedanceMode.BName"));
                        output[output.Count - 1].ImagName = "B";
                    }
                    break;
                case "R-X": // Resistance-Reactance
                    output.Add(new M.MdmOutput(param["Measurement.ImpedanceMode.RName"][0], M.MdmMode.X, node1, node2, unit));
                    output[output.Count - 1].YorZ = M.MdmAdmittanceImpedanceType.Z;
                    // This follows the G-B case: a missing reactance name is logged and replaced
                    // by "X".
                    if (param.ContainsKey("Measurement.ImpedanceMode.XName"))
                    {
                        output[output.Count - 1].ImagName = param["Measurement.ImpedanceMode.XName"][0];
                    }
                    else
                    {
                        Logging.AppendWarningText(string.Format("20009: The element: {0} is not found in the search target: {1}.", "Measurement.ImpedanceMode.XName", "Parameter"));
                        Logging.AppendText(string.Format("Using 'X' for {0}.", "Measurement.ImpedanceMode.XName"));
                        output[output.Count - 1].ImagName = "X";
                    }
                    break;
                // Any other model string is rejected, and the exception includes that string.
                default:
                    // Unknown Item
                    throw new UnsupportedImpedanceModeException("Measurement.ImpedanceMode.Model", param["Measurement.ImpedanceMode.Model"][0]);
            }
        }
    }
}
