/*
 * Tests the MPC program end to end and checks two of its date helpers directly. JobTests starts
 * MPC.exe through mono in a new temp folder for each run and captures its standard output. It
 * requires exit code 0, then checks which files appear in that folder and what they contain, using
 * the sample MPCORB.DAT and Soft00Cmt.txt records. RuleTests calls Tools directly to check
 * packed-epoch decoding and calendar-to-Julian-date conversion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Mpc.Tests
{
    /// <summary>
    /// Runs MPC.exe under mono as a user does, each time in a fresh temp folder, on the few records
    /// in data/ (the layouts of MPCORB.DAT and Soft00Cmt.txt).
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The test assembly's own directory; MPC.exe and the data folder must sit beside it.
        /// </summary>
        static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Planets = Path.Combine(Here, "data", "MPCORB.DAT");
        static readonly string Comets = Path.Combine(Here, "data", "Soft00Cmt.txt");

        class Result
        {
            public string[] Printed;
            public string Folder;
            /// <summary>
            /// Sorted ordinally so assertions compare fixed arrays, independent of the order the
            /// file system returns.
            /// </summary>
            public string[] Files => Directory.GetFiles(Folder).Select(Path.GetFileName)
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            /// <summary>
            /// Reads as code page 1252 so the Ä in lines such as "Äqui=2000" compares equal to the
            /// expected strings.
            /// </summary>
            public string[] Lines(string file) =>
                File.ReadAllLines(Path.Combine(Folder, file), Encoding.GetEncoding(1252));
        }

        static Result Run(params string[] args)
        {
            // A GUID-named folder per call keeps the files of one run apart from every other run,
            // because the program writes into its working directory.
            var folder = Path.Combine(Path.GetTempPath(), "mpc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Every word, the exe path included, is wrapped in double quotes so paths with spaces
            // stay one argument.
            var words = new[] { Path.Combine(Here, "MPC.exe") }.Concat(args).Select(a => "\"" + a + "\"");
            var start = new ProcessStartInfo("mono", string.Join(" ", words))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit so the child cannot block on a full
                // output pipe.
                string printed = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit fails the test, even for the help runs.
                Assert.Equal(0, process.ExitCode);
                return new Result
                {
                    Printed = printed.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                    Folder = folder
                };
            }
        }

        [Fact]
        public void HelpIsPrintedForQuestionMarkAndForAMissingFile()
        {
            // Both "?" and a file that does not exist must print the help text and write nothing.
            foreach (var run in new[] { Run("?"), Run("missing.dat") })
            {
                Assert.Contains("  Argumente:", run.Printed);
                Assert.Contains("     mpc MPCORB.DAT -mag10", run.Printed);
                Assert.Empty(run.Files);
            }
        }

        [Fact]
        public void MinorPlanetsBrighterThan8WithStatus0AreWritten()
        {
            var run = Run(Planets);
            // With no options, Eros and Astraea are left out by the default limit and status rule.
            Assert.Equal(new[] { "Austin.kpl", "Ceres.kpl", "Vesta.kpl" }, run.Files);
            Assert.StartsWith("00001    3.34  0.12 K107N", run.Printed[0]);
            Assert.Equal("3 Dateien geschrieben", run.Printed.Last());
            // Epoche and t both come from the packed epoch K107N, matching 20100723 and 2455400.5
            // in RuleTests.
            Assert.Equal(new[] { "Ceres", "Nr=1", "Epoche=20100723", "e=0.0791382", "a=2.7653485",
                "M=113.41048", "t=2455400.5", "knoten=80.39321", "omega=72.58976", "i=10.58682",
                "mag=3.34", "d=975", "Ma=1.170E+021", "Äqui=2000" }, run.Lines("Ceres.kpl"));
        }

        [Fact]
        public void MagSetsTheLimitAndNostatDropsTheStatusRule()
        {
            Assert.Equal(new[] { "Austin.kpl", "Ceres.kpl", "Eros.kpl", "Vesta.kpl" }, Run(Planets, "-mag11").Files);
            Assert.Equal(new[] { "Astraea.kpl", "Austin.kpl", "Ceres.kpl", "Vesta.kpl" }, Run(Planets, "-nostat").Files);
        }

        [Fact]
        public void CometsAreWrittenWithPerihelionElements()
        {
            var run = Run(Comets, "-kom");
            Assert.Equal(new[] { "Hale-Bopp_C1995O1.kom", "Halley_1P.kom", "PANSTARRS_C2011L4.kom",
                "PANSTARRS_C2017K2.kom" }, run.Files);
            Assert.Equal("4 Dateien geschrieben", run.Printed.Last());
            // For Halley, a = q/(1−e) = 0.574644/0.03201 ≈ 17.952, matching the a line.
            Assert.Equal(new[] { "1P/Halley", "Nr=1", "Epoche=19860211", "e=0.9679900", "a=17.9520150",
                "q=0.5746440", "T=2446470.9589", "knoten=59.86010", "omega=112.21280", "i=162.19940",
                "mag=4.00", "d=15.3", "Äqui=2000" }, run.Lines("Halley_1P.kom"));
            // e >= 1: no semi-major axis
            Assert.DoesNotContain(run.Lines("PANSTARRS_C2017K2.kom"), l => l.StartsWith("a="));
        }

        [Fact]
        public void JahrKeepsCometsOfThatPerihelionYear()
        {
            // Only Hale-Bopp has its perihelion in 1997, and the summary uses the singular
            // "Datei".
            var run = Run(Comets, "-kom", "-jahr1997");
            Assert.Equal(new[] { "Hale-Bopp_C1995O1.kom" }, run.Files);
            Assert.Equal("1 Datei geschrieben", run.Printed.Last());
        }

        [Fact]
        public void NameAndNumberFiltersStopAtTheFirstMatchThatPassesTheOthers()
        {
            // Two PANSTARRS comets match, but only one file is written.
            Assert.Equal(new[] { "PANSTARRS_C2017K2.kom" }, Run(Comets, "-kom", "+PANSTAR").Files);
            Assert.Equal(new[] { "Hale-Bopp_C1995O1.kom" }, Run(Comets, "-kom", "+C/1995_O1").Files);
            // "++" selects by number: 4 gives Vesta alone.
            Assert.Equal(new[] { "Vesta.kpl" }, Run(Planets, "++4").Files);
            // The other filters still hold: C/2017 K2 (mag 6.0) is passed over for C/2011 L4,
            // and Eros (H 10.4) is fainter than the default limit.
            Assert.Equal(new[] { "PANSTARRS_C2011L4.kom" }, Run(Comets, "-kom", "-mag6", "+PANSTAR").Files);
            Assert.Empty(Run(Planets, "++433").Files);
        }

        [Fact]
        public void DiameterTableMatchesAnchoredNamesOfTheSameKind()
        {
            // -mag15 admits comets that are fainter than those in the plain -kom run, such as 11P,
            // so the d lines can be checked.
            var comets = Run(Comets, "-kom", "-mag15");
            Assert.Contains("d=40.0", comets.Lines("Hale-Bopp_C1995O1.kom"));
            Assert.Contains("d=4.000", comets.Lines("PANSTARRS_C2011L4.kom"));
            // "+1P/" must not match 11P, and the comet entry "Austin" not a minor planet.
            Assert.DoesNotContain(comets.Lines("Tempel-Swift-LINEAR_11P.kom"), l => l.StartsWith("d="));
            Assert.DoesNotContain(Run(Planets).Lines("Austin.kpl"), l => l.StartsWith("d="));
        }
    }

    public class RuleTests
    {
        readonly Tools tools = new Tools();

        /// <summary>
        /// juldat fills julian through its ref parameters; the weekday it also sets is ignored
        /// here.
        /// </summary>
        double JulianDate(int year, int month, int day, double hours)
        {
            double julian = 0;
            int weekday = 0;
            tools.juldat(1, ref hours, ref day, ref month, ref year, ref julian, ref weekday);
            return julian;
        }

        [Fact]
        public void PackedEpochGivesDateAndJulianDate()
        {
            // K107N traces as K→20, 10, month 7, N→day 23; in K17CA, C is month 12 and A is day
            // 10; J selects the 1900s.
            Assert.Equal("20100723", tools.YyyyMmDd("K107N"));
            Assert.Equal(2455400.5, tools.ExtEpoch("K107N"));
            Assert.Equal("20171210", tools.YyyyMmDd("K17CA"));
            Assert.Equal(2458097.5, tools.ExtEpoch("K17CA"));
            Assert.Equal("19960101", tools.YyyyMmDd("J9611"));
            Assert.Equal(2450083.5, tools.ExtEpoch("J9611"));
            // A packed epoch only four characters long yields 0.
            Assert.Equal(0, tools.ExtEpoch("K107"));
        }

        [Fact]
        public void JuldatTurnsCalendarDatesIntoJulianDates()
        {
            // Julian dates begin at noon, so midnight dates end in .5.
            Assert.Equal(2451544.5, JulianDate(2000, 1, 1, 0));
            Assert.Equal(2451604.0, JulianDate(2000, 2, 29, 12));
            Assert.Equal(2415079.5, JulianDate(1900, 3, 1, 0));
            // 15 October 1582 is one day after 4 October 1582, which shows juldat moving from the
            // Julian to the Gregorian calendar.
            Assert.Equal(2299160.5, JulianDate(1582, 10, 15, 0));
            Assert.Equal(2299159.5, JulianDate(1582, 10, 4, 0));
        }
    }
}
