/*
 * Converts an XTR file into .mdm files from the command line. Main checks for a source path and an
 * output directory, then passes one Program object to XtrReader as both its log sink and its
 * option source. It calls ReadTestDataList repeatedly: each true result leaves the current test in
 * reader.Mdm, which MdmWriter writes out, and false ends the loop. Ctrl+C is routed to
 * reader.Cancel instead of ending the process.
 */
using System;
using System.IO;
using Agilent.B1500.MdmFileConversion.Common;
using Agilent.B1500.MdmFileConversion.Mdm;
using Agilent.B1500.MdmFileConversion.XtrReader;

namespace XtrToMdm
{
    /// <summary>
    /// Converts each test of an XTR file into OUTDIR/&lt;Title&gt;.mdm.
    /// It is the caller of the library: it hands its log and its options to XtrReader.
    /// </summary>
    public class Program : ILogging, IOption
    {
        private bool outputForceValueUltra;
        private bool outputForceValueDigital;
        private bool outputForceValueOthers;

        public Program(string[] flags)
        {
            // Flags are matched by exact text anywhere in args, including the two positional
            // slots; a flag that is absent leaves its option false.
            this.outputForceValueUltra = Array.IndexOf(flags, "--force-ultra") >= 0;
            this.outputForceValueDigital = Array.IndexOf(flags, "--force-digital") >= 0;
            this.outputForceValueOthers = Array.IndexOf(flags, "--force-others") >= 0;
        }

        public bool OutputForceValueUltra
        {
            get { return outputForceValueUltra; }
        }

        public bool OutputForceValueDigital
        {
            get { return outputForceValueDigital; }
        }

        public bool OutputForceValueOthers
        {
            get { return outputForceValueOthers; }
        }

        public void AppendText(string text)
        {
            Console.WriteLine(text);
        }

        public void AppendWarningText(string text)
        {
            Console.WriteLine("Warning: " + text);
        }

        public static int Main(string[] args)
        {
            // Two positional arguments are required and the flags are optional, so 'a.xtr out'
            // runs with all three options false.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: XtrToMdm FILE.xtr OUTDIR [--force-ultra] [--force-digital] [--force-others]");
                return 1;
            }

            Program program = new Program(args);
            try
            {
                using (XtrReader reader = new XtrReader(args[0], program, program))
                {
                    Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
                    {
                        // Setting Cancel stops the runtime from terminating the process, leaving
                        // the stop to reader.Cancel so the using block still disposes the reader.
                        e.Cancel = true;
                        reader.Cancel();
                    };
                    // Found starts true so the loop runs at least once. A format error leaves it
                    // true, so the next test is tried.
                    bool found = true;
                    while (found)
                    {
                        try
                        {
                            found = reader.ReadTestDataList();
                            if (found)
                            {
                                // For example, a test named T1 with OUTDIR 'out' is written to
                                // out/T1.mdm.
                                string mdmFile = Path.Combine(args[1], reader.Mdm.Name + ".mdm");
                                new MdmWriter(reader.Mdm).Write(mdmFile);
                                Console.WriteLine("Wrote '{0}'.", mdmFile);
                            }
                        }
                        catch (XtrFormatException e)
                        {
                            // This test can't be converted: report it and go on with the next.
                            Console.WriteLine(e.Message);
                        }
                    }
                }
            }
            catch (CommonException e)
            {
                // XtrReaderException or MdmWriterException: the run can't go on.
                Console.Error.WriteLine(e.Message);
                if (e.InnerException != null)
                {
                    Console.Error.WriteLine(e.InnerException.Message);
                }
                return 1;
            }
            // Reached only after ReadTestDataList returns false. Tests skipped because of format
            // errors do not change this exit code.
            return 0;
        }
    }
}
