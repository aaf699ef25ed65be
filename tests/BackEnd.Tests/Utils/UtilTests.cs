/*
 * Checks the machine helpers of Util, the formatting and link helpers of Helper, and the hash of
 * DriveInfoObj. CommandTests checks the command lines Util runs for shutdown and boot scheduling,
 * and the MAC lookup. Those tests put stubs/bin first on PATH through UtilsEnv.UseStandIns.
 * WaitForCalls then polls the returned calls file, because a command may finish after the Util
 * method returns.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using global::Utils;
using Xunit;

namespace BackEnd.Tests.Utils
{
    public class UtilTests
    {
        [Fact]
        public void MachineHelpersAnswerForThisMachine()
        {
            var id = Util.GetPcID();
            // The id is 64 lowercase hex digits and the same on a second call.
            Assert.Matches("^[0-9a-f]{64}$", id);
            Assert.Equal(id, Util.GetPcID());
            Assert.True(Util.PingHost("127.0.0.1"));
            // A local path comes back unchanged.
            Assert.Equal("/tmp/some/file", Util.GetUNCPath("/tmp/some/file"));
            // Two lowercase hex digits per byte, with the leading zero kept.
            Assert.Equal("00ff10", Util.BytesToHex(new byte[] { 0, 255, 16 }));
            // The expected value is fixed, so any change to the hashing breaks this check.
            Assert.Equal(unchecked((int)0xCBF43926), Util.GetHashForString("123456789"));
        }

        [Fact]
        public void FileSizesAreFormattedUpToTerabytes()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture makes the decimal separator a dot, matching the expected
            // strings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 999 stays in bytes, while 1000 already switches to kilobytes although it is
                // divided by 1024. 1536/1024 = 1.5 gives 1.5KB, and 1000/1024 ≈ 0.977 gives 0.98KB
                // after rounding to two places. The largest value ends in TB.
                Assert.Equal("999B", Helper.GetFormattedFilesize(999));
                Assert.Equal("1.5KB", Helper.GetFormattedFilesize(1536));
                Assert.Equal("0.98KB", Helper.GetFormattedFilesize(1000));
                Assert.EndsWith("TB", Helper.GetFormattedFilesize(long.MaxValue));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HelpLinksNameThePage()
        {
            Assert.EndsWith("index.php?page=Import", Helper.GetHelpLink("Import"));
            Assert.EndsWith("index.php?pageId=7", Helper.GetDirectlink(7));
            Assert.EndsWith("pageId=3&download=9", Helper.GetDirectlink(true, 9));
            Assert.EndsWith("/pages/9.avi", Helper.GetDirectlink(false, 9));
        }

        [Fact]
        public void DrivesHashByWhatIdentifiesThem()
        {
            // Local drives hash by signature and volume serial and leave tmpLetter out, so moved
            // hashes like one. Network drives differ by their letter.
            var one = new DriveInfoObj { physical_signature = "1", logical_volSerial = "A" };
            var same = new DriveInfoObj { physical_signature = "1", logical_volSerial = "A" };
            var other = new DriveInfoObj { physical_signature = "1", logical_volSerial = "B" };
            var moved = new DriveInfoObj { physical_signature = "1", logical_volSerial = "A", tmpLetter = "E" };
            var netE = new DriveInfoObj { isNetDrive = true, tmpLetter = "E" };
            var netF = new DriveInfoObj { isNetDrive = true, tmpLetter = "F" };
            Assert.Equal(one.GetHashCode(), same.GetHashCode());
            Assert.NotEqual(one.GetHashCode(), other.GetHashCode());
            Assert.Equal(one.GetHashCode(), moved.GetHashCode());
            Assert.NotEqual(netE.GetHashCode(), netF.GetHashCode());
        }
    }

    /// <summary>
    /// Runs the commands through the stand-ins in stubs/bin, put first on PATH.
    /// </summary>
    [Collection("Global")]
    public class CommandTests
    {
        static string[] WaitForCalls(string calls, int count)
        {
            // Polls up to 100 times, 50 ms apart, until the file exists and has at least count
            // lines, then reads it as it is.
            for (var i = 0; i < 100 && (!File.Exists(calls) || File.ReadAllLines(calls).Length < count); i++)
                Thread.Sleep(50);
            return File.ReadAllLines(calls);
        }

        [Fact]
        public void ShutdownAndBootScheduleGoToTheCommands()
        {
            var calls = UtilsEnv.UseStandIns();
            Util.WindowsShutdown(false);
            // Each command adds one line, so the n-th command is at index n−1.
            Assert.Equal("shutdown /s /t 0", WaitForCalls(calls, 1)[0]);
            Util.ReSchedulePcBoot(7, 5);
            Assert.StartsWith("SCHTASKS.EXE /create /sc ONCE /f /tn FabricaBootEnCours /tr", WaitForCalls(calls, 2)[1]);
            // Hour 7 and minute 5 go in as 07:05:00 after /st, and a date follows /sd.
            Assert.Contains(" /st 07:05:00 /sd ", WaitForCalls(calls, 2)[1]);
            Util.RemovePcBootSchedule();
            Assert.Equal("SCHTASKS.EXE /delete /f /tn FabricaBootEnCours", WaitForCalls(calls, 3)[2]);
        }

        [Fact]
        public void MacAddressComesFromTheArpTable()
        {
            UtilsEnv.UseStandIns();
            var table = Path.Combine(UtilsEnv.TempFolder(), "arp");
            // The table uses the column layout of the Linux ARP table, with one entry for
            // 127.0.0.1.
            File.WriteAllText(table, "IP address       HW type     Flags       HW address            Mask     Device\n" +
                                     "127.0.0.1        0x1         0x2         02:fc:00:00:00:05     *        lo\n");
            Environment.SetEnvironmentVariable("ARP_TABLE", table);
            try
            {
                // The colons of the table become dashes. An address missing from the table, or
                // text that is no address, gives an empty string.
                Assert.Equal("02-fc-00-00-00-05", Util.GetMacAddress("127.0.0.1"));
                Assert.Equal("", Util.GetMacAddress("127.0.0.2"));
                Assert.Equal("", Util.GetMacAddress("no address"));
            }
            finally
            {
                // Cleared so the variable does not reach later tests.
                Environment.SetEnvironmentVariable("ARP_TABLE", null);
            }
        }
    }
}
