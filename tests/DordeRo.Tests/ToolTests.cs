/*
 * Drives ToolStatus, CycleDataManager and InterfaceDll against one tool. The tool's settings and
 * three cycle records are written to a temporary file named by DORDERO_TOOL_FILE before any test
 * here runs. Each test that talks to the tool first calls ConnectAsync, which finds the port
 * reporting AppType.App and logs in there. Expected values are worked out from the file's numbers.
 * The tests share the connection and the tool clock, and the assembly runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DordeRo.ToolInterface;
using Xunit;

namespace DordeRo.Tests
{
    /// <summary>
    /// The tool jobs through InterfaceDll against the device stand-in (stubs/Interface), which
    /// simulates the tool described below.
    /// </summary>
    public class ToolTests
    {
        /// <summary>
        /// The tool clock runs this many seconds ahead of the PC. ToolStatusReadsTheDescribedTool
        /// checks this, and ClockSetIsReadBack restores it.
        /// </summary>
        private const int ClockOffsetSeconds = 600;
        private static readonly DateTime Day = new DateTime(2024, 5, 14);
        private static readonly DateTime FirstCycleTime = Day.AddHours(9.5);

        static ToolTests()
        {
            string path = Path.Combine(Path.GetTempPath(), "dordero-test-tool.txt");
            File.WriteAllText(path, string.Join("\n",
                "# a GPH tool with three cycles, the last at midnight after Day",
                "port 4",
                "serial SN-4711",
                "firmware 2.3.1",
                "variant 2",
                "desired_pressure 700",
                "deviation_low 3",
                "deviation_high 10",
                "service_counter 520",
                "service_limit 500",
                "operating_time 7384",
                $"clock_offset {ClockOffsetSeconds}",
                $"cycle {Unix(FirstCycleTime)} 9 700 702.5 31.5 18.25 / 0 10 1000 2000 3000 / 1 10 7000 7020 / 3 100 50000 1000",
                $"cycle {Unix(Day.AddHours(14))} 0 700 690 30 18 / 0 10 100 / 0 10 / 0 10",
                $"cycle {Unix(Day.AddDays(1))} 0 700 705 29 17.5 / 0 10 100 / 0 10 / 0 10"));
            // Set in the static constructor so the path is in place before the first test
            // connects.
            Environment.SetEnvironmentVariable("DORDERO_TOOL_FILE", path);
        }

        /// <summary>
        /// A DateTime of unspecified kind counts as local here, so the file holds the Unix seconds
        /// of local times such as 09:30 on Day.
        /// </summary>
        private static long Unix(DateTime localTime) => new DateTimeOffset(localTime).ToUnixTimeSeconds();

        private static async Task ConnectAsync()
        {
            var ports = new byte[5];
            byte found = await InterfaceDll.GetComPortAsync(ports, (uint)ports.Length);
            var appTypes = new AppType[found];
            await InterfaceDll.GetAppTypeAsync(appTypes, (uint)appTypes.Length);
            // If no port reports AppType.App, IndexOf gives -1 and indexing ports with it throws.
            int toolIndex = Array.IndexOf(appTypes, AppType.App);
            await InterfaceDll.ConnectAsUserAsync(ports[toolIndex], IxdalinTool.USER_NAME);
        }

        [Fact]
        public async Task ToolStatusReadsTheDescribedTool()
        {
            await ConnectAsync();
            var status = new ToolStatus(null!);

            await status.InitialUpdateAsync();
            await status.PeriodicUpdateAsync();

            Assert.Equal("SN-4711", status.SerialNumber);
            Assert.Equal("2.3.1", status.FwVersion);
            Assert.Equal(DeviceVariant.GPH, status.DeviceVariant);
            Assert.Equal("GPH 18V-60", status.ToolName);
            // The limits are the desired 700 less 3 percent and plus 10 percent, which gives 679
            // and 770.
            Assert.Equal(679f, status.DesiredPressureLimitL, 3);
            Assert.Equal(770f, status.DesiredPressureLimitH, 3);
            // Service limit 500 minus counter 520 gives -20, so the count goes negative once the
            // counter passes the limit.
            Assert.Equal(-20, status.CyclesBeforeService);
            // 7384 seconds of operating time is 2 h 3 min 4 s.
            Assert.Equal(new TimeSpan(2, 3, 4), status.TotalRunningTime);
            Assert.Equal(3u, status.TotalCycleCount);
            TimeSpan toolClockAhead = status.ToolTime!.Value - DateTime.Now;
            // Allows up to five seconds below the offset and one above.
            Assert.InRange(toolClockAhead.TotalSeconds, ClockOffsetSeconds - 5, ClockOffsetSeconds + 1);
        }

        [Fact]
        public async Task DateInformationGivesTheDaysCycleRange()
        {
            await ConnectAsync();
            var manager = new CycleDataManager();

            DateInformation day = await manager.GetDateInformationAsync(Day);
            Assert.True(day.HasAnyEntries);
            // IndexHigh is one past the day's last cycle. Cycles 0 and 1 fall on Day, giving 0 to
            // 2, and the midnight cycle 2 alone gives 2 to 3 for the next day.
            Assert.Equal(0u, day.IndexLow);
            Assert.Equal(2u, day.IndexHigh);

            DateInformation nextDay = await manager.GetDateInformationAsync(Day.AddDays(1));
            Assert.Equal(2u, nextDay.IndexLow);
            Assert.Equal(3u, nextDay.IndexHigh);

            Assert.False((await manager.GetDateInformationAsync(Day.AddDays(-1))).HasAnyEntries);
        }

        [Fact]
        public async Task CycleDataIsReadFromTheRecord()
        {
            // Error texts come from the loaded translation, so English is fixed here.
            Translation.Instance.LoadTranslation("en");
            await ConnectAsync();
            var manager = new CycleDataManager();

            CycleData cycle = await manager.GetCycleDataAsync(0);

            Assert.True(cycle.IsValid);
            Assert.Equal(FirstCycleTime, cycle.Timestamp);
            Assert.Equal(700f, cycle.DesiredPressure);
            Assert.Equal(702.5f, cycle.MaxPressure);
            Assert.Equal(31.5f, cycle.BoardTemperature);
            Assert.Equal(18.25f, cycle.BatteryVoltage);
            Assert.Equal("Board temperature, Pressure", cycle.ErrorMessages);
            // Steps of 5, 10 and 40 ms, one time axis across the three sections.
            Assert.Equal(new[] { 0f, 0.005f, 0.010f, 0.015f, 0.025f, 0.035f, 0.075f }, cycle.Points.Select(p => p.Time), new FloatComparer());
            Assert.Equal(new[] { 100f, 200f, 300f, 700f, 702f, 500f, 10f }, cycle.Points.Select(p => p.Pressure), new FloatComparer());
            // The cycle time equals the time of the last point.
            Assert.Equal(0.075f, cycle.CycleTime, 4);

            // Only indices 0 to 2 exist, so index 3 comes back invalid with the translated
            // invalid-entry text.
            CycleData missing = await manager.GetCycleDataAsync(3);
            Assert.False(missing.IsValid);
            Assert.Equal(Translation.Instance.InvalidEntry, missing.ErrorMessages);
        }

        [Fact]
        public async Task ClockSetIsReadBack()
        {
            await ConnectAsync();
            uint hourAgo = (uint)DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds();
            try
            {
                await InterfaceDll.SetDateAsync(hourAgo);
                Assert.InRange(await InterfaceDll.GetDateAsync(), hourAgo, hourAgo + 2);
            }
            finally
            {
                // Puts the clock back to now plus the offset, so later tool-time checks still find
                // it ten minutes ahead.
                await InterfaceDll.SetDateAsync((uint)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffsetSeconds));
            }
        }

        [Fact]
        public async Task CallsFailWithoutAConnection()
        {
            await InterfaceDll.DisconnectAsync();

            await Assert.ThrowsAsync<InterfaceDllException>(() => InterfaceDll.GetSerialNumberAsync(new StringBuilder(32), 32));
            // Connecting to port 5, which the description does not use, also throws.
            await Assert.ThrowsAsync<InterfaceDllException>(() => InterfaceDll.ConnectAsUserAsync(5, IxdalinTool.USER_NAME));
        }

        private class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float x, float y) => Math.Abs(x - y) < 1e-4f;
            /// <summary>
            /// Every value gets the same hash, since values within the 1e-4 tolerance must hash
            /// alike.
            /// </summary>
            public int GetHashCode(float obj) => 0;
        }
    }
}
