/*
 * Stands in for the caller of the conversion. It answers the three force-value options fixed at
 * construction, keeps warning texts and drops plain log text. TestData turns compact strings into
 * one TestData XML fragment. Open wraps fragments in a TestDataSet document in a temporary file
 * and passes this object twice to the new XtrReader. Convert reads from it, writes the Mdm to
 * another temporary file, and returns the written lines with spacing normalised, so tests compare
 * content without caring about column padding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.B1500.MdmFileConversion.Common;
using Agilent.B1500.MdmFileConversion.Mdm;
using Agilent.B1500.MdmFileConversion.XtrReader;
using Xunit;

namespace MdmFileConversionTests
{
    /// <summary>
    /// The caller's part in the tests: its log, its options, and the .xtr files it reads.
    /// </summary>
    public class Caller : ILogging, IOption
    {
        /// <summary>
        /// Every warning text in order of arrival; tests check it with Contains after a read.
        /// </summary>
        private List<string> warnings = new List<string>();
        private bool ultra;
        private bool digital;
        private bool others;

        public Caller(bool ultra, bool digital, bool others)
        {
            this.ultra = ultra;
            this.digital = digital;
            this.others = others;
        }

        public List<string> Warnings
        {
            get { return warnings; }
        }

        public bool OutputForceValueUltra
        {
            get { return ultra; }
        }

        public bool OutputForceValueDigital
        {
            get { return digital; }
        }

        public bool OutputForceValueOthers
        {
            get { return others; }
        }

        /// <summary>
        /// Plain log text is discarded, so only warnings can be asserted on.
        /// </summary>
        public void AppendText(string text)
        {
        }

        public void AppendWarningText(string text)
        {
            warnings.Add(text);
        }

        /// <summary>
        /// One TestData element. parameters: "Name=value0,value1;..." (an empty value skips its index);
        /// vectors: "Name dim1 dim2 value...;...".
        /// </summary>
        public static string TestData(string title, string test, string parameters, string vectors)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<TestData><TestSetup><Title>{0}</Title><PrimitiveTest Name=\"{1}\"><TestParameterList>", title, test);
            // Each parameter needs a name and an '=' or nameValues[1] throws. For example,
            // "Measurement.Bias.Source=,,0" yields only one Parameter, with Index 2 and value 0.
            foreach (string parameter in parameters.Split(';'))
            {
                string[] nameValues = parameter.Split('=');
                string[] values = nameValues[1].Split(',');
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] != string.Empty)
                    {
                        // Only the name is trimmed; each value is written exactly as given.
                        sb.AppendFormat("<Parameter Name=\"{0}\" Index=\"{1}\">{2}</Parameter>", nameValues[0].Trim(), i, values[i]);
                    }
                }
            }
            sb.Append("</TestParameterList></PrimitiveTest></TestSetup><MeasurementData><DataVectorSet>");
            foreach (string vector in vectors.Split(';'))
            {
                // words[0] to words[2] are the name and the two dimensions, and the rest are
                // values. For example, "Vd 3 2 0 0.5 1 0 0.5 1" gives six Data elements with
                // Dimension1 3 and Dimension2 2. The value count is not checked against the
                // dimensions.
                string[] words = vector.Trim().Split(' ');
                sb.AppendFormat("<DataVector Name=\"{0}\" Dimension1=\"{1}\" Dimension2=\"{2}\"><DataList>", words[0], words[1], words[2]);
                for (int i = 3; i < words.Length; i++)
                {
                    sb.AppendFormat("<Data><Value>{0}</Value></Data>", words[i]);
                }
                sb.Append("</DataList></DataVector>");
            }
            sb.Append("</DataVectorSet></MeasurementData></TestData>");
            return sb.ToString();
        }

        public XtrReader Open(string testDataList)
        {
            // GetTempFileName creates an empty file with a unique name for each call, and
            // WriteAllText then overwrites it.
            string xtrFile = Path.GetTempFileName();
            File.WriteAllText(xtrFile, "<?xml version=\"1.0\"?><TestDataSet><TestDataList>" + testDataList + "</TestDataList></TestDataSet>");
            return new XtrReader(xtrFile, this, this);
        }

        /// <summary>
        /// Reads the first test of the list and returns the lines that MdmWriter writes for it,
        /// each trimmed and with its runs of spaces made one.
        /// </summary>
        public string[] Convert(string testDataList)
        {
            using (XtrReader reader = Open(testDataList))
            {
                // The read must return true, or the test fails before anything is written.
                Assert.True(reader.ReadTestDataList());
                string mdmFile = Path.GetTempFileName();
                new MdmWriter(reader.Mdm).Write(mdmFile);
                string[] lines = File.ReadAllLines(mdmFile);
                for (int i = 0; i < lines.Length; i++)
                {
                    // For example, "  Vd   V  SMU1HR" becomes "Vd V SMU1HR", so expected strings
                    // use single spaces.
                    lines[i] = Regex.Replace(lines[i].Trim(), " +", " ");
                }
                return lines;
            }
        }
    }
}
