/*
 * Reads an XML test-result file with a forward-only XmlTextReader and turns each TestData element
 * into an Mdm object, one per successful call of ReadTestDataList. Nested readers go down
 * TestDataSet, TestDataList, TestData, then TestSetup and MeasurementData. Each reader consumes
 * nodes up to its own end tag, which leaves the shared reader where its caller expects it.
 * Parameters from the PrimitiveTest's TestParameterList go into a name-to-indexed-values
 * dictionary, and a reader picked by the test name builds inputs, outputs and sweeps from them
 * through the protected Convert helpers. Data vectors are then attached to the matching ports, and
 * every node read passes through ReadXml, which honours a Cancel call made from another thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Agilent.B1500.MdmFileConversion.Common;
using Agilent.B1500.MdmFileConversion.Mdm;

namespace Agilent.B1500.MdmFileConversion.XtrReader
{
    /// <summary>
    /// Holds the parse position, the Mdm under construction and the parameter table for one file;
    /// the instances made in GetXtrReader share all three with this one.
    /// </summary>
    public class XtrReader : IDisposable
    {
        /// <summary>
        /// Appended to an input's name when a new output port takes over that name, so the two
        /// ports stay distinct in the header.
        /// </summary>
        const string settingSuffix = "_setting";

        /// <summary>
        /// Replaced with a new Mdm at the start of each TestData, so it holds only the most
        /// recently converted one.
        /// </summary>
        Mdm.Mdm mdm;
        string xtrFile;
        /// <summary>
        /// Taken from the PrimitiveTest Name attribute and reset for each TestData; GetXtrReader
        /// switches on it.
        /// </summary>
        string primitiveTestName;
        XmlTextReader xr;
        /// <summary>
        /// Filled by the last TestParameterList read; each list is indexed by the Parameter Index
        /// attribute, with gaps filled by empty strings.
        /// </summary>
        Dictionary<string, List<string>> parameters;
        /// <summary>
        /// Set by Cancel and consumed by ReadXml, both under a lock on this instance.
        /// </summary>
        bool canceled;
        ILogging logging;
        IOption option;

        /// <summary>
        /// The file and logging must not be null. The option object is stored as given and is read
        /// later by DoesOutputMake.
        /// </summary>
        public XtrReader(string xtrFile, ILogging logging, IOption option)
        {
            if (xtrFile == null)
            {
                throw new ArgumentNullException();
            }
            if (logging == null)
            {
                throw new ArgumentNullException();
            }
            mdm = null;
            this.xtrFile = xtrFile;
            primitiveTestName = string.Empty;
            parameters = null;
            canceled = false;
            this.logging = logging;
            this.option = option;
            // Any failure while the reader is created is wrapped in XtrReaderException, so callers
            // catch one exception type for file problems.
            try
            {
                xr = new XmlTextReader(xtrFile);
            }
            catch (Exception e)
            {
                throw new XtrReaderException(e);
            }
        }

        protected ILogging Logging
        {
            get { return logging; }
        }

        /// <summary>
        /// Copies references rather than duplicating them. The new reader writes into the same Mdm,
        /// reads from the same XML position and uses the same parameter dictionary, so
        /// ConvertHeader on it fills this reader's Mdm.
        /// </summary>
        public XtrReader(XtrReader x)
        {
            this.mdm = x.mdm;
            this.xtrFile = x.xtrFile;
            this.primitiveTestName = x.primitiveTestName;
            this.xr = x.xr;
            this.parameters = x.parameters;
            this.canceled = x.canceled;
            this.logging = x.logging;
        }

        /// <summary>
        /// Closes the file and clears the reader so a second call does nothing. No read method may
        /// run afterwards, because ReadXml uses xr.
        /// </summary>
        public void Dispose()
        {
            if (xr != null)
            {
                xr.Close();
                xr = null;
            }
        }

        /// <summary>
        /// Safe to call from another thread while a read is running. The next ReadXml call sees the
        /// flag, clears it and throws CanceledException.
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                canceled = true;
            }
        }

        public Mdm.Mdm Mdm
        {
            get
            {
                return mdm;
            }
        }

        /// <summary>
        /// Scans the whole document for TestDataSet elements. ReadTestDataList returns after one
        /// TestData, so through this path Mdm ends up holding the last TestData converted.
        /// </summary>
        public void Read()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element && xr.Name == "TestDataSet")
                {
                    ReadTestDataSet();
                }
            }
        }

        /// <summary>
        /// Returns at the TestDataSet end tag. Nodes between TestDataList elements, including any
        /// left after ReadTestDataList returns, are read past without action.
        /// </summary>
        public void ReadTestDataSet()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element && xr.Name == "TestDataList")
                {
                    ReadTestDataList();
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "TestDataSet")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Converts the next TestData and returns true, leaving the reader just after its end tag,
        /// so repeated calls walk the list one entry at a time. It returns false at the
        /// TestDataList end tag or at the end of the document. XmlException becomes
        /// InvalidXmlException carrying the file name, and any other exception type is wrapped in
        /// XtrReaderException.
        /// </summary>
        public bool ReadTestDataList()
        {
            try
            {
                while (ReadXml())
                {
                    if (xr.NodeType == XmlNodeType.Element && xr.Name == "TestData")
                    {
                        // Fresh state per TestData, so ports and the test name from the previous
                        // one do not carry over.
                        mdm = new Mdm.Mdm();
                        primitiveTestName = string.Empty;
                        ReadTestData();
                        // Check and Rename run only after the data vectors are attached. Check
                        // looks at input.Data, and Rename strips the colons that the suffix tests
                        // in DoesOutputMake depend on.
                        Check();
                        Rename();
                        return true;
                    }
                    else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "TestDataList")
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (XtrFormatException e)
            {
                throw new XtrFormatException(e);
            }
            catch (XmlException e)
            {
                throw new XtrReaderException(new InvalidXmlException(xtrFile, e));
            }
            catch (Exception e)
            {
                throw new XtrReaderException(e);
            }
        }

        /// <summary>
        /// TestSetup has to come before MeasurementData. GetDataVector looks up ports by name, and
        /// those ports exist only after ConvertHeader has run.
        /// </summary>
        public void ReadTestData()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "TestSetup")
                    {
                        ReadTestSetup();
                        // The converter is chosen only once the whole TestSetup has been read,
                        // because it needs both primitiveTestName and parameters.
                        XtrReader x = GetXtrReader();
                        x.ConvertHeader(parameters);
                    }
                    else if (xr.Name == "MeasurementData")
                    {
                        ReadMeasureData();
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "TestData")
                {
                    return;
                }
            }
        }

        public void ReadTestSetup()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "Title")
                    {
                        ReadTitle();
                        // The name is empty if the Title element had no text node.
                        logging.AppendText(String.Format("Converting '{0}' ...", mdm.Name));
                    }
                    else if (xr.Name == "PrimitiveTest")
                    {
                        ReadPrimitiveTest();
                    }
                    else if (xr.Name == "ApplicationTest")
                    {
                        ReadApplicationTest();
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "TestSetup")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// If several text nodes appear before the end tag, the last one wins.
        /// </summary>
        public void ReadTitle()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Text)
                {
                    mdm.Name = xr.Value;
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "Title")
                {
                    return;
                }
            }
        }

        public void ReadPrimitiveTest()
        {
            // A missing Name attribute gives an empty string, which GetXtrReader later rejects as
            // an unsupported test.
            primitiveTestName = GetAttribute("Name");
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "TestParameterList")
                    {
                        parameters = ReadParameterList();
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "PrimitiveTest")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reads past the whole element and then always throws, so a TestSetup containing an
        /// ApplicationTest cannot be converted. The exception carries the test's Name attribute.
        /// </summary>
        public void ReadApplicationTest()
        {
            string name = GetAttribute("Name");
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "ApplicationTest")
                {
                    break;
                }
            }
            throw new UnsupportedApplicationTestException("ApplicationTest", name);
        }

        /// <summary>
        /// Returns a new dictionary each time, so a second TestParameterList replaces the first one
        /// rather than merging with it.
        /// </summary>
        public Dictionary<string, List<string>> ReadParameterList()
        {
            Dictionary<string, List<string>> param = new Dictionary<string, List<string>>();
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "Parameter")
                    {
                        ReadParameter(param);
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "TestParameterList")
                {
                    break;
                }
            }
            return param;
        }

        /// <summary>
        /// Example: Name="Channel.Mode", Index="2" and value "V" on an empty list give ["", "",
        /// "V"]. A repeated index overwrites the earlier value. A missing Index attribute is an
        /// empty string, so IntParse throws InvalidIntTextException, and a negative index throws
        /// from the list indexer.
        /// </summary>
        public void ReadParameter(Dictionary<string, List<string>> param)
        {
            string name = GetAttribute("Name");
            // Both attributes must be read here, before GetParameterValue moves the reader off the
            // Parameter element.
            int index = IntParse("Index", GetAttribute("Index"));
            string value = GetParameterValue();
            List<string> list;
            if (!param.TryGetValue(name, out list))
            {
                list = new List<string>();
                param[name] = list;
            }
            while (list.Count <= index)
            {
                list.Add(string.Empty);
            }
            list[index] = value;
        }

        /// <summary>
        /// An empty Parameter element yields an empty string. With several text nodes only the last
        /// is kept.
        /// </summary>
        public string GetParameterValue()
        {
            string text = string.Empty;
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Text)
                {
                    text = xr.Value;
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "Parameter")
                {
                    break;
                }
            }
            return text;
        }

        /// <summary>
        /// Any other test name throws, with the name in the exception.
        /// </summary>
        XtrReader GetXtrReader()
        {
            switch (primitiveTestName)
            {
                case "I/V Sweep":
                    return new XtrReaderIVSweep(this);
                case "Multi Channel I/V Sweep":
                    return new XtrReaderMultiChannelIVSweep(this);
                case "C-V Sweep":
                    return new XtrReaderCVSweep(this);
            }
            throw new UnsupportedPrimitiveTestException("PrimitiveTest", primitiveTestName);
        }

        /// <summary>
        /// Does nothing here; the readers created in GetXtrReader supply the header conversion by
        /// calling the helpers below.
        /// </summary>
        protected virtual void ConvertHeader(Dictionary<string, List<string>> param)
        {
        }

        /// <summary>
        /// Adds one input per Channel.Mode entry, in channel order, so Inputs[i] belongs to channel
        /// i; ConvertSweep and the compliance loop below rely on that. Every key used here must
        /// exist, or the dictionary indexer throws. Every list must be at least as long as
        /// Channel.Mode, or the list indexer throws.
        /// </summary>
        protected void ConvertInput(Dictionary<string, List<string>> param)
        {
            int i;
            for (i = 0; i < param["Channel.Mode"].Count; ++i)
            {
                string node1 = param["Channel.Unit"][i];
                string node2 = "GROUND";
                string unit = param["Channel.Unit"][i];
                // A current-forcing channel is named by its IName and a voltage-forcing one by its
                // VName. COMMON is recorded as a V input.
                switch (param["Channel.Mode"][i])
                {
                    case "I":
                    case "IPULSE":
                        mdm.Header.Inputs.Add(new MdmInput(param["Channel.IName"][i], MdmMode.I, node1, node2, unit));
                        break;
                    case "V":
                    case "VPULSE":
                        mdm.Header.Inputs.Add(new MdmInput(param["Channel.VName"][i], MdmMode.V, node1, node2, unit));
                        break;
                    case "COMMON":
                        mdm.Header.Inputs.Add(new MdmInput(param["Channel.VName"][i], MdmMode.V, node1, node2, unit));
                        break;

                    default:
                        throw new UnknownParameterException("Channel.Mode", param["Channel.Mode"][i]);
                }
                // Only a warning: the channel has already been added and conversion goes on.
                if (unit == "GNDU:GND")
                {
                    logging.AppendWarningText(String.Format("20012: Invalid Unit: {0}. IC-CAP does not support this Unit.", unit));
                }
            }
            // Compliances apply to inputs by position starting at zero, so more entries than
            // inputs throws. A sweep helper that runs later can overwrite these values with its
            // own compliance.
            for (i = 0; i < param["Measurement.Bias.Compliance"].Count; ++i)
            {
                mdm.Header.Inputs[i].Compliance = DoubleParse("Measurement.Bias.Compliance", param["Measurement.Bias.Compliance"][i]);
            }
        }

        /// <summary>
        /// ConvertInput must run first so that Inputs[i] exists for each channel. Each VAR1 channel
        /// takes the next Primary entry through indexForSync: the first VAR1 uses index 0 and the
        /// second uses index 1. CONST channels instead use their channel index into
        /// Measurement.Bias.Source.
        /// </summary>
        protected void ConvertSweep(Dictionary<string, List<string>> param)
        {
            int indexForSync = 0;
            int indexForSyncP = 0;
            int indexForVar2 = 0;
            for (int i = 0; i < param["Channel.Func"].Count; i++)
            {
                switch (param["Channel.Func"][i])
                {
                    case "VAR1":
                        ConvertSweepVar1(param, mdm.Header.Inputs[i], indexForSync);
                        indexForSync++;
                        break;
                    // The master is found by name among all inputs, so the VAR1 channel may appear
                    // before or after this one.
                    case "VAR1'":
                        ConvertSweepVar1dash(param, mdm.Header.Inputs[i]);
                        indexForSyncP++;
                        break;
                    case "VAR2":
                        // Only one VAR2 channel is allowed; a second one throws
                        // NumberExceededException with the limit 1.
                        if (indexForVar2 > 0)
                        {
                            throw new NumberExceededException("Channel.Func", "VAR2", 1);
                        }
                        ConvertSweepVar2(param, mdm.Header.Inputs[i], indexForVar2);
                        indexForVar2++;
                        break;
                    case "CONST":
                        ConvertSweepConst(param, mdm.Header.Inputs[i], i);
                        break;
                    default:
                        throw new UnknownParameterException("Channel.Func", param["Channel.Func"][i]);
                }
            }
        }

        /// <summary>
        /// Locus and Scale are taken from entry 0 and shared by all VAR1 channels, while Start,
        /// Stop and Compliance come from this channel's own index.
        /// </summary>
        protected void ConvertSweepVar1(Dictionary<string, List<string>> param, MdmInput input, int index)
        {
            MdmSweep sweep = input.Sweep;
            sweep.Order = 1;
            sweep.Type = GetSweepType(param);
            sweep.Start = DoubleParse("Measurement.Primary.Start", param["Measurement.Primary.Start"][index]);
            sweep.Stop = DoubleParse("Measurement.Primary.Stop", param["Measurement.Primary.Stop"][index]);
            if (param.ContainsKey("Measurement.Primary.Compliance"))
            {
                input.Compliance = DoubleParse("Measurement.Primary.Compliance", param["Measurement.Primary.Compliance"][index]);
            }

            if (sweep.Type == MdmSweepType.LIN
                || sweep.Type == MdmSweepType.LIN_DOUBLE)
            {
                // Step takes priority over Count. Example: start 0, stop 1, step 0.1 gives Number
                // 11. Alternatively, count 11 gives step (1-0)/10 = 0.1.
                if (param.ContainsKey("Measurement.Primary.Step"))
                {
                    sweep.Step = DoubleParse("Measurement.Primary.Step", param["Measurement.Primary.Step"][index]);
                    sweep.Number = CalLinearSweepNumber(sweep.Start, sweep.Stop, sweep.Step);
                }
                else if (param.ContainsKey("Measurement.Primary.Count"))
                {
                    sweep.Number = GetSweepCount(param);
                    sweep.Step = CalLinearSweepStep(sweep.Start, sweep.Stop, sweep.Number);
                }
                else
                {
                    String name = String.Format("{0} or {1}", "Measurement.Primary.Step", "Measurement.Primary.Count");
                    throw new NotFoundException(name, name, String.Format("VAR1:{0}", input.Name));
                }
                // A double sweep runs out and back, so Number doubles, for example 11 becomes 22.
                if (sweep.Type == MdmSweepType.LIN_DOUBLE)
                {
                    sweep.Number *= 2;
                }
            }
            else if (sweep.Type == MdmSweepType.LOG
                     || sweep.Type == MdmSweepType.LOG_DOUBLE)
            {
                // Number becomes points per decade and TotalNumber is computed from it. Stop is
                // then moved onto that grid. Example: start 1e-3, stop 0.5 at LOG10 gives 2.699
                // decades × 10 = 26.99, rounded up to 27, plus 1 = 28 points. The new stop is 1e-3
                // × 10^2.7 ≈ 0.501, a relative change of about 0.0024, so the warning is logged.
                sweep.Number = ConvertSweepLog(GetSweepScale(param));
                sweep.TotalNumber = CalculateLogSweepTotalNumber(sweep.Start, sweep.Stop, sweep.Number);
                double newStop = CalculateLogSweepStop(sweep.Start, sweep.Number, sweep.TotalNumber);
                // Stop cannot be zero here, because CalculateLogSweepTotalNumber has already
                // thrown for a zero stop.
                if (Math.Abs((newStop - sweep.Stop) / sweep.Stop) > 1e-06)
                {
                    logging.AppendWarningText(String.Format("20013: Log sweep stop value {0} was adjusted automatically.", input.Name));
                }
                sweep.Stop = newStop;
                // Only TotalNumber doubles for a double log sweep; points per decade stay the
                // same.
                if (sweep.Type == MdmSweepType.LOG_DOUBLE)
                {
                    sweep.TotalNumber *= 2;
                }
            }
        }

        /// <summary>
        /// Ratio, Offset and Compliance always come from entry 0, so all VAR1' channels share them.
        /// The master is the first VAR1 channel's input.
        /// </summary>
        void ConvertSweepVar1dash(Dictionary<string, List<string>> param, MdmInput input)
        {
            MdmSweep sweep = input.Sweep;
            sweep.Order = 1;
            sweep.Type = MdmSweepType.SYNC;
            sweep.Ratio = DoubleParse("Measurement.Synchronous.Ratio", param["Measurement.Synchronous.Ratio"][0]);
            sweep.Offset = DoubleParse("Measurement.Synchronous.Offset", param["Measurement.Synchronous.Offset"][0]);
            string masterName = GetMasterSweep(param);
            MdmInput master = mdm.Header.FindInputPort(masterName);
            if (master == null)
            {
                throw new Mdm.InternalErrorException(String.Format("Not found master sweep of sync:{0}", masterName));
            }
            sweep.MasterInput = master;
            if (param.ContainsKey("Measurement.Synchronous.Compliance"))
            {
                input.Compliance = DoubleParse("Measurement.Synchronous.Compliance", param["Measurement.Synchronous.Compliance"][0]);
            }
        }

        /// <summary>
        /// The index is always 0, since ConvertSweep allows only one VAR2. Stop is derived: start
        /// 0, step 0.5 and count 5 give 2.0.
        /// </summary>
        void ConvertSweepVar2(Dictionary<string, List<string>> param, MdmInput input, int index)
        {
            MdmSweep sweep = input.Sweep;
            sweep.Order = 2;
            sweep.Type = MdmSweepType.LIN;
            sweep.Start = DoubleParse("Measurement.Secondary.Start", param["Measurement.Secondary.Start"][index]);
            sweep.Step = DoubleParse("Measurement.Secondary.Step", param["Measurement.Secondary.Step"][index]);
            sweep.Number = IntParse("Measurement.Secondary.Count", param["Measurement.Secondary.Count"][index]);
            sweep.Stop = CalLinearSweepStop(sweep.Start, sweep.Step, sweep.Number);
            if (param.ContainsKey("Measurement.Secondary.Compliance"))
            {
                input.Compliance = DoubleParse("Measurement.Secondary.Compliance", param["Measurement.Secondary.Compliance"][index]);
            }
        }

        /// <summary>
        /// The index is the channel number, so Measurement.Bias.Source needs an entry for every
        /// channel up to this one. Order is left unchanged.
        /// </summary>
        protected void ConvertSweepConst(Dictionary<string, List<string>> param, MdmInput input, int index)
        {
            MdmSweep sweep = input.Sweep;
            sweep.Type = MdmSweepType.CON;
            sweep.Value = DoubleParse("Measurement.Bias.Source", param["Measurement.Bias.Source"][index]);
        }

        protected void ConvertOutput(Dictionary<string, List<string>> param)
        {
            for (int i = 0; i < param["Channel.Mode"].Count; ++i)
            {
                string node1 = param["Channel.Unit"][i];
                string node2 = "GROUND";
                string unit = param["Channel.Unit"][i];
                switch (param["Channel.Mode"][i])
                {
                    case "I":
                    case "IPULSE":
                        mdm.Header.Outputs.Add(new MdmOutput(param["Channel.VName"][i], MdmMode.V, node1, node2, unit));
                        break;
                    case "V":
                    case "VPULSE":
                        mdm.Header.Outputs.Add(new MdmOutput(param["Channel.IName"][i], MdmMode.I, node1, node2, unit));
                        break;
                    case "COMMON":
                        break;

                    default:
                        throw new UnknownParameterException("Channel.Mode", param["Channel.Mode"][i]);
                }
            }
        }

        /// <summary>
        /// Returns the first exactly matching position, or -1 if none matches. A missing key throws
        /// from the dictionary indexer.
        /// </summary>
        protected int FindParameter(Dictionary<string, List<string>> param, string name, string val)
        {
            for (int i = 0; i < param[name].Count; ++i)
            {
                if (param[name][i] == val)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// MetaData and AnalysisSetup are read to their end tags and discarded, so their child
        /// elements are never mistaken for data.
        /// </summary>
        void ReadMeasureData()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "MetaData")
                    {
                        ReadMetaData();
                    }
                    else if (xr.Name == "AnalysisSetup")
                    {
                        ReadAnalysisSetup();
                    }
                    else if (xr.Name == "DataVectorSet")
                    {
                        ReadDataVectorSet();
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "MeasurementData")
                {
                    return;
                }
            }
        }

        void ReadMetaData()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "MetaData")
                {
                    return;
                }
            }
        }

        void ReadAnalysisSetup()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "AnalysisSetup")
                {
                    return;
                }
            }
        }

        void ReadDataVectorSet()
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "DataVector")
                    {
                        GetDataVector();
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "DataVectorSet")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The attributes are read before the child nodes, while the reader is still on the
        /// DataVector element. The data gets dim2 rows, and GetDataList fills row n/dim1 for the
        /// n-th Data element. Example: with dim1 3 and dim2 2, Data 0–2 go to row 0 and Data 3–5 go
        /// to row 1. More than dim1×dim2 Data elements index past the rows and throw, and dim1 of 0
        /// divides by zero.
        /// </summary>
        void GetDataVector()
        {
            string varName = GetAttribute("Name");
            int dim1 = IntParse("Dimension1", GetAttribute("Dimension1"));
            int dim2 = IntParse("Dimension2", GetAttribute("Dimension2"));
            GetAttribute("PhysicalUnit");
            List<List<double>> data = new List<List<double>>();
            for (int i = 0; i < dim2; ++i)
            {
                data.Add(new List<double>());
            }
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "DataList")
                    {
                        GetDataList(data, dim1);
                        // The vector's name is matched against the inputs first; matched inputs in
                        // P mode receive nothing.
                        MdmInput input = mdm.Header.FindInputPort(varName);
                        if (input != null)
                        {
                            if (input.Mode != MdmMode.P)
                            {
                                // The new output takes the input's original name and shares the
                                // same data list. The input is renamed with the suffix, so an
                                // input "Vd" becomes "Vd_setting" next to an output "Vd".
                                if (DoesOutputMake(input))
                                {
                                    MdmOutput port = new MdmOutput(input.Name, input.Mode, input.Node1, input.Node2, input.Unit);
                                    mdm.Header.Outputs.Add(port);
                                    input.Name = input.Name + settingSuffix;
                                    port.Data = data;
                                }
                                input.Data = data;
                            }
                        }
                        else
                        {
                            MdmOutput output = mdm.Header.FindOutputPort(varName);
                            if (output != null)
                            {
                                // For an X-mode output, a vector whose name equals ImagName fills
                                // the imaginary part; any other match fills the real part.
                                if (output.Mode == MdmMode.X && output.ImagName == varName)
                                {
                                    output.ImagData = data;
                                }
                                else
                                {
                                    output.Data = data;
                                }

                                // R-mode outputs get a zero imaginary part of dim2 rows by dim1
                                // values, rebuilt each time a vector for the port arrives.
                                if (output.Mode == MdmMode.R)
                                {
                                    output.ImagData = CreateDummyImagData(dim1, dim2);
                                }
                            }
                            else
                            {
                                // An unmatched vector only causes a warning, and its values are
                                // dropped.
                                logging.AppendWarningText(String.Format("20009: The element: {0} is not found in the search target: {1}.",
                                                                        String.Format("{0}:{1}", "Data", varName), "inputs or outputs"));
                            }
                        }
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "DataVector")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The unit suffix puts the channel's module into one of three groups, each controlled by
        /// its own option flag. The tests do not overlap, since ":UHV" does not end with ":HV",
        /// ":DHC" does not end with ":HC" and ":HVMC" does not end with ":MC".
        /// </summary>
        bool DoesOutputMake(MdmInput input)
        {
            if (input.Unit.EndsWith(":UHC500")
                || input.Unit.EndsWith(":UHC1500")
                || input.Unit.EndsWith(":HVMC")
                || input.Unit.EndsWith(":UHV"))
            {
                if (option.OutputForceValueUltra)
                {
                    return true;
                }
            }
            else if (input.Unit.EndsWith(":HC")
                     || input.Unit.EndsWith(":DHC")
                     || input.Unit.EndsWith(":HV")
                     || input.Unit.EndsWith(":MC"))
            {
                if (option.OutputForceValueDigital)
                {
                    return true;
                }
            }
            else
            {
                if (option.OutputForceValueOthers)
                {
                    return true;
                }
            }
            return false;
        }

        void GetDataList(List<List<double>> data, int dim1)
        {
            // n counts Data elements across the whole list and picks the row that each one fills.
            int n = 0;
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "Data")
                    {
                        GetData(data[n / dim1]);
                        ++n;
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "DataList")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Appends Value elements in document order, so the row length equals the number of Value
        /// elements.
        /// </summary>
        void GetData(List<double> data)
        {
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    if (xr.Name == "Value")
                    {
                        data.Add(GetValue());
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "Data")
                {
                    return;
                }
            }
        }

        List<List<double>> CreateDummyImagData(int dim1, int dim2)
        {
            List<List<double>> data = new List<List<double>>();
            for (int i = 0; i < dim2; ++i)
            {
                data.Add(new List<double>());
                for (int j = 0; j < dim1; ++j)
                {
                    data[i].Add(0.0);
                }
            }
            return data;
        }

        /// <summary>
        /// Every node read in the class goes through here, which makes it the only place
        /// cancellation takes effect. The flag is cleared before throwing, so one Cancel aborts one
        /// read. It returns false at the end of the document, which ends every loop above.
        /// </summary>
        bool ReadXml()
        {
            lock (this)
            {
                if (canceled)
                {
                    canceled = false;
                    throw new CanceledException();
                }
            }
            return xr.Read();
        }

        /// <summary>
        /// The literal "NaN" is replaced by the Mdm sentinel instead of being parsed. Unparseable
        /// text is logged as a warning, and the value then stays 0.0 unless an earlier text node
        /// set it.
        /// </summary>
        double GetValue()
        {
            double val = 0.0;
            while (ReadXml())
            {
                if (xr.NodeType == XmlNodeType.Text)
                {
                    try
                    {
                        if (xr.Value == "NaN")
                        {
                            val = MdmFileConversion.Mdm.Mdm.NaN_value;
                        }
                        else
                        {
                            val = DoubleParse("Value", xr.Value);
                        }
                    }
                    catch (InvalidDoubleTextException e)
                    {
                        logging.AppendWarningText(e.Message);
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "Value")
                {
                    break;
                }
            }
            return val;
        }

        /// <summary>
        /// Scans attributes in order and returns the first with a matching name, or an empty string
        /// if none matches. The reader may be left on an attribute, which is harmless because the
        /// next Read moves past the element.
        /// </summary>
        string GetAttribute(string name)
        {
            bool goNext = xr.MoveToFirstAttribute();
            while (goNext)
            {
                if (xr.Name == name)
                {
                    return xr.Value;
                }
                goNext = xr.MoveToNextAttribute();
            }
            return string.Empty;
        }

        MdmSweepType GetSweepType(Dictionary<string, List<string>> param)
        {
            // Both values are taken from entry 0 of their lists.
            return ConvertSweepType(param["Measurement.Primary.Locus"][0], param["Measurement.Primary.Scale"][0]);
        }

        MdmSweepType ConvertSweepType(string locus, string scale)
        {
            switch (scale)
            {
                case "LINEAR":
                    if (locus == "Single") return MdmSweepType.LIN;
                    if (locus == "Double") return MdmSweepType.LIN_DOUBLE;
                    throw new UnknownParameterException("Measurement.Primary.Locus", locus);
                case "LOG10":
                case "LOG25":
                case "LOG50":
                    if (locus == "Single") return MdmSweepType.LOG;
                    if (locus == "Double") return MdmSweepType.LOG_DOUBLE;
                    throw new UnknownParameterException("Measurement.Primary.Locus", locus);
            }
            throw new UnknownParameterException("Measurement.Primary.Scale", scale);
        }

        int GetSweepCount(Dictionary<string, List<string>> param)
        {
            return IntParse("Measurement.Primary.Count", param["Measurement.Primary.Count"][0]);
        }

        string GetSweepScale(Dictionary<string, List<string>> param)
        {
            return param["Measurement.Primary.Scale"][0];
        }

        /// <summary>
        /// The absolute value makes descending sweeps work. Example: start 1, stop 0, step 0.25
        /// gives 4 + 1 = 5 points.
        /// </summary>
        int CalLinearSweepNumber(double start, double stop, double step)
        {
            return (int)Math.Round(Math.Abs((start - stop) / step)) + 1;
        }

        /// <summary>
        /// The sign of the step follows the direction. Example: start 1, stop 0, 5 points gives a
        /// step of -0.25.
        /// </summary>
        double CalLinearSweepStep(double start, double stop, int number)
        {
            return (stop - start) / (number - 1);
        }

        double CalLinearSweepStop(double start, double step, int number)
        {
            // Example: start 0, step 0.5, 5 points gives a stop of 2.0.
            return start + step * (number - 1);
        }

        /// <summary>
        /// Maps the scale name to points per decade.
        /// </summary>
        int ConvertSweepLog(string scale)
        {
            switch (scale)
            {
                case "LOG10":
                    return 10;
                case "LOG25":
                    return 25;
                case "LOG50":
                    return 50;
            }
            throw new UnknownParameterException("Measurement.Primary.Scale", scale);
        }

        /// <summary>
        /// Zero endpoints throw because the logarithm of zero is undefined. Absolute values make a
        /// negative range such as -1e-3 to -1 count like the positive one. Equal endpoints give a
        /// single point. Otherwise the result is the number of decades times the points per decade,
        /// rounded up, plus 1.
        /// </summary>
        int CalculateLogSweepTotalNumber(double start, double stop, int number)
        {
            if (start == 0.0)
            {
                throw new CouldNotCalculateException("Measurement.Primary.Start", start, stop);
            }
            if (stop == 0.0)
            {
                throw new CouldNotCalculateException("Measurement.Primary.Stop", start, stop);
            }
            int totalNum;
            if (start == stop)
            {
                totalNum = 1;
            }
            else
            {
                double tN = Math.Abs(Math.Log10(Math.Abs(start)) - Math.Log10(Math.Abs(stop))) * number;
                totalNum = (int)Math.Ceiling(tN) + 1;
            }
            return totalNum;
        }

        /// <summary>
        /// Places stop on the log grid: start 1e-3, 10 points per decade and 31 points give 1e-3 ×
        /// (10^0.1)^30 = 1.
        /// </summary>
        double CalculateLogSweepStop(double start, int number, int totalNumber)
        {
            return start * Math.Pow(Math.Pow(10.0, 1.0 / number), totalNumber - 1);
        }

        /// <summary>
        /// The master of a synchronous sweep is the first channel whose function is VAR1.
        /// </summary>
        string GetMasterSweep(Dictionary<string, List<string>> param)
        {
            int index = FindParameter(param, "Channel.Func", "VAR1");
            if (index >= 0)
            {
                return GetInputName(param, index);
            }
            throw new NotFoundException("Channel.Func", "Channel.Func", "VAR1");
        }

        /// <summary>
        /// Uses the same naming rule as ConvertInput, so the returned name matches an input created
        /// there.
        /// </summary>
        string GetInputName(Dictionary<string, List<string>> param, int index)
        {
            switch (param["Channel.Mode"][index])
            {
                case "I":
                case "IPULSE":
                    return param["Channel.IName"][index];
                case "V":
                case "VPULSE":
                case "COMMON":
                    return param["Channel.VName"][index];
            }
            throw new UnknownParameterException("Channel.Mode", param["Channel.Mode"][index]);
        }

        /// <summary>
        /// Accepts the same three names that GetXtrReader handles.
        /// </summary>
        bool CanPrimitiveTestBeConverted(string testName)
        {
            return (testName == "I/V Sweep" || testName == "Multi Channel I/V Sweep" || testName == "C-V Sweep");
        }

        /// <summary>
        /// InvariantCulture keeps parsing independent of the machine's locale. A FormatException
        /// becomes an exception naming the element, while OverflowException passes through
        /// unchanged.
        /// </summary>
        protected int IntParse(string element, string str)
        {
            try
            {
                return int.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new InvalidIntTextException(element, str);
            }
        }

        /// <summary>
        /// Parses with InvariantCulture, so "." is always the decimal separator; bad text becomes
        /// InvalidDoubleTextException naming the element.
        /// </summary>
        protected double DoubleParse(string element, string str)
        {
            try
            {
                return double.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new InvalidDoubleTextException(element, str);
            }
        }

        void Check()
        {
            CheckInputData();
        }

        /// <summary>
        /// Only order-1 inputs (VAR1 and VAR1') are required to have data; a missing one causes a
        /// warning, not an error.
        /// </summary>
        void CheckInputData()
        {
            foreach (MdmInput input in mdm.Header.Inputs)
            {
                if (input.Data == null && input.Sweep.Order == 1)
                {
                    logging.AppendWarningText(String.Format("20009: The element: {0} is not found in the search target: {1}.",
                                                            "DataVector", input.Name));
                }
            }
        }

        /// <summary>
        /// Only node and unit strings are changed; port names are left as they are.
        /// </summary>
        void Rename()
        {
            foreach (MdmInput input in mdm.Header.Inputs)
            {
                input.Node1 = Rename(input.Node1);
                input.Node2 = Rename(input.Node2);
                input.Unit = Rename(input.Unit);
            }
            foreach (MdmOutput output in mdm.Header.Outputs)
            {
                output.Node1 = Rename(output.Node1);
                output.Node2 = Rename(output.Node2);
                output.Unit = Rename(output.Unit);
            }
        }

        /// <summary>
        /// Keeps ASCII letters, digits and underscores in their order, so "A-1:B" becomes "A1B".
        /// Any other character, including non-ASCII letters, is dropped.
        /// </summary>
        string Rename(string src)
        {
            string ret = string.Empty;
            foreach (char c in src)
            {
                if (IsValidChar(c))
                {
                    ret += c;
                }
            }
            return ret;
        }

        bool IsValidChar(char c)
        {
            return IsAlpha(c) || IsDigit(c) || c == '_';
        }

        bool IsAlpha(char c)
        {
            return ('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z');
        }

        bool IsDigit(char c)
        {
            return ('0' <= c && c <= '9');
        }

        /// <summary>
        /// Renders the parameter table as one line per name. Each name is padded to the longest
        /// name, followed by each value as "[i]:value" padded to the longest value. It needs a
        /// TestParameterList to have been read, since parameters starts out null.
        /// </summary>
        public string GetParamText()
        {
            string s = string.Empty;

            int nameMaxLength = 0;
            int valueMaxLength = 0;
            foreach (string name in parameters.Keys)
            {
                if (nameMaxLength < name.Length)
                {
                    nameMaxLength = name.Length;
                }
                List <string> list = parameters[name];
                for (int j = 0; j < list.Count; ++j)
                {
                    if (valueMaxLength < list[j].Length)
                    {
                        valueMaxLength = list[j].Length;
                    }
                }
            }

            // The doubled braces yield format strings: a longest name of 4 gives "{0,-4}", and a
            // longest value of 3 gives "[{0}]:{1,-3}".
            string format1 = String.Format(@"{{0,-{0}}}", nameMaxLength);
            string format2 = String.Format(@"[{{0}}]:{{1,-{0}}}", valueMaxLength);

            // Iterates the same unchanged dictionary as the measuring loop, so every name and
            // value measured there is printed here.
            foreach (string name in parameters.Keys)
            {
                List <string> list = parameters[name];
                s += String.Format(format1, name);
                for (int i = 0; i < list.Count; ++i)
                {
                    s += String.Format(format2, i, list[i]);
                }
                s += System.Environment.NewLine;
            }
            return s;
        }
    }
}
