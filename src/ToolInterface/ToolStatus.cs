/*
 * Holds observable status values of a connected tool for data binding, each set through
 * SetProperty. InitialUpdateAsync reads identity, variant and pressure limits once;
 * PeriodicUpdateAsync refreshes counters and clock. Reset clears the identity and counter values.
 * The awaits in each update run one after another, so values are assigned in a fixed order.
 */
using System;
using System.Threading.Tasks;
using MvvmHelpers;

namespace DordeRo.ToolInterface
{
    public class ToolStatus : ObservableObject
    {
        private string _SerialNumber;
        private string _ToolName;
        private TimeSpan? _TotalRunningTime;
        private uint? _TotalCycleCount;
        private DateTime? _ToolTime;
        private string _FwVersion;
        private int? _CyclesBeforeService;
        private float _DesiredPressureLimitH;
        private float _DesiredPressureLimitL;
        private DeviceVariant _DeviceVariant;
        /// <summary>
        /// Defaults used until InitialUpdateAsync reads the tool's percentages.
        /// </summary>
        private float _PressureDeviationL = 3f;
        private float _PressureDeviationH = 10f;

        public ToolStatus(IxdalinTool ixdalinTool) => IxdalinTool = ixdalinTool;

        /// <summary>
        /// Nulls the identity and counter properties. DeviceVariant and the pressure values keep
        /// their last values.
        /// </summary>
        public void Reset()
        {
            SerialNumber = null;
            FwVersion = null;
            TotalCycleCount = null;
            TotalRunningTime = null;
            ToolTime = null;
            CyclesBeforeService = null;
            ToolName = null;
        }

        public async Task InitialUpdateAsync()
        {
            // Runs before any other read in the sequence.
            await InterfaceDll.ResetHistoryIndexAsync();

            // The builder's capacity of 32 is passed as the buffer size to each string read. It is
            // cleared between reads so results do not run together.
            var sb = new System.Text.StringBuilder(32);
            await InterfaceDll.GetSerialNumberAsync(sb, (uint)sb.Capacity);
            SerialNumber = sb.ToString();
            sb.Clear();
            await InterfaceDll.GetFwVersionAsync(sb, (uint)sb.Capacity);
            FwVersion = sb.ToString();
            sb.Clear();
            var deviceVariant = await InterfaceDll.GetDeviceVariantAsync();
            // Any variant value not listed here throws InvalidOperationException before
            // DeviceVariant is assigned.
            ToolName = deviceVariant switch
            {
                DeviceVariant.None => null,
                DeviceVariant.GKH => "GKH 18V-50",
                DeviceVariant.GLH => "GLH 18V-60",
                DeviceVariant.GPH => "GPH 18V-60",
                DeviceVariant.Error => "unknown",
                _ => throw new InvalidOperationException(),
            };
            DeviceVariant = deviceVariant;

            var desiredPressure = await InterfaceDll.GetDesiredPressureAsync();
            var pressureDeviationL = await InterfaceDll.GetPressureDeviationLAsync();
            var pressureDeviationH = await InterfaceDll.GetPressureDeviationHAsync();
            PressureDeviationL = pressureDeviationL;
            PressureDeviationH = pressureDeviationH;
            // Deviations are percentages of the desired pressure: desired 100 with L = 3 and H =
            // 10 gives limits 97 and 110.
            DesiredPressureLimitL = desiredPressure * (1f - pressureDeviationL / 100f);
            DesiredPressureLimitH = desiredPressure * (1f + pressureDeviationH / 100f);
        }

        /// <summary>
        /// Called repeatedly; each property changes only if its new value differs.
        /// </summary>
        public async Task PeriodicUpdateAsync()
        {
            var serviceCounter = await InterfaceDll.GetServiceCounterAsync();
            var serviceLimit = await InterfaceDll.GetServiceLimitAsync();
            // Remaining cycles before service is the limit minus the counter: limit 5000 and
            // counter 4200 give 800.
            CyclesBeforeService = (int)(serviceLimit - serviceCounter);

            var totalRunningTime = await InterfaceDll.GetMaxOperatingTimeAsync();
            // The tool reports running time in seconds.
            TotalRunningTime = TimeSpan.FromSeconds(totalRunningTime);

            TotalCycleCount = await InterfaceDll.GetProcessCounterAsync();

            var timestamp = await InterfaceDll.GetDateAsync();
            // The tool clock is read as Unix seconds and converted to local time for display.
            ToolTime = DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
        }

        #region Properties
        public DeviceVariant DeviceVariant
        {
            get => _DeviceVariant;
            // SetProperty stores the value and raises a change notification only when it differs
            // from the current one. The same holds for every property below.
            set => SetProperty(ref _DeviceVariant, value);
        }

        public float DesiredPressureLimitL
        {
            get => _DesiredPressureLimitL;
            set => SetProperty(ref _DesiredPressureLimitL, value);
        }

        public float PressureDeviationL
        {
            get => _PressureDeviationL;
            set => SetProperty(ref _PressureDeviationL, value);
        }

        public float PressureDeviationH
        {
            get => _PressureDeviationH;
            set => SetProperty(ref _PressureDeviationH, value);
        }

        public float DesiredPressureLimitH
        {
            get => _DesiredPressureLimitH;
            set => SetProperty(ref _DesiredPressureLimitH, value);
        }

        public string SerialNumber
        {
            get => _SerialNumber;
            set => SetProperty(ref _SerialNumber, value);
        }

        public string ToolName
        {
            get => _ToolName;
            set => SetProperty(ref _ToolName, value);
        }

        public int? CyclesBeforeService
        {
            get => _CyclesBeforeService;
            set => SetProperty(ref _CyclesBeforeService, value);
        }

        public string FwVersion
        {
            get => _FwVersion;
            set => SetProperty(ref _FwVersion, value);
        }

        public uint? TotalCycleCount
        {
            get => _TotalCycleCount;
            set => SetProperty(ref _TotalCycleCount, value);
        }

        public TimeSpan? TotalRunningTime
        {
            get => _TotalRunningTime;
            set => SetProperty(ref _TotalRunningTime, value);
        }

        public DateTime? ToolTime
        {
            get => _ToolTime;
            set => SetProperty(ref _ToolTime, value);
        }

        public IxdalinTool IxdalinTool { get; }
        #endregion
    }
}
