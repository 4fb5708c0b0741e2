/*
 * Pairs each native entry point with an async wrapper that runs it through DoDllFunctionAsync.
 * Wrappers with out results declare a local, let the lambda write it on a worker thread, and
 * return it after the await, so the value is read only once the call has finished. Buffers and
 * string builders passed in are filled by the native side, and the length arguments tell it how
 * much room there is. The lock is static, so calls from every part of the process queue behind one
 * another.
 */
using Nito.AsyncEx;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace DordeRo.ToolInterface
{
    /// <summary>
    /// Wrappers around the native tool DLL. Every call is serialized and followed by a fixed pause,
    /// and any status other than DLL_OK becomes an InterfaceDllException.
    /// </summary>
    public static class InterfaceDll
    {
        /// <summary>
        /// Size of the buffer a history record is read into before CycleData parses it.
        /// </summary>
        public const int HISTORY_ENTRY_BUFFER_SIZE = 255;
        /// <summary>
        /// Passed as the ui32TimeoutMs argument of the history calls, so the value is in
        /// milliseconds.
        /// </summary>
        public const int HISTORY_ENTRY_TIMEOUT = 3000;
        /// <summary>
        /// Milliseconds waited after each native call while the lock is still held.
        /// </summary>
        public const int WAIT_AFTER_EACH_CALL = 50;

        /// <summary>
        /// AsyncLock from Nito.AsyncEx is awaited rather than blocked on, so queued callers hold no
        /// thread while they wait.
        /// </summary>
        private static readonly AsyncLock interfaceDllLock = new AsyncLock();

        /// <summary>
        /// Relative path from which the runtime loads the native library for every import below.
        /// </summary>
        private const string DLL_NAME = "dll/Interface.dll";
        private const CallingConvention CALLING_CONVENTION = CallingConvention.Cdecl;

#pragma warning disable IDE1006 // Missing prefix: _
        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetComPort(byte[] foundPorts, uint maxPorts, out byte numberOfFoundPorts);
        public static async Task<byte> GetComPortAsync(byte[] foundPorts, uint maxPorts)
        {
            byte ret = 0;
            // The third output is the count of ports written into foundPorts, and that count is
            // what this wrapper returns.
            await DoDllFunctionAsync(() => GetComPort(foundPorts, maxPorts, out ret));
            return ret;
        }

        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetAppType(AppType[] foundAppTypes, uint maxPorts);
        /// <param name="foundAppTypes">array of app types for all found devices. Size must match GetComPort output</param>
        /// <param name="maxPorts">length of foundAppTypes array. Maximum considered port</param>
        public static async Task GetAppTypeAsync(AppType[] foundAppTypes, uint maxPorts) =>
            await DoDllFunctionAsync(() => GetAppType(foundAppTypes, maxPorts));

        
        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS ConnectAsUser(byte bComPort, [MarshalAs(UnmanagedType.LPStr)]string user);
        public static async Task ConnectAsUserAsync(byte bComPort, string user) =>
            await DoDllFunctionAsync(() => ConnectAsUser(bComPort, user));


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS Disconnect();
        /// <summary>
        /// Passes ignoreError as true, so a failing status never throws. The connect loop calls
        /// this before every connection attempt.
        /// </summary>
        public static async Task DisconnectAsync() =>
            await DoDllFunctionAsync(Disconnect, true);


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetHistoryRecordByCycleIdx(uint cycleIndex, byte[] buffer, uint ui32TimeoutMs);
        /// <param name="buffer">HISTORY_ENTRY_BUFFER_SIZE long, returned buffer</param>
        public static async Task GetHistoryRecordByCycleIdxAsync(uint cycleIndex, byte[] buffer, uint ui32TimeoutMs) =>
            await DoDllFunctionAsync(() => GetHistoryRecordByCycleIdx(cycleIndex, buffer, ui32TimeoutMs));


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetProcessCounter(out uint processCounter);
        public static async Task<uint> GetProcessCounterAsync()
        {
            // The value is returned only after a call that reported DLL_OK, because any other
            // status throws before this return.
            uint ret = 0;
            await DoDllFunctionAsync(() => GetProcessCounter(out ret));
            return ret;
        }
        

        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetMaxOperatingTime(out uint maxOperatingTime);
        public static async Task<uint> GetMaxOperatingTimeAsync()
        {
            uint ret = 0;
            await DoDllFunctionAsync(() => GetMaxOperatingTime(out ret));
            return ret;
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetServiceLimit(out uint serviceLimit);
        public static async Task<uint> GetServiceLimitAsync()
        {
            uint ret = 0;
            await DoDllFunctionAsync(() => GetServiceLimit(out ret));
            return ret;
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetDeviceVariant(out DeviceVariant deviceVariant);
        public static async Task<DeviceVariant> GetDeviceVariantAsync()
        {
            DeviceVariant ret = DeviceVariant.None;
            await DoDllFunctionAsync(() => GetDeviceVariant(out ret));
            return ret;
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetDesiredPressure(out float desiredPressure);
        /// <returns>Bar</returns>
        public static async Task<float> GetDesiredPressureAsync()
        {
            float ret = 0;
            await DoDllFunctionAsync(() => GetDesiredPressure(out ret));
            return ret;
        }

        
        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetPressureDeviationL(out float pressureDeviationL);
        /// <returns>Percent of the desired pressure</returns>
        public static async Task<float> GetPressureDeviationLAsync()
        {
            float ret = 0;
            await DoDllFunctionAsync(() => GetPressureDeviationL(out ret));
            return ret;
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetPressureDeviationH(out float pressureDeviationH);
        /// <returns>Percent of the desired pressure</returns>
        public static async Task<float> GetPressureDeviationHAsync()
        {
            float ret = 0;
            await DoDllFunctionAsync(() => GetPressureDeviationH(out ret));
            return ret;
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetHistoryRange(uint timeLow, uint timeHigh, out uint indexLow, out uint indexHigh, uint ui32TimeoutMs);
        /// <summary>
        /// Both indexes come back as one tuple. DateInformation treats a high index above the low
        /// one as having entries.
        /// </summary>
        public static async Task<(uint, uint)> GetHistoryRangeAsync(uint timeLow, uint timeHigh, uint ui32TimeoutMs)
        {
            uint indexLow = 0;
            uint indexHigh = 0;
            // The lambda writes both locals through out parameters before the tuple is built.
            await DoDllFunctionAsync(() => GetHistoryRange(timeLow, timeHigh, out indexLow, out indexHigh, ui32TimeoutMs));
            return (indexLow, indexHigh);
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetSerialNumber(StringBuilder serialNumber, uint maxLength);
        /// <summary>
        /// The marshaler sizes the native buffer from the StringBuilder's capacity, so callers
        /// should give it a capacity of at least maxLength.
        /// </summary>
        public static async Task GetSerialNumberAsync(StringBuilder serialNumber, uint maxLength) =>
            await DoDllFunctionAsync(() => GetSerialNumber(serialNumber, maxLength));


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetServiceCounter(out uint serviceCounter);
        public static async Task<uint> GetServiceCounterAsync()
        {
            uint ret = 0;
            await DoDllFunctionAsync(() => GetServiceCounter(out ret));
            return ret;
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetDate(out uint unixTimeStamp);
        /// <summary>
        /// Returns Unix seconds, the same unit SetDate takes.
        /// </summary>
        public static async Task<uint> GetDateAsync()
        {
            uint ret = 0;
            await DoDllFunctionAsync(() => GetDate(out ret));
            return ret;
        }


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS SetDate(uint unixTimeStamp);
        /// <summary>
        /// IxdalinTool passes the current UTC time here as Unix seconds.
        /// </summary>
        public static async Task SetDateAsync(uint timeStamp) =>
            await DoDllFunctionAsync(() => SetDate(timeStamp));


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS GetFwVersion(StringBuilder version, uint maxLength);
        public static async Task GetFwVersionAsync(StringBuilder version, uint maxLength) =>
            await DoDllFunctionAsync(() => GetFwVersion(version, maxLength));


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS KeepAlive();
        /// <summary>
        /// Called once per loop pass while the tool is connected.
        /// </summary>
        public static async Task KeepAliveAsync() =>
            await DoDllFunctionAsync(KeepAlive);


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS ResetHistoryTime();
        public static async Task ResetHistoryTimeAsync() =>
            await DoDllFunctionAsync(ResetHistoryTime);


        [DllImport(DLL_NAME, CallingConvention = CALLING_CONVENTION)]
        private static extern E_DLL_STATUS ResetHistoryIndex();
        public static async Task ResetHistoryIndexAsync() =>
            await DoDllFunctionAsync(ResetHistoryIndex);

#pragma warning restore IDE1006

        /// <summary>
        /// CallerMemberName fills methodName with the calling wrapper's name, such as
        /// GetProcessCounterAsync, and the exception message names it.
        /// </summary>
        private static async Task DoDllFunctionAsync(Func<E_DLL_STATUS> dllFunction, bool ignoreError = false, [CallerMemberName]string methodName = "")
        {
            // lock to prevent two concurrent calls
            using (await interfaceDllLock.LockAsync())
            {
                // Task.Run keeps the blocking native call off the caller's thread. If the call
                // itself throws, the exception propagates from here and the using block still
                // releases the lock.
                var status = await Task.Run(dllFunction);
                // Runs before the status check, so failing calls also wait out the pause before
                // the lock is released.
                await Task.Delay(WAIT_AFTER_EACH_CALL);
                // Only DLL_OK counts as success. When ignoreError is true, the status is
                // discarded.
                if (ignoreError == false && status != E_DLL_STATUS.DLL_OK)
                    throw new InterfaceDllException(status, methodName);
            }
        }
    }
}
