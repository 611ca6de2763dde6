/*
 * Serializes an Mdm model into the text MDM layout. The header lists each input with its sweep and
 * each output that has data, and is followed by one BEGIN_DB to END_DB block per data block. Write
 * opens the file, runs WriteHeader and then WriteDataList, and wraps any failure in
 * MdmWriterException, including InternalErrorException raised for unsupported modes or sweep
 * types. Inside each block, inputs with a CON sweep or order 2 become ICCAP_VAR lines, and order-1
 * non-CON inputs become leading columns recomputed from their sweeps. Outputs follow with measured
 * values, R and X outputs taking both a real and an imaginary column. Numbers are formatted with
 * InvariantCulture so the output does not depend on machine locale.
 */
using System;
using System.IO;
using System.Globalization;

namespace Agilent.B1500.MdmFileConversion.Mdm
{
    public class MdmWriterException : Common.CommonException
    {
        public MdmWriterException(Exception inner)
            : base("10003: Writing MDM file was aborted.", inner)
        {
        }
    }

    /// <summary>
    /// Write Mdm class to mdm file
    /// </summary>
    public class MdmWriter
    {
        /// <summary>
        /// Only read during Write; the model is not modified.
        /// </summary>
        private Mdm mdm;

        public MdmWriter(Mdm mdm)
        {
            if (mdm == null)
            {
                throw new ArgumentNullException();
            }

            this.mdm = mdm;
        }

        /// <summary>
        /// Write Mdm class to mdm file
        /// </summary>
        /// <param name="mdmFile">mdm file path</param>
        public void Write(string mdmFile)
        {
            // StreamWriter(string) overwrites any existing file. A failure partway leaves the
            // partly written file behind; the using block closes it before the exception is
            // wrapped.
            try
            {
                using (StreamWriter sw = new StreamWriter(mdmFile))
                {
                    WriteHeader(sw);
                    WriteDataList(sw);
                }
            }
            catch (Exception e)
            {
                throw new MdmWriterException(e);
            }
        }

        /// <summary>
        /// Write mdm file header
        /// </summary>
        /// <param name="sw">stream writer</param>
        private void WriteHeader(StreamWriter sw)
        {
            sw.WriteLine(Mdm.VERSION);
            sw.WriteLine(Mdm.BEGIN_HEADER);

            WriteIccapInputs(sw);
            WriteIccapOutputs(sw);

            sw.WriteLine(Mdm.END_HEADER);
        }

        /// <summary>
        /// Write ICCAP_INPUTS
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        private void WriteIccapInputs(StreamWriter sw)
        {
            // Each input line holds the name, the mode and mode-specific fields, then the sweep
            // fields on the same line, then a newline.
            sw.WriteLine(string.Format(" {0}", Mdm.ICCAP_INPUTS));

            foreach (MdmInput input in mdm.Header.Inputs)
            {
                switch (input.Mode)
                {
                    case MdmMode.V:
                    case MdmMode.I:
                        sw.Write("  {0} {1} {2} {3} {4} {5} ",
                        input.Name,
                        input.Mode,
                        input.Node1,
                        input.Node2,
                        input.Unit,
                        ToString(input.Compliance));
                        break;

                    // P inputs write ParamName in place of the nodes and have no compliance field.
                    case MdmMode.P:
                        sw.Write("  {0} {1} {2} {3} ",
                        input.Name,
                        input.Mode,
                        input.ParamName,
                        input.Unit);
                        break;

                    // Any other mode (C, G, R or X) aborts the whole write.
                    default:
                        throw new InternalErrorException(string.Format("Unknown MdmMode '{0}'", input.Mode.ToString()));
                }

                WriteSweep(sw, input.Sweep);

                sw.WriteLine();
            }
        }

        /// <summary>
        /// Write ICCAP_OUTPUTS
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        private void WriteIccapOutputs(StreamWriter sw)
        {
            sw.WriteLine(string.Format(" {0}", Mdm.ICCAP_OUTPUTS));

            foreach (MdmOutput output in mdm.Header.Outputs)
            {
                // Outputs without data are left out here, as WriteData also skips them, so header
                // entries and data columns stay aligned.
                if (output.Data != null)
                {
                    // Only mode X adds the Y/Z field, placed between the nodes and the unit.
                    if (output.Mode == MdmMode.X)
                    {
                        sw.WriteLine("  {0} {1} {2} {3} {4} {5} {6}",
                        output.Name,
                        output.Mode,
                        output.Node1,
                        output.Node2,
                        output.YorZ,
                        output.Unit,
                        output.OutputType);
                    }
                    else
                    {
                        sw.WriteLine("  {0} {1} {2} {3} {4} {5}",
                        output.Name,
                        output.Mode,
                        output.Node1,
                        output.Node2,
                        output.Unit,
                        output.OutputType);
                    }
                }
            }
        }

        /// <summary>
        /// Write sweep definition
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="sweep">Mdm sweep class</param>
        private void WriteSweep(StreamWriter sw, MdmSweep sweep)
        {
            // Each case writes a fixed field order after the type keyword; NONE reaches default
            // and aborts, so every input needs a real sweep assigned.
            switch (sweep.Type)
            {
                case MdmSweepType.LIN:
                case MdmSweepType.LIN_DOUBLE:
                    sw.Write("{0} {1} {2} {3} {4} {5}",
                        sweep.Type,
                        ToString(sweep.Order),
                        ToString(sweep.Start),
                        ToString(sweep.Stop),
                        ToString(sweep.Number),
                        ToString(sweep.Step));
                    break;

                case MdmSweepType.LOG:
                case MdmSweepType.LOG_DOUBLE:
                    sw.Write("{0} {1} {2} {3} {4} {5} {6}",
                        sweep.Type,
                        ToString(sweep.Order),
                        ToString(sweep.Start),
                        ToString(sweep.Stop),
                        ToString(sweep.Number),
                        sweep.SweepScale,
                        ToString(sweep.TotalNumber));
                    break;

                // Reading MasterSweep requires MasterInput to be set.
                case MdmSweepType.SYNC:
                    sw.Write("{0} {1} {2} {3}",
                        sweep.Type,
                        ToString(sweep.Ratio),
                        ToString(sweep.Offset),
                        sweep.MasterSweep);
                    break;

                // Writes the order and the count, then each value preceded by a space. Example:
                // order 1 with values 1, 2, 3 produces "LIST 1 3  1 2 3".
                case MdmSweepType.LIST:
                    sw.Write("{0} {1} {2} ",
                        sweep.Type,
                        ToString(sweep.Order),
                        ToString(sweep.Values.Count));
 
                    for (int i = 0; i < sweep.Values.Count; i++)
                    {
                        sw.Write(" {0}", ToString(sweep.Values[i]));
                    }
                    break;

                case MdmSweepType.CON:
                    sw.Write("{0} {1}",
                        sweep.Type,
                        ToString(sweep.Value));
                    break;

                default:
                    throw new InternalErrorException(string.Format("Unknown MdmSweepType '{0}'", sweep.Type.ToString()));
            }
        }

        /// <summary>
        /// Write Mdm class to mdm file where DB is defined
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        private void WriteDataList(StreamWriter sw)
        {
            // The longest outer data list among all ports; if no port has data, only the header is
            // written.
            int dbCount = mdm.Header.GetDbCount();

            for (int db = 0; db < dbCount; db++)
            {
                WriteData(sw, db);
            }
        }

        /// <summary>
        /// Write Mdm class to mdm file
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        private void WriteData(StreamWriter sw, int index)
        {
            // Every cell is left-aligned and padded to 16 characters; the format string becomes "
            // {0,-16}".
            int columnWidth = 16;
            string format = string.Format(" {{0,-{0}}}", columnWidth);

            sw.WriteLine(Mdm.BEGIN_DB);

            // Order-2 sweeps are evaluated at the block index, so block k carries the outer
            // sweep's k-th value; GetLinearSweepValue allows only LIN or LIST here and throws
            // otherwise.
            foreach (MdmInput input in mdm.Header.Inputs)
            {
                if (input.Sweep.Type == MdmSweepType.CON)
                {
                    sw.WriteLine(" {0} {1} {2}", Mdm.ICCAP_VAR, input.Name, ToString(input.Sweep.Value));
                }
                else
                {
                    if (input.Sweep.Order == 2)
                    {
                        sw.WriteLine(" {0} {1} {2}", Mdm.ICCAP_VAR, input.Name, ToString(input.Sweep.GetLinearSweepValue(index)));
                    }
                }
            }

            // The column title line starts with "#", followed by sweep input names and then output
            // names.
            sw.Write(" #");

            foreach (MdmInput input in mdm.Header.Inputs)
            {
                // Uses the same filter as the data rows below, so titles and values line up.
                if ((input.Sweep.Order == 1) && (input.Sweep.Type != MdmSweepType.CON))
                {
                    sw.Write(format, input.Name);
                }
            }

            foreach (MdmOutput output in mdm.Header.Outputs)
            {
                if (output.Data != null)
                {
                    switch (output.Mode)
                    {
                        // R and X outputs get separate real and imaginary column titles, matching
                        // the two values written per row.
                        case MdmMode.R:
                        case MdmMode.X:
                            sw.Write(format, "R:" + output.Name + "(1,1)");
                            sw.Write(format, "I:" + output.Name + "(1,1)");
                            break;
                        default:
                            sw.Write(format, output.Name);
                            break;
                    }
                }
            }
            sw.WriteLine();

            {
                // The longest inner list among ports for this block; shorter outputs fill their
                // missing rows with Mdm.NaN_value.
                int dataCount = mdm.Header.GetDbCount(index);

                for (int d = 0; d < dataCount; d++)
                {
                    sw.Write("  ");
                    foreach (MdmInput input in mdm.Header.Inputs)
                    {
                        if ((input.Sweep.Order == 1) && (input.Sweep.Type != MdmSweepType.CON))
                        {
                            // Sweep cells are computed from the sweep definition at row d, not
                            // read from stored data. They are printed to five significant digits,
                            // so 0.123456 becomes 0.12346, while outputs keep full precision.
                            sw.Write(format, input.Sweep.GetSweepValue(d).ToString("G5", CultureInfo.InvariantCulture));
                        }
                    }

                    foreach (MdmOutput output in mdm.Header.Outputs)
                    {
                        if (output.Data != null)
                        {
                            // Reads block index, row d; a missing entry prints the placeholder
                            // value.
                            sw.Write(format, ToString(output.GetValue(index, d)));

                            switch (output.Mode)
                            {
                                case MdmMode.R:
                                case MdmMode.X:
                                    sw.Write(format, ToString(output.GetImagValue(index, d)));
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                    sw.WriteLine();
                }
                sw.WriteLine(Mdm.END_DB);
            }
        }

        /// <summary>
        /// Convert int to string
        /// </summary>
        /// <param name="value">int value</param>
        /// <returns>string</returns>
        private string ToString(int value)
        {
            // InvariantCulture keeps digits free of locale-specific formatting.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert double to string
        /// </summary>
        /// <param name="value">double value</param>
        /// <returns>string</returns>
        private string ToString(double value)
        {
            // InvariantCulture always uses "." as the decimal separator, so space-separated fields
            // parse the same whatever the system locale.
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
