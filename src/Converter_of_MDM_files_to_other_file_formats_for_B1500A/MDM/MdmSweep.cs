/*
 * Models one input's sweep definition and computes its value at any point index n. GetSweepValue
 * dispatches on Type. LIN and LOG interpolate between Start and Stop, and their DOUBLE forms run
 * the same curve out and back. LIST reads Values, CON returns Value, and SYNC derives its value
 * from a master input's sweep, scaled by Ratio and shifted by Offset. LIN sweeps count points with
 * Number while LOG sweeps use TotalNumber. A SYNC sweep needs MasterInput set before MasterSweep
 * or any value is read.
 */
using System;
using System.Collections.Generic;

namespace Agilent.B1500.MdmFileConversion.Mdm
{
    public enum MdmSweepType
    {
        LIN,
        LIN_DOUBLE,
        LOG,
        LOG_DOUBLE,
        SYNC,
        LIST,
        CON,
        NONE // to indicate the state without any definition.
    }

    public enum MdmSweepScale
    {
        D,
        O
    }

    public class MdmSweep
    {
        private MdmSweepType type;
        /// <summary>
        /// MdmWriter treats order 1 as the per-row column sweep and order 2 as the per-block sweep
        /// written as ICCAP_VAR.
        /// </summary>
        private int order;
        private double start;
        private double stop;
        /// <summary>
        /// Point count for LIN and LIN_DOUBLE; the default of 1 makes linear sweeps return Start.
        /// </summary>
        private int number;
        private double step;
        private MdmSweepScale sweepScale;
        /// <summary>
        /// Point count for LOG and LOG_DOUBLE, and for a SYNC sweep whose master is a log sweep.
        /// </summary>
        private int totalNumber;
        private double ratio;
        private double offset;
        /// <summary>
        /// Used only by SYNC and null until MasterInput is set; MasterSweep and GetSyncValue
        /// dereference it without a check.
        /// </summary>
        private MdmInput masterInput;
        private List<double> values;
        /// <summary>
        /// The constant returned at every index by CON sweeps.
        /// </summary>
        private double val;

        public MdmSweep(MdmSweepType type)
        {
            this.type = type;
            this.order = 0;
            this.start = 0;
            this.stop = 0;
            this.number = 1;
            this.step = 0;
            this.sweepScale = MdmSweepScale.D;
            this.totalNumber = 1;
            this.ratio = 1;
            this.offset = 0;
            this.masterInput = null;
            this.values = new List<double>();
            this.val = 0;
        }

        public MdmSweepType Type
        {
            get { return type; }
            set { type = value; }
        }

        public int Order
        {
            get { return order; }
            set { order = value; }
        }

        public double Start
        {
            get { return start; }
            set { start = value; }
        }

        public double Stop
        {
            get { return stop; }
            set { stop = value; }
        }

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public int TotalNumber
        {
            get { return totalNumber; }
            set { totalNumber = value; }
        }

        /// <summary>
        /// No setter, so it keeps the D set by the constructor.
        /// </summary>
        public MdmSweepScale SweepScale
        {
            get { return sweepScale; }
        }

        public double Step
        {
            get { return step; }
            set { step = value; }
        }

        public double Ratio
        {
            get { return ratio; }
            set { ratio = value; }
        }

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public string MasterSweep
        {
            get { return masterInput.Name; }
        }

        /// <summary>
        /// Write-only; it is the only way to attach the master that a SYNC sweep follows.
        /// </summary>
        public MdmInput MasterInput
        {
            set { masterInput = value; }
        }

        public List<double> Values
        {
            get { return values; }
            set { values = value; }
        }

        public double Value
        {
            get { return val; }
            set { val = value; }
        }

        /// <summary>
        /// Get linear sweep value.
        /// </summary>
        /// <param name="n">n</param>
        /// <returns></returns>
        public double GetLinearSweepValue(int n)
        {
            // Narrower than GetSweepValue: only LIN and LIST are accepted, and any other type
            // throws InternalErrorException. Example for LIN with Start 0, Stop 1, Number 3 and
            // n=1: (1*1 + 0*1)/2 = 0.5.
            switch (type)
            {
                case MdmSweepType.LIN:
                    if (number == 1)
                    {
                        return this.start;
                    }
                    else
                    {
                        return (this.stop * n + this.start * (this.number - n - 1)) / (this.number - 1);
                    }

                case MdmSweepType.LIST:
                    if (n < values.Count)
                    {
                        return values[n];
                    }
                    else
                    {
                        throw new InternalErrorException(string.Format("Unexpected LIST Sweep Count:{0}", n));
                    }

                default:
                    throw new InternalErrorException(string.Format("Unexpected Sweep type: {0}", type));
            }
        }

        /// <summary>
        /// Get sweep value.
        /// </summary>
        /// <param name="n">n</param>
        /// <returns></returns>
        public double GetSweepValue(int n)
        {
            // NONE and any other unlisted type reach default and throw InternalErrorException.
            switch (type)
            {
                case MdmSweepType.LIN:
                    return GetLinearValue(n);

                case MdmSweepType.LIN_DOUBLE:
                    return GetLinearDoubleValue(n);

                case MdmSweepType.LOG:
                    return GetLogValue(n);

                case MdmSweepType.LOG_DOUBLE:
                    return GetLogDoubleValue(n);

                case MdmSweepType.SYNC:
                    return GetSyncValue(n);

                case MdmSweepType.LIST:
                    return GetListValue(n);

                case MdmSweepType.CON:
                    return GetConstValue(n);

                default:
                    throw new InternalErrorException(string.Format("Unexpected Sweep type: {0}", type));
            }
        }

        /// <summary>
        /// Get linear sweep value
        /// </summary>
        /// <param name="n">n</param>
        /// <returns></returns>
        private double GetLinearValue(int n)
        {
            return GetLinearValue(n, this.number);
        }

        /// <summary>
        /// Get linear sweep value
        /// </summary>
        /// <param name="n">n</param>
        /// <param name="number">number of sweep</param>
        /// <returns></returns>
        private double GetLinearValue(int n, int number)
        {
            // A weighted average of start and stop, so index 0 yields Start and index number-1
            // yields Stop; number 1 is handled separately to avoid dividing by zero.
            if (number == 1)
            {
                return this.start;
            }
            else
            {
                return (this.stop * n + this.start * (number - n - 1)) / (number - 1);
            }
        }

        private double GetLinearDoubleValue(int n)
        {
            // The first half counts up over number/2 points and the second half mirrors back down.
            // Example: number 6, Start 0, Stop 2 gives 0,1,2 for n=0..2 and 2,1,0 for n=3..5.
            if (n < this.number / 2)
            {
                return GetLinearValue(n, this.number / 2);
            }
            else
            {
                return GetLinearValue(this.number - 1 - n, this.number / 2);
            }
        }

        private double GetLogValue(double start, double stop, int count, int index)
        {
            // Log spacing needs both ends on the same side of zero; a zero end or a sign change
            // returns double.NaN, which differs from the Mdm.NaN_value placeholder.
            if (start * stop <= 0)
            {
                return double.NaN;
            }
            else
            {
                // Geometric interpolation |start|^(1-t) * |stop|^t, with t = index/EndIndex and
                // the sign of start restored. Example: start 1, stop 100, count 3, index 1 gives
                // 1^0.5 * 100^0.5 = 10. A count of 1 is not special-cased, so the exponent becomes
                // a floating-point 0/0.
                int EndIndex = count - 1;
                return Math.Pow(Math.Abs(start), (EndIndex - index) / (double)EndIndex) * Math.Pow(Math.Abs(stop), index / (double)EndIndex) * Math.Sign(start);
            }
        }

        private double GetLogValue(int n)
        {
            return GetLogValue(this.start, this.stop, this.totalNumber, n);
        }

        private double GetLogDoubleValue(int n)
        {
            // Mirrors like LIN_DOUBLE, but over totalNumber/2 points; totalNumber 6 maps n=0..5 to
            // indices 0,1,2,2,1,0 of a 3-point log curve.
            if (n < this.totalNumber / 2)
            {
                return GetLogValue(this.start, this.stop, this.totalNumber / 2, n);
            }
            else
            {
                return GetLogValue(this.start, this.stop, this.totalNumber / 2, this.totalNumber - 1 - n);
            }

        }

        /// <summary>
        /// When the master is a log sweep, the curve is rebuilt between the master's scaled
        /// endpoints, so the synced values stay geometric even with a nonzero offset. Example:
        /// master LOG from 1 to 100 over 3 points with ratio 2 gives a curve from 2 to 200, and n=1
        /// yields 20.
        /// </summary>
        private double GetSyncValue(int n)
        {
            switch (masterInput.Sweep.Type)
            {
                case MdmSweepType.LOG:
                    {
                        double Start = masterInput.Sweep.Start * this.ratio + this.offset;
                        double Stop = masterInput.Sweep.Stop * this.ratio + this.offset;
                        int Count = masterInput.Sweep.TotalNumber;
                        return GetLogValue(Start, Stop, Count, n);
                    }

                case MdmSweepType.LOG_DOUBLE:
                    {
                        double Start = masterInput.Sweep.Start * this.ratio + this.offset;
                        double Stop = masterInput.Sweep.Stop * this.ratio + this.offset;
                        int Count = masterInput.Sweep.TotalNumber;
                        if (n < Count / 2)
                        {
                            return GetLogValue(Start, Stop, Count / 2, n);
                        }
                        else
                        {
                            return GetLogValue(Start, Stop, Count / 2, Count - 1 - n);
                        }
                    }

                default:
                    // Other masters are evaluated point by point through their own GetSweepValue
                    // and then scaled, so a chain of SYNC sweeps resolves in turn. Example: a
                    // master value of 2 with ratio -1 and offset 0.5 gives -1.5.
                    return masterInput.Sweep.GetSweepValue(n) * this.ratio + this.offset;
            }
        }

        /// <summary>
        /// An index past the end throws, unlike MdmPort.GetValue, which falls back to a
        /// placeholder.
        /// </summary>
        private double GetListValue(int n)
        {
            if (n < values.Count)
            {
                return values[n];
            }
            else
            {
                throw new InternalErrorException(string.Format("Unexpected LIST Sweep Count:{0}", n));
            }
        }

        /// <summary>
        /// n is ignored, so every point gets the same value.
        /// </summary>
        private double GetConstValue(int n)
        {
            return this.val;
        }
    }
}
