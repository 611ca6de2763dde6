using System;
using System.Collections.Generic;
using M = Agilent.B1500.MdmFileConversion.Mdm;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    /// <summary>
    /// I/V sweep where several channels may be VAR1; all but one of them are turned into SYNC
    /// inputs.
    /// </summary>
    internal class XtrReaderMultiChannelIVSweep : XtrReader
    {
        public XtrReaderMultiChannelIVSweep(XtrReader reader) : base(reader) { }

        protected override void ConvertHeader(Dictionary<string, List<string>> param)
        {
            ConvertInput(param);
            ConvertSweep(param);
            // Must run after ConvertSweep, because it reads the sweep order, type, start and stop
            // that ConvertSweep sets.
            ConvertVar1ToSync();
            ConvertOutput(param);
        }

        /// <summary>
        /// Inputs with Sweep.Order 1 are the VAR1 channels. With two or more, one becomes the
        /// master and the others follow it as SYNC.
        /// </summary>
        private void ConvertVar1ToSync()
        {
            // collect the indexes of the variable 1 channels
            List<int> var1Indexes = new List<int>();
            for (int i = 0; i < Mdm.Header.Inputs.Count; ++i)
            {
                if (Mdm.Header.Inputs[i].Sweep.Order == 1)
                {
                    var1Indexes.Add(i);
                }
            }

            // No need to synchronize when there are one or less variable 1 channels
            if (var1Indexes.Count <= 1) { return; }
    
            // MODE must be same
            M.MdmMode mode = Mdm.Header.Inputs[var1Indexes[0]].Mode;
            // Every VAR1 channel must share the first one's mode; a mismatch throws
            // NoModeOfVar1IsSameException.
            for (int i = 1; i < var1Indexes.Count; ++i)
            {
                if (mode != Mdm.Header.Inputs[var1Indexes[i]].Mode)
                {
                    // Mode mismatch
                    throw new NoModeOfVar1IsSameException("Channel.Mode");
                }
            }

            // SWEEP TYPE in VAR1 must be linear or log sweep
            for (int i = 0; i < var1Indexes.Count; ++i)
            {
                // Only LIN or LOG sweeps can be expressed as ratio and offset, so any other type
                // throws.
                if ((Mdm.Header.Inputs[var1Indexes[i]].Sweep.Type != M.MdmSweepType.LIN)
                    && (Mdm.Header.Inputs[var1Indexes[i]].Sweep.Type != M.MdmSweepType.LOG))
                {
                    // All VAR1 channels do not have linear/log sweep
                    throw new CouldNotConvertException("20014: Could not convert test setup using multiple log sweep sources.", "Measurement.Primary.Scale");
                }
            }

            // calculates slave rank parameter
            // looking for master channel
            // the moment that start != stop is detected, that VAR1 channel is assumed as master sweep source.
            int masterIndex = 0;
            // The first VAR1 input with start != stop is the master. If all are constant, the
            // master stays at position 0.
            for (int i = 0; i < var1Indexes.Count; ++i)
            {
                // Search for the master input
                if (Mdm.Header.Inputs[var1Indexes[i]].Sweep.Start != Mdm.Header.Inputs[var1Indexes[i]].Sweep.Stop)
                {
                    masterIndex = i;
                    break;
                }
            }

            // calculates ratio and offset of the slave channel's parameters
            for (int i = 0; i < var1Indexes.Count; ++i)
            {
                if (masterIndex != i)
                {
                    // convert sweep type to slave type
                    Mdm.Header.Inputs[var1Indexes[i]].Sweep.Type = M.MdmSweepType.SYNC;
                    double masterStart = Mdm.Header.Inputs[var1Indexes[masterIndex]].Sweep.Start;
                    double masterStop = Mdm.Header.Inputs[var1Indexes[masterIndex]].Sweep.Stop;
                    double slaveStart = Mdm.Header.Inputs[var1Indexes[i]].Sweep.Start;
                    double slaveStop = Mdm.Header.Inputs[var1Indexes[i]].Sweep.Stop;

                    // A constant master would make the ratio divide by zero, so the slave just
                    // holds its start value.
                    if (masterStop == masterStart)
                    {
                        // if master paramter doesn't vary.
                        Mdm.Header.Inputs[var1Indexes[i]].Sweep.Ratio = 0.0;
                        Mdm.Header.Inputs[var1Indexes[i]].Sweep.Offset = slaveStart;
                    }
                    else
                    {
                        // Slave = offset + ratio * master. Example: master 1 to 2, slave 0 to 4
                        // gives ratio 4 and offset 0 - 4 * 1 = -4, so master 2 maps to 4.
                        double ratio = (slaveStop - slaveStart) / (masterStop - masterStart);
                        Mdm.Header.Inputs[var1Indexes[i]].Sweep.Ratio = ratio;
                        Mdm.Header.Inputs[var1Indexes[i]].Sweep.Offset = slaveStart - (ratio * masterStart);
                    }
                    // Each slave keeps a reference to the master input itself, not a copy of its
                    // values.
                    Mdm.Header.Inputs[var1Indexes[i]].Sweep.MasterInput = Mdm.Header.Inputs[var1Indexes[masterIndex]];
                }
            }
        }
    }
}
