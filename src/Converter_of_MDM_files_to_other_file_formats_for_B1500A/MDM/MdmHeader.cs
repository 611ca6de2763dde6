/*
 * Keeps the ordered input and output port lists of one MDM file and answers two kinds of question
 * about them: finding a port by name, and sizing the data blocks. Port Data is a list of DB
 * blocks, each a list of points. GetDbCount() takes the longest outer list across all ports, which
 * sets how many blocks MdmWriter emits. GetDbCount(index) takes the longest inner list within one
 * block, which sets that block's row count. Ports whose Data is null are skipped by both counts.
 */
using System;
using System.Collections.Generic;

namespace Agilent.B1500.MdmFileConversion.Mdm
{
    public class MdmHeader
    {
        private List<MdmInput> inputs;
        private List<MdmOutput> outputs;

        public MdmHeader()
        {
            inputs = new List<MdmInput>();
            outputs = new List<MdmOutput>();
        }

        public List<MdmInput> Inputs
        {
            get { return inputs; }
        }

        public List<MdmOutput> Outputs
        {
            get { return outputs; }
        }

        /// <summary>
        /// Returns the first input whose Name is equal by ordinal string comparison, or null when
        /// none matches; any later duplicate is never reached.
        /// </summary>
        public MdmInput FindInputPort(string name)
        {
            foreach (MdmInput input in inputs)
            {
                if (input.Name == name)
                {
                    return input;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on either the real-part Name or the ImagName, so looking up the imaginary-part
        /// name yields the same output object; the first match in list order wins.
        /// </summary>
        public MdmOutput FindOutputPort(string name)
        {
            foreach (MdmOutput output in outputs)
            {
                if (output.Name == name || output.ImagName == name)
                {
                    return output;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 0 when no port has data. Example: inputs holding 2 blocks and an output holding
        /// 3 blocks give 3.
        /// </summary>
        public int GetDbCount()
        {
            int dbCount = 0;

            foreach (MdmInput input in inputs)
            {
                if (input.Data != null)
                {
                    if (dbCount < input.Data.Count)
                    {
                        dbCount = input.Data.Count;
                    }
                }
            }

            foreach (MdmOutput output in outputs)
            {
                if (output.Data != null)
                {
                    if (dbCount < output.Data.Count)
                    {
                        dbCount = output.Data.Count;
                    }
                }
            }

            return dbCount;
        }

        /// <summary>
        /// A port with fewer than index+1 blocks, or with a null block at index, is ignored rather
        /// than failing, so ragged data yields the longest row count among ports that have this
        /// block. Example: at index 1, output A has 5 points and output B has only one block, so
        /// the result is 5.
        /// </summary>
        public int GetDbCount(int index)
        {
            int dataCount = 0;

            foreach (MdmInput input in inputs)
            {
                if (input.Data != null)
                {
                    if (index < input.Data.Count)
                    {
                        if (input.Data[index] != null)
                        {
                            if (dataCount < input.Data[index].Count)
                            {
                                dataCount = input.Data[index].Count;
                            }
                        }
                    }
                }
            }

            foreach (MdmOutput output in outputs)
            {
                if (output.Data != null)
                {
                    if (index < output.Data.Count)
                    {
                        if (output.Data[index] != null)
                        {
                            if (dataCount < output.Data[index].Count)
                            {
                                dataCount = output.Data[index].Count;
                            }
                        }
                    }
                }
            }
            
            return dataCount;
        }
    }
}
