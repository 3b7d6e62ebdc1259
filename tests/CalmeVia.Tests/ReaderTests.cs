/*
 * Drives one full reader run against the MccDaq stub and checks what it leaves behind: the dump
 * file, the identity read from the EEPROM image and the measured levels. ReaderRun is built once
 * by xUnit and shared across ReaderTests; it sets the stub's environment, runs the reader through
 * RunAnswered and reads the dump. Dialogs are answered by a separate xdotool process from Answer,
 * so an X display is needed. Tests that change environment variables do so after the shared run
 * has finished, so only later reads see the change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CalmeVia
{
    /// <summary>
    /// One run as Main makes it: a DAS08 at board 1 behind another board, the sample image, and
    /// channel 0 going from 3000 to 2181 counts seven seconds in, after the first zero.
    /// </summary>
    public class ReaderRun
    {
        internal readonly CalmeVia Reader;
        internal readonly string[] Dump;

        public ReaderRun()
        {
            string path = Path.Combine(Path.GetTempPath(), "calmevia-dump.csv");
            // Two names put the DAS08 at board 1, behind the PCI-DIO24 at board 0.
            Environment.SetEnvironmentVariable("MCCDAQ_BOARDS", "PCI-DIO24,PCI-DAS08");
            Environment.SetEnvironmentVariable("MCCDAQ_EEPROM", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eeprom.txt"));
            // Only channel 0 is listed; the stub reads every other channel as 0.
            Environment.SetEnvironmentVariable("MCCDAQ_AIN", "3000");
            // The timer fires once, 7000 ms after creation, and is disposed when the run returns,
            // so the level changes only if the run lasts that long.
            using (new Timer(_ => Environment.SetEnvironmentVariable("MCCDAQ_AIN", "2181"), null, 7000, Timeout.Infinite))
            {
                Reader = ReaderTests.RunAnswered(path);
            }
            Dump = File.ReadAllLines(path);
        }
    }

    public class ReaderTests : IClassFixture<ReaderRun>
    {
        private readonly ReaderRun run;

        public ReaderTests(ReaderRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// Waits for the window titled title, then types typed, if any, and Return into it.
        /// </summary>
        internal static Process Answer(string title, string typed)
        {
            string type = typed == null ? "" : " && xdotool type '" + typed + "'";
            // timeout 120 bounds the wait, --sync blocks until the window exists, and a 2 s sleep
            // precedes the keys; the process exits non-zero if the window never shows.
            return Process.Start(new ProcessStartInfo("bash", "-c \"timeout 120 xdotool search --sync --name '" + title
                + "' >/dev/null && sleep 2" + type + " && xdotool key Return\"") { UseShellExecute = false });
        }

        /// <summary>
        /// Starts the reader as Main does, saves its dump to path and halts its data thread.
        /// </summary>
        internal static CalmeVia RunAnswered(string path)
        {
            // Deleting first means the file read afterwards can only come from this run;
            // File.Delete does nothing when the file is absent.
            File.Delete(path);
            // The answerer is started before the reader is constructed so that it is already
            // waiting when the save dialog appears.
            using (Process answer = Answer("Save EVTARA-200 raw data", path))
            {
                CalmeVia reader = new CalmeVia(null);
                reader.Pause();
                answer.WaitForExit();
                return reader;
            }
        }

        private static List<int[]> Parse(IEnumerable<string> lines)
        {
            // Each line becomes its comma-separated integers; a blank line would throw in
            // int.Parse, so callers leave out the separator line.
            return lines.Select(l => l.Split(',').Select(int.Parse).ToArray()).ToList();
        }

        [Fact]
        public void The_dump_saves_both_runs_with_the_reader_identity()
        {
            // 10000 lines of the first run, one blank separator, then 10000 of the paced run.
            Assert.Equal(20001, run.Dump.Length);
            Assert.Equal("", run.Dump[10000]);
            List<int[]> first = Parse(run.Dump.Take(10000));
            List<int[]> paced = Parse(run.Dump.Skip(10001));
            // The first run must see only 3000, so it lies wholly before the timer; the paced run
            // sees the switch and ends on 2181.
            Assert.All(first, l => Assert.Equal(3000, l[1]));
            Assert.All(paced, l => Assert.Contains(l[1], new[] { 3000, 2181 }));
            Assert.Equal(2181, paced.Last()[1]);
            Assert.All(first.Concat(paced), l => Assert.Contains(l[2], new[] { 0, 100 }));
            Assert.Contains(paced, l => l[2] == 100);
            Assert.Contains(paced, l => l[2] == 0);
            Assert.True(paced.Last()[0] - paced[0][0] >= 10000);
            Assert.Equal("EVT200", run.Reader.Model);
            Assert.Equal("0417", run.Reader.SN);
            Assert.Equal(new[] { "405", "525", "630" }, new[] { run.Reader.WL1, run.Reader.WL2, run.Reader.WL3 });
            // 1.5 comes from the image's gain field rather than the configured 1.9.
            Assert.Equal(1.5, run.Reader.rdrGain);
        }

        [Fact]
        public void The_data_thread_measures_the_changed_level_against_the_first_zero()
        {
            // 819 / 409.5 = 2, and dividing by the gain 1.5 gives about 1.333, which A1 to A3 must
            // each match to 9 decimals.
            double absorbance = (3000 - 2181) / 409.5 / 1.5;
            // All three equal 2181 although only channel 0 is set, since the stub gives 0 on every
            // other channel.
            Assert.Equal(new[] { 2181, 2181, 2181 }, new[] { run.Reader.raw1, run.Reader.raw2, run.Reader.raw3 });
            Assert.Equal(absorbance, run.Reader.A1, 9);
            Assert.Equal(absorbance, run.Reader.A2, 9);
            Assert.Equal(absorbance, run.Reader.A3, 9);
            Assert.Equal(0, run.Reader.MeasurementWL1, 9);
            Assert.Equal(0, run.Reader.MeasurementWL2, 9);
        }

        [Fact]
        public void The_reader_inputs_answer_both_ways_after_a_run()
        {
            // Channel 7 at 3001 counts reads as present and at 3000 as absent, so the limit lies
            // between the two.
            Environment.SetEnvironmentVariable("MCCDAQ_AIN", "0,0,0,0,0,0,0,3001");
            Assert.True(run.Reader.IsDosimterPresent());
            Environment.SetEnvironmentVariable("MCCDAQ_AIN", "0,0,0,0,0,0,0,3000");
            Assert.False(run.Reader.IsDosimterPresent());
            // A value of 1 drives the stub's bit 1 Low, which the reader reports as pushed;
            // removing the variable reads High.
            Environment.SetEnvironmentVariable("MCCDAQ_BUTTON", "1");
            Assert.True(run.Reader.IsButtonPushed());
            Environment.SetEnvironmentVariable("MCCDAQ_BUTTON", null);
            Assert.False(run.Reader.IsButtonPushed());
        }

        [Fact]
        public void An_erased_gain_field_gives_the_configured_gain()
        {
            // A single board at 0 and no image file leave the stub's EEPROM all 0xFF, the erased
            // state.
            Environment.SetEnvironmentVariable("MCCDAQ_BOARDS", "PCI-DAS08");
            Environment.SetEnvironmentVariable("MCCDAQ_EEPROM", null);
            CalmeVia reader = RunAnswered(Path.Combine(Path.GetTempPath(), "calmevia-erased.csv"));
            Assert.Equal(CalmeViaProgram.Default.Gain, reader.rdrGain);
        }

        [Fact]
        public void Without_a_DAS08_the_program_says_so_and_ends_with_no_dump()
        {
            // Runs the built program in its own process so the test can check that it ends by
            // itself after the Check Board dialog.
            ProcessStartInfo start = new ProcessStartInfo("mono", "CalmeVia.exe") { UseShellExecute = false };
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.EnvironmentVariables["MCCDAQ_BOARDS"] = "PCI-DIO24";
            using (Process program = Process.Start(start))
            using (Process answer = Answer("Check Board", null))
            {
                answer.WaitForExit();
                // A program still running after 20 s is killed so that it does not outlive the
                // test.
                bool ended = program.WaitForExit(20000);
                if (!ended)
                {
                    program.Kill();
                }
                // Exit code 0 shows the dialog was found within the 120 s limit and answered.
                Assert.Equal(0, answer.ExitCode);
                Assert.True(ended);
            }
        }
    }
}
