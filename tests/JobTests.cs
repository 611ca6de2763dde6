/*
 * End-to-end tests. Each builds .xtr content with Caller.TestData, reads it with XtrReader and
 * checks what MdmWriter writes or what the reader throws. The shared IV constants describe one I/V
 * sweep: Vd is VAR1 from 0 to 1 in steps of 0.5, Vg is VAR2 at 1 and 2, and Vs is constant. Other
 * tests, including RuleTests, vary this sweep by string Replace. Further cases cover C-V impedance
 * models, force-value options, a bad test followed by a good one, malformed XML, cancel, and the
 * parameter text.
 */
using System;
using System.Xml;
using Agilent.B1500.MdmFileConversion.Common;
using Agilent.B1500.MdmFileConversion.Mdm;
using Agilent.B1500.MdmFileConversion.XtrReader;
using Xunit;

namespace MdmFileConversionTests
{
    /// <summary>
    /// Each job as a caller runs it: XtrReader reads an .xtr file, MdmWriter writes the Mdm.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Values are listed by channel index. Other tests replace exact substrings such as
        /// "SMU1:HR", "VAR1,VAR2,CONST", "Start=0" and "LINEAR", so editing this text can silently
        /// turn their edits into no change.
        /// </summary>
        public const string IvParameters =
            "Channel.Unit=SMU1:HR,SMU2:HR,SMU3:HR;Channel.IName=Id,Ig,Is;Channel.VName=Vd,Vg,Vs;" +
            "Channel.Mode=V,V,COMMON;Channel.Func=VAR1,VAR2,CONST;" +
            "Measurement.Primary.Locus=Single;Measurement.Primary.Scale=LINEAR;" +
            "Measurement.Primary.Start=0;Measurement.Primary.Stop=1;Measurement.Primary.Step=0.5;Measurement.Primary.Compliance=0.1;" +
            "Measurement.Secondary.Start=1;Measurement.Secondary.Step=1;Measurement.Secondary.Count=2;Measurement.Secondary.Compliance=0.01;" +
            "Measurement.Bias.Source=,,0;Measurement.Bias.Compliance=0.1,0.01,0.1";

        /// <summary>
        /// Both vectors are 3 by 2, meaning three Vd points for each of the two Vg steps. The
        /// trailing NaN in Id is expected back as 9.91E+37 in the second block.
        /// </summary>
        public const string IvVectors = "Vd 3 2 0 0.5 1 0 0.5 1;Id 3 2 0 1E-3 2E-3 0 3E-3 NaN";

        /// <summary>
        /// Built once and reused as the well-formed test in several cases.
        /// </summary>
        public static readonly string IvTest = Caller.TestData("IdVd", "I/V Sweep", IvParameters, IvVectors);

        [Fact]
        public void IvSweepWritesVar1Var2AndConstChannels()
        {
            // One DB block is expected per Vg value (1, then 2), each holding the three Vd points.
            // Vd's LIN line carries the 0, 1, 3 points and 0.5 from the parameters, and the CONST
            // channel Vs carries its bias 0.
            string[] expected = new string[]
            {
                "! VERSION = 6.00", "BEGIN_HEADER", "ICCAP_INPUTS",
                "Vd V SMU1HR GROUND SMU1HR 0.1 LIN 1 0 1 3 0.5",
                "Vg V SMU2HR GROUND SMU2HR 0.01 LIN 2 1 2 2 1",
                "Vs V SMU3HR GROUND SMU3HR 0.1 CON 0",
                "ICCAP_OUTPUTS",
                "Id I SMU1HR GROUND SMU1HR B",
                "END_HEADER",
                "BEGIN_DB", "ICCAP_VAR Vg 1", "ICCAP_VAR Vs 0", "# Vd Id", "0 0", "0.5 0.001", "1 0.002", "END_DB",
                "BEGIN_DB", "ICCAP_VAR Vg 2", "ICCAP_VAR Vs 0", "# Vd Id", "0 0", "0.5 0.003", "1 9.91E+37", "END_DB"
            };
            // All options are off, so no _setting inputs or extra force columns appear.
            Assert.Equal(expected, new Caller(false, false, false).Convert(IvTest));
        }

        /// <summary>
        /// Each case gives the model, the parameter names of its two parts, the two vectors, and an
        /// output line, column header and data row to look for.
        /// </summary>
        [Theory]
        [InlineData("Cs-Rs", "CName=Cs;Measurement.ImpedanceMode.RName=Rs", "Cs 2 1 1 2;Rs 2 1 10 20",
            "Rs R CMU1MF GROUND CMU1MF B", "# Vc Cs R:Rs(1,1) I:Rs(1,1)", "1 2 20 0")]
        [InlineData("G-B", "GName=G;Measurement.ImpedanceMode.BName=B", "G 2 1 1 2;B 2 1 -1 -2",
            "G X CMU1MF GROUND Y CMU1MF B", "# Vc R:G(1,1) I:G(1,1)", "1 2 -2")]
        [InlineData("R-X", "RName=R;Measurement.ImpedanceMode.XName=X", "R 2 1 1 2;X 2 1 -1 -2",
            "R X CMU1MF GROUND Z CMU1MF B", "# Vc R:R(1,1) I:R(1,1)", "1 2 -2")]
        public void CvSweepWritesEachImpedanceModel(string model, string names, string vectors, string output, string columns, string row)
        {
            // There are no Channel.Mode or Channel.Func entries here. Count=2 with start 0 and
            // stop 1 is expected to give the LIN line checked below, and Frequency=1000 gives the
            // one-value frequency list.
            string parameters = "Channel.UnitTyp=CMU;Channel.Unit=CMU1:MF;Channel.VName=Vc;" +
                "Measurement.Secondary.FName=Freq;Measurement.Secondary.Frequency=1000;" +
                "Measurement.Primary.Locus=Single;Measurement.Primary.Scale=LINEAR;" +
                "Measurement.Primary.Start=0;Measurement.Primary.Stop=1;Measurement.Primary.Count=2;" +
                "Measurement.ImpedanceMode.Model=" + model + ";Measurement.ImpedanceMode." + names;
            string[] lines = new Caller(false, false, false).Convert(Caller.TestData("CV", "C-V Sweep", parameters, vectors));
            Assert.Contains("Freq P CV_FREQ CMU1MF LIST 2 1 1000", lines);
            Assert.Contains("Vc V CMU1MF GROUND CMU1MF 0 LIN 1 0 1 2 1", lines);
            Assert.Contains(output, lines);
            Assert.Contains("ICCAP_VAR Freq 1000", lines);
            Assert.Contains(columns, lines);
            Assert.Contains(row, lines);
        }

        /// <summary>
        /// Each case checks one option class. UHC500 follows ultra. UHV stays off with only ultra
        /// off, so it also follows ultra. HC follows digital. MC stays off with only digital off,
        /// so it also follows digital. HR follows others, both on and off.
        /// </summary>
        [Theory]
        [InlineData("SMU1:UHC500", true, false, false, true)]
        [InlineData("SMU1:UHV", false, true, true, false)]
        [InlineData("SMU1:HC", false, true, false, true)]
        [InlineData("SMU1:MC", true, false, true, false)]
        [InlineData("SMU1:HR", false, false, true, true)]
        [InlineData("SMU1:HR", true, true, false, false)]
        public void ForceValueIsWrittenAsOutputWhenTheOptionOfItsUnitClassIsOn(string unit, bool ultra, bool digital, bool others, bool written)
        {
            // Only SMU1 changes, so only Vd's lines depend on the unit.
            string test = Caller.TestData("IdVd", "I/V Sweep", IvParameters.Replace("SMU1:HR", unit), IvVectors);
            string[] lines = new Caller(ultra, digital, others).Convert(test);
            // For example, "SMU1:UHC500" becomes the node name "SMU1UHC500".
            string node = unit.Replace(":", string.Empty);
            // When written, the sweep moves to a Vd_setting input and Vd becomes a B output with
            // its own column. In the row "0.5 0.003 0.5", Vd_setting 0.5 and Id 0.003 come from
            // the second Vg block, and the force value is Vd 0.5 again.
            if (written)
            {
                Assert.Contains("Vd_setting V " + node + " GROUND " + node + " 0.1 LIN 1 0 1 3 0.5", lines);
                Assert.Contains("Vd V " + node + " GROUND " + node + " B", lines);
                Assert.Contains("# Vd_setting Id Vd", lines);
                Assert.Contains("0.5 0.003 0.5", lines);
            }
            else
            {
                Assert.Contains("Vd V " + node + " GROUND " + node + " 0.1 LIN 1 0 1 3 0.5", lines);
                Assert.Contains("# Vd Id", lines);
            }
        }

        /// <summary>
        /// In the first case "LINEAR" is replaced by itself, so only the test name Sampling
        /// differs. The third case makes the sweep log from 0, and the fourth turns Vs into a
        /// second VAR2 channel.
        /// </summary>
        [Theory]
        [InlineData("Sampling", "LINEAR", "LINEAR", "20001: Unsupported primitive test: Sampling.")]
        [InlineData("I/V Sweep", "Start=0", "Start=abc", "20011: Invalid character: abc. Could not convert to double.")]
        [InlineData("I/V Sweep", "LINEAR;Measurement.Primary.Start=0", "LOG10;Measurement.Primary.Start=0",
            "20003: Could not calculate log sweep from start: 0 to stop: 1.")]
        [InlineData("I/V Sweep", "VAR1,VAR2,CONST", "VAR1,VAR2,VAR2", "20006: Invalid value for the element: VAR2. Maximum limit is 1.")]
        public void TestThatCanNotBeConvertedIsReportedAndTheNextGoesOn(string testName, string oldText, string newText, string message)
        {
            // The bad test comes first in the same file, followed by the good IvTest.
            string badTest = Caller.TestData("Bad", testName, IvParameters.Replace(oldText, newText), IvVectors);
            using (XtrReader reader = new Caller(false, false, false).Open(badTest + IvTest))
            {
                // Assert.Throws matches the exact type, so the reader must surface a plain
                // XtrFormatException whose Message still carries the numbered text.
                XtrFormatException e = Assert.Throws<XtrFormatException>(delegate { reader.ReadTestDataList(); });
                Assert.Equal(message, e.Message);
                // A second read after the failure reads the next test, identified by its title
                // IdVd.
                Assert.True(reader.ReadTestDataList());
                Assert.Equal("IdVd", reader.Mdm.Name);
            }
        }

        [Fact]
        public void NotWellFormedXmlIsReported()
        {
            // TestSetup is never closed, so the XML is not well formed.
            using (XtrReader reader = new Caller(false, false, false).Open("<TestData><TestSetup></TestData>"))
            {
                XtrReaderException e = Assert.Throws<XtrReaderException>(delegate { reader.ReadTestDataList(); });
                Assert.Equal("10002: Reading XTR file was aborted.", e.Message);
                // The expected chain runs XtrReaderException, then InvalidXmlException, then the
                // parser's XmlException.
                Assert.IsType<XmlException>(e.InnerException.InnerException);
                Assert.StartsWith("20007: Invalid XML file: ", e.InnerException.Message);
            }
        }

        [Fact]
        public void CancelEndsTheNextRead()
        {
            using (XtrReader reader = new Caller(false, false, false).Open(IvTest))
            {
                // Cancel is called before any read. The next read is expected to fail with a
                // CanceledException inside, and the read after it succeeds, so one cancel ends one
                // read.
                reader.Cancel();
                XtrReaderException e = Assert.Throws<XtrReaderException>(delegate { reader.ReadTestDataList(); });
                Assert.IsType<CanceledException>(e.InnerException);
                Assert.True(reader.ReadTestDataList());
            }
        }

        [Fact]
        public void GetParamTextListsTheParametersWithTheirIndexes()
        {
            using (XtrReader reader = new Caller(false, false, false).Open(IvTest))
            {
                // The return value is not checked; only the text produced afterwards matters.
                reader.ReadTestDataList();
                string text = reader.GetParamText();
                // Each parameter is expected on its own line as its name followed by [index]:value
                // entries.
                Assert.Matches(@"(?m)^Channel\.Func +\[0\]:VAR1 +\[1\]:VAR2 +\[2\]:CONST", text);
                // Only Index 2 was written, yet [0] and [1] are expected as empty entries before
                // it.
                Assert.Matches(@"(?m)^Measurement\.Bias\.Source +\[0\]: +\[1\]: +\[2\]:0", text);
            }
        }

        [Fact]
        public void MdmWriterReportsAPathThatCanNotBeWritten()
        {
            // An empty Mdm is written to a folder that does not exist, and only the fixed
            // MdmWriterException message is checked.
            MdmWriterException e = Assert.Throws<MdmWriterException>(delegate { new MdmWriter(new Mdm()).Write("/no-such-folder/x.mdm"); });
            Assert.Equal("10003: Writing MDM file was aborted.", e.Message);
        }
    }
}
