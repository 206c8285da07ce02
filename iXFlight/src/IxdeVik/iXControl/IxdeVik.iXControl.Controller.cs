/*
 * Declares the native calls into the iXControl library and wraps a few of them. These cover
 * capture triggering, readiness and flag checks, and power switching for the camera and
 * accessories. Whether the hardware and power control are present is probed lazily, on a separate
 * background thread that the caller waits for, and the result is cached. RecheckStatus and
 * SetLoggerEnforceFTDI first call into the native library and then replace the cached probe, so
 * the next read probes again. A native timer is created into a TimerSafeFileHandle, run with a
 * period and callback, and stopped; releasing the handle disposes the native timer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxdeVik.iXControl
{
    public static class Controller
    {
        private const string Dll = "P1iXControlCpp64.dll";

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern Result iXControl_CheckAvailable();

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern Result iXControl_CheckPowerControlAvailable();

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_TriggerCapture();

        
        /// <summary>
        /// Calls that take a ref UInt16 return their answer in that value, and report the outcome
        /// of the call itself through the returned Result.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_CheckSystemReady(ref UInt16 pReady);

        /// <summary>
        /// Check if the MEP has been activated. It will be reset afterwards.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_CheckAndResetMepFlag(ref UInt16 pWasSet);



        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_EnableForcedBlackUpdate();

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_DisableForcedBlackUpdate();

        /// <summary>
        /// Indicate whether a foced black update is used or not.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_CheckForcedBlackUpdate(ref UInt16 pEnable);

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_WakeCamera();

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_EnableCameraPower();

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_DisableCameraPower();

        /// <summary>
        /// Indicate whether camera power is on or not.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_CheckCameraPower(ref UInt16 pEnable);

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_EnableAccessoriesPower();

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_DisableAccessoriesPower();

        /// <summary>
        /// Indicate whether accessories power is on or not.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_CheckAccessoriesPower(ref UInt16 pEnable);

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern Result iXControl_CloseDevice();

        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_ResetComPort();
        

        /// <summary>
        /// Recheck if iXControl hardware has been connected during the session
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void iXControl_RecheckStatus();


        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void iXControl_EnforceFTDI();


        
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_GetPortStatus(ref UInt16 pStatus);

        /// <summary>
        /// Reached only through SetLogger, which always passes a zero context.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void iXControl_SetLogger(IntPtr context, IXCTRL_Loger logger);


        /// <summary>
        /// The marshaller builds the handle through TimerSafeFileHandle's private parameterless
        /// constructor.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_CreateTimer(out TimerSafeFileHandle pTimer, IntPtr context);

        /// <summary>
        /// The onTick delegate is handed to native code as a function pointer, so the caller must
        /// keep a reference to it for as long as the timer can fire.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_RunTimer(TimerSafeFileHandle timer, ulong periodMs, IXCTRL_TimerCallback onTick);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result iXControl_StopTimer(TimerSafeFileHandle timer);

        /// <summary>
        /// Internal, and takes the raw pointer, because it is called from
        /// TimerSafeFileHandle.ReleaseHandle.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Result iXControl_DisposeTimer(IntPtr timerHandler);


        private struct HardwareStatus
        {
            public bool IsHardwareEnabled;
            public bool IsPowerControlEnabled;
        }

        /// <summary>
        /// ExecutionAndPublication lets only one thread run the probe while other readers wait for
        /// its result. The calling thread blocks on Join until both native checks finish. Both
        /// results start as Result.Error, so a flag is true only when its check returns Success.
        /// </summary>
        private static Lazy<HardwareStatus> CreateStatusChecker()
        {
            return new Lazy<HardwareStatus>(() =>
            {
                Result hardwareState = Result.Error;
                Result powerControlState = Result.Error;

                var worker = new System.Threading.Thread(() =>
                {
                    hardwareState = iXControl_CheckAvailable();
                    powerControlState = iXControl_CheckPowerControlAvailable();
                });
                worker.IsBackground = true;
                worker.Start();
                worker.Join();

                return new HardwareStatus
                {
                    IsHardwareEnabled = hardwareState == Result.Success,
                    IsPowerControlEnabled = powerControlState == Result.Success
                };
            }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <summary>
        /// Being lazy, nothing is probed until HasHardware or HasPowerControlHardware is first
        /// read.
        /// </summary>
        private static Lazy<HardwareStatus> _hardwareChecker = CreateStatusChecker();

        /// <summary>
        /// Both properties share one probe, so reading either of them runs both native checks.
        /// </summary>
        public static bool HasHardware => _hardwareChecker.Value.IsHardwareEnabled;
        public static bool HasPowerControlHardware => _hardwareChecker.Value.IsPowerControlEnabled;

        public static Result CloseDevice() => iXControl_CloseDevice();

        /// <summary>
        /// The native recheck runs first, and the cache is replaced afterwards, so the next
        /// property read probes again and sees the rechecked state.
        /// </summary>
        public static void RecheckStatus()
        {
            iXControl_RecheckStatus();
            _hardwareChecker = CreateStatusChecker();
        }

        public static void SetLoggerEnforceFTDI()
        {
            iXControl_EnforceFTDI();
            _hardwareChecker = CreateStatusChecker();
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IXCTRL_Loger(IntPtr context, string line);
        /// <summary>
        /// The library keeps the function pointer but this wrapper does not store the delegate, so
        /// the caller must keep it alive.
        /// </summary>
        public static void SetLogger(IXCTRL_Loger logger) => iXControl_SetLogger(IntPtr.Zero, logger);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IXCTRL_TimerCallback(IntPtr context, ref TimerStatus timerStatus);

        /// <summary>
        /// Native code fills this struct, so the field order and types must match its native
        /// layout.
        /// </summary>
        public struct TimerStatus
        {
            public readonly Result triggerStatus;
            public readonly Int16 isMoboGpioSupported;
            public readonly Int16 triggerHour;
            public readonly Int16 triggerMinute;
            public readonly Int16 triggerSecond;
            public readonly Int16 triggerMilliseconds;
        }
    }
    /// <summary>
    /// A handle of 0 or -1 counts as invalid and is never released. base(true) makes this wrapper
    /// own the handle, and ReleaseHandle reports success only when the native dispose returns
    /// Success.
    /// </summary>
    public class TimerSafeFileHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        private TimerSafeFileHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle() => Controller.iXControl_DisposeTimer(handle) == Result.Success;
    }
}
