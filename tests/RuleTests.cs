/*
 * Tests of the sweep rules, channel synchronisation and C-V biasing that the conversion relies on.
 * Each test builds parameters by editing JobTests.IvParameters or writes its own string, then
 * checks either the Mdm model read by XtrReader or the written lines. The Replace calls depend on
 * exact substrings, so if a target text stops matching, the test input silently stays unchanged.
 */
using Agilent.B1500.MdmFileConversion.Mdm;
using Agilent.B1500.MdmFileConversion.XtrReader;
using Xunit;

namespace MdmFileConversionTests
{
    /// <summary>
    /// The rules that the conversion jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The fourth case matches the second except for stop 9. Stop 9 is expected to be adjusted
        /// to 10 and to raise the 20013 warning.
        /// </summary>
        [Theory]
        [InlineData("Double", "LINEAR", "2", MdmSweepType.LIN_DOUBLE, 6, 1, 2.0, false)]
        [InlineData("Single", "LOG10", "10", MdmSweepType.LOG, 10, 11, 10.0, false)]
        [InlineData("Double", "LOG25", "10", MdmSweepType.LOG_DOUBLE, 25, 52, 10.0, false)]
        [InlineData("Single", "LOG10", "9", MdmSweepType.LOG, 10, 11, 10.0, true)]
        public void LogAndDoubleSweepsGetTheirNumbersAndStop(string locus, string scale, string stop,
            MdmSweepType type, int number, int totalNumber, double newStop, bool warned)
        {
            // Every case starts at 1 rather than 0; JobTests expects a log sweep starting at 0 to
            // fail with 20003.
            string parameters = JobTests.IvParameters
                .Replace("Locus=Single", "Locus=" + locus)
                .Replace("Scale=LINEAR", "Scale=" + scale)
                .Replace("Start=0;Measurement.Primary.Stop=1", "Start=1;Measurement.Primary.Stop=" + stop);
            Caller caller = new Caller(false, false, false);
            using (XtrReader reader = caller.Open(Caller.TestData("Sweep", "I/V Sweep", parameters, JobTests.IvVectors)))
            {
                reader.ReadTestDataList();
                // Inputs[0] is Vd, the first channel in IvParameters.
                MdmSweep sweep = reader.Mdm.Header.Inputs[0].Sweep;
                Assert.Equal(type, sweep.Type);
                Assert.Equal(number, sweep.Number);
                Assert.Equal(totalNumber, sweep.TotalNumber);
                // Compared to nine decimal places, because the stop is expected to be adjusted in
                // some cases.
                Assert.Equal(newStop, sweep.Stop, 9);
                // Comparing presence with warned also checks that cases without adjustment raise
                // no warning.
                Assert.Equal(warned, caller.Warnings.Contains("20013: Log sweep stop value Vd was adjusted automatically."));
            }
        }

        [Fact]
        public void Var1DashIsSynchronisedToVar1()
        {
            // Vg becomes VAR1', synchronised to Vd with ratio 2 and offset 1.
            string parameters = JobTests.IvParameters.Replace("VAR1,VAR2,CONST", "VAR1,VAR1',CONST") +
                ";Measurement.Synchronous.Ratio=2;Measurement.Synchronous.Offset=1";
            string[] lines = new Caller(false, false, false).Convert(Caller.TestData("Sync", "I/V Sweep", parameters, JobTests.IvVectors));
            Assert.Contains("Vg V SMU2HR GROUND SMU2HR 0.01 SYNC 2 1 Vd", lines);
            Assert.Contains("# Vd Vg Id", lines);
            // Worked example: Vd 0.5 gives Vg 0.5 × 2 + 1 = 2.
            Assert.Contains("0.5 2 0.003", lines);
        }

        [Fact]
        public void MultiChannelSynchronisesVar1ChannelsToTheFirstOfThem()
        {
            // V1 is a constant current source at 1E-6. V2 and V3 are both VAR1 with 3 points, V2
            // from 0 to 1 and V3 from 1 to 3.
            string parameters = "Channel.Unit=SMU1:HR,SMU2:HR,SMU3:HR;Channel.IName=I1,I2,I3;Channel.VName=V1,V2,V3;" +
                "Channel.Mode=I,V,V;Channel.Func=CONST,VAR1,VAR1;" +
                "Measurement.Primary.Locus=Single;Measurement.Primary.Scale=LINEAR;" +
                "Measurement.Primary.Start=0,1;Measurement.Primary.Stop=1,3;Measurement.Primary.Count=3;" +
                "Measurement.Bias.Source=1E-6;Measurement.Bias.Compliance=2,0.1,0.1";
            string vectors = "V2 3 1 0 0.5 1;V3 3 1 1 2 3;I2 3 1 1 2 3";
            Caller caller = new Caller(false, false, false);
            string[] lines = caller.Convert(Caller.TestData("MC_I0", "Multi Channel I/V Sweep", parameters, vectors));
            // V3 follows V2 with ratio (3 − 1) / (1 − 0) = 2 and offset 1 − 2 × 0 = 1. So the row
            // "0.5 2 2" pairs V2 0.5 with V3 2 and I2 2.
            Assert.Contains("V3 V SMU3HR GROUND SMU3HR 0.1 SYNC 2 1 V2", lines);
            Assert.Contains("# V2 V3 I2", lines);
            Assert.Contains("0.5 2 2", lines);
            // Flat sweeps hold V2 at 0.5 and V3 at 2, so the expected synchronisation has ratio 0
            // and offset 2.
            string flat = parameters.Replace("Start=0,1;Measurement.Primary.Stop=1,3", "Start=0.5,2;Measurement.Primary.Stop=0.5,2");
            Assert.Contains("V3 V SMU3HR GROUND SMU3HR 0.1 SYNC 0 2 V2", caller.Convert(Caller.TestData("MC_F", "Multi Channel I/V Sweep", flat, vectors)));

            // Modes V,I,V put the two VAR1 channels in different V/I modes; the same caller is
            // reused for this third read.
            string mixed = Caller.TestData("MC", "Multi Channel I/V Sweep", parameters.Replace("Mode=I,V,V", "Mode=V,I,V"), vectors);
            using (XtrReader reader = caller.Open(mixed))
            {
                XtrFormatException e = Assert.Throws<XtrFormatException>(delegate { reader.ReadTestDataList(); });
                Assert.Equal("20004: Could not convert test setup using different V/I mode for VAR1 channels.", e.Message);
            }
        }

        [Fact]
        public void CvSweepBiasesSmuAndCmuAndNamesAMissingImaginaryPart()
        {
            // The SMU channel carries the sweep, and the only Bias.Source value 0.5 goes to the
            // CMU channel. BName is left out on purpose.
            string parameters = "Channel.UnitTyp=CMU,SMU;Channel.Unit=CMU1:MF,SMU1:HR;Channel.VName=Vc,Vs;" +
                "Measurement.Secondary.FName=Freq;Measurement.Secondary.Frequency=1000;" +
                "Measurement.Primary.Locus=Single;Measurement.Primary.Scale=LINEAR;" +
                "Measurement.Primary.Start=0;Measurement.Primary.Stop=1;Measurement.Primary.Count=2;" +
                "Measurement.Bias.Source=0.5;Measurement.ImpedanceMode.Model=G-B;Measurement.ImpedanceMode.GName=G";
            Caller caller = new Caller(false, false, false);
            string[] lines = caller.Convert(Caller.TestData("CV", "C-V Sweep", parameters, "G 2 1 1 2;B 2 1 -1 -2"));
            Assert.Contains("Vs V SMU1HR GROUND SMU1HR 0 LIN 1 0 1 2 1", lines);
            Assert.Contains("Vc V CMU1MF GROUND CMU1MF 0 CON 0.5", lines);
            // B's values still appear as the imaginary part of G, so G 2 and B -2 at Vc 1 give "1
            // 2 -2".
            Assert.Contains("1 2 -2", lines);
            // The missing BName is expected as a warning, not an error, and the conversion still
            // completes.
            Assert.Contains("20009: The element: Measurement.ImpedanceMode.BName is not found in the search target: Parameter.", caller.Warnings);
        }
    }
}
