/*
 * Stand-in for P1iXControlCpp64.dll, the native library of the iXControl trigger box (a device, not here),
 * which iXFlight/src/IxdeVik/iXControl/IxdeVik.iXControl.Controller.cs imports. It simulates one box:
 * available, with power control, system always ready. Camera power, accessories power and forced black
 * update stay as set (both powers start on); a trigger sets the MEP flag, which CheckAndResetMepFlag
 * reports once and clears. SetLogger keeps the callback and every call is logged through it. A timer that
 * is created and run calls its callback every periodMs from its own thread, with the UTC time of the tick,
 * until it is stopped or disposed. Built off Windows only; on Windows the real library comes with the device.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* The Result codes of IxdeVik/iXControl/Result.cs. */
enum { Success = 0, Error = -1, IoError = -2, HardwareError = -3, InvalidParam = -4, SystemNotReady = -5 };

typedef void (*Logger)(void *context, const char *line);

typedef struct {
    int16_t triggerStatus;
    int16_t isMoboGpioSupported;
    int16_t triggerHour;
    int16_t triggerMinute;
    int16_t triggerSecond;
    int16_t triggerMilliseconds;
} TimerStatus;

typedef void (*TimerCallback)(void *context, TimerStatus *status);

typedef struct {
    void *context;
    pthread_mutex_t lock;
    pthread_cond_t wake;
    pthread_t thread;
    int running;
    uint64_t periodMs;
    TimerCallback onTick;
} Timer;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static Logger g_logger;
static void *g_loggerContext;
static uint16_t g_cameraPower = 1, g_accessoriesPower = 1, g_forcedBlackUpdate, g_mepFlag;

static void log_line(const char *format, ...)
{
    char line[256];
    va_list args;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    pthread_mutex_lock(&g_lock);
    Logger logger = g_logger;
    void *context = g_loggerContext;
    pthread_mutex_unlock(&g_lock);
    if (logger)
        logger(context, line);
}

/* Sets a flag under the lock and logs the call. */
static int16_t set_flag(uint16_t *flag, uint16_t value, const char *name)
{
    pthread_mutex_lock(&g_lock);
    *flag = value;
    pthread_mutex_unlock(&g_lock);
    log_line("%s", name);
    return Success;
}

/* Reads a flag under the lock (and clears it if asked) and logs the call. */
static int16_t read_flag(uint16_t *flag, uint16_t *out, int clear, const char *name)
{
    if (!out)
        return InvalidParam;
    pthread_mutex_lock(&g_lock);
    *out = *flag;
    if (clear)
        *flag = 0;
    pthread_mutex_unlock(&g_lock);
    log_line("%s: %u", name, *out);
    return Success;
}

EXPORT int16_t iXControl_CheckAvailable(void) { log_line("CheckAvailable"); return Success; }
EXPORT int16_t iXControl_CheckPowerControlAvailable(void) { log_line("CheckPowerControlAvailable"); return Success; }
EXPORT int16_t iXControl_TriggerCapture(void) { return set_flag(&g_mepFlag, 1, "TriggerCapture"); }
EXPORT int16_t iXControl_CheckSystemReady(uint16_t *pReady) { uint16_t ready = 1; return read_flag(&ready, pReady, 0, "CheckSystemReady"); }
EXPORT int16_t iXControl_CheckAndResetMepFlag(uint16_t *pWasSet) { return read_flag(&g_mepFlag, pWasSet, 1, "CheckAndResetMepFlag"); }
EXPORT int16_t iXControl_EnableForcedBlackUpdate(void) { return set_flag(&g_forcedBlackUpdate, 1, "EnableForcedBlackUpdate"); }
EXPORT int16_t iXControl_DisableForcedBlackUpdate(void) { return set_flag(&g_forcedBlackUpdate, 0, "DisableForcedBlackUpdate"); }
EXPORT int16_t iXControl_CheckForcedBlackUpdate(uint16_t *pEnable) { return read_flag(&g_forcedBlackUpdate, pEnable, 0, "CheckForcedBlackUpdate"); }
EXPORT int16_t iXControl_WakeCamera(void) { log_line("WakeCamera"); return Success; }
EXPORT int16_t iXControl_EnableCameraPower(void) { return set_flag(&g_cameraPower, 1, "EnableCameraPower"); }
EXPORT int16_t iXControl_DisableCameraPower(void) { return set_flag(&g_cameraPower, 0, "DisableCameraPower"); }
EXPORT int16_t iXControl_CheckCameraPower(uint16_t *pEnable) { return read_flag(&g_cameraPower, pEnable, 0, "CheckCameraPower"); }
EXPORT int16_t iXControl_EnableAccessoriesPower(void) { return set_flag(&g_accessoriesPower, 1, "EnableAccessoriesPower"); }
EXPORT int16_t iXControl_DisableAccessoriesPower(void) { return set_flag(&g_accessoriesPower, 0, "DisableAccessoriesPower"); }
EXPORT int16_t iXControl_CheckAccessoriesPower(uint16_t *pEnable) { return read_flag(&g_accessoriesPower, pEnable, 0, "CheckAccessoriesPower"); }
EXPORT int16_t iXControl_CloseDevice(void) { log_line("CloseDevice"); return Success; }
EXPORT int16_t iXControl_ResetComPort(void) { log_line("ResetComPort"); return Success; }
EXPORT void iXControl_RecheckStatus(void) { log_line("RecheckStatus"); }
EXPORT void iXControl_EnforceFTDI(void) { log_line("EnforceFTDI"); }
EXPORT int16_t iXControl_GetPortStatus(uint16_t *pStatus) { uint16_t open = 1; return read_flag(&open, pStatus, 0, "GetPortStatus"); }

EXPORT void iXControl_SetLogger(void *context, Logger logger)
{
    pthread_mutex_lock(&g_lock);
    g_logger = logger;
    g_loggerContext = context;
    pthread_mutex_unlock(&g_lock);
    log_line("SetLogger");
}

EXPORT int16_t iXControl_CreateTimer(Timer **pTimer, void *context)
{
    if (!pTimer)
        return InvalidParam;
    Timer *timer = calloc(1, sizeof *timer);
    if (!timer)
        return Error;
    timer->context = context;
    pthread_mutex_init(&timer->lock, NULL);
    pthread_cond_init(&timer->wake, NULL);
    *pTimer = timer;
    log_line("CreateTimer");
    return Success;
}

static void *timer_thread(void *arg)
{
    Timer *timer = arg;
    struct timespec due;
    clock_gettime(CLOCK_REALTIME, &due);
    pthread_mutex_lock(&timer->lock);
    while (timer->running) {
        due.tv_sec += (time_t)(timer->periodMs / 1000);
        due.tv_nsec += (long)(timer->periodMs % 1000) * 1000000L;
        if (due.tv_nsec >= 1000000000L) {
            due.tv_sec++;
            due.tv_nsec -= 1000000000L;
        }
        while (timer->running && pthread_cond_timedwait(&timer->wake, &timer->lock, &due) == 0) {
        }
        if (!timer->running)
            break;
        struct timespec now;
        struct tm utc;
        clock_gettime(CLOCK_REALTIME, &now);
        gmtime_r(&now.tv_sec, &utc);
        TimerStatus status = { Success, 0, (int16_t)utc.tm_hour, (int16_t)utc.tm_min, (int16_t)utc.tm_sec,
                               (int16_t)(now.tv_nsec / 1000000L) };
        TimerCallback onTick = timer->onTick;
        pthread_mutex_unlock(&timer->lock);
        onTick(timer->context, &status);
        pthread_mutex_lock(&timer->lock);
    }
    pthread_mutex_unlock(&timer->lock);
    return NULL;
}

EXPORT int16_t iXControl_StopTimer(Timer *timer)
{
    if (!timer)
        return InvalidParam;
    pthread_mutex_lock(&timer->lock);
    int wasRunning = timer->running;
    timer->running = 0;
    pthread_cond_signal(&timer->wake);
    pthread_mutex_unlock(&timer->lock);
    if (wasRunning)
        pthread_join(timer->thread, NULL);
    log_line("StopTimer");
    return Success;
}

EXPORT int16_t iXControl_RunTimer(Timer *timer, uint64_t periodMs, TimerCallback onTick)
{
    if (!timer || !onTick || periodMs == 0)
        return InvalidParam;
    iXControl_StopTimer(timer);
    pthread_mutex_lock(&timer->lock);
    timer->periodMs = periodMs;
    timer->onTick = onTick;
    timer->running = 1;
    int failed = pthread_create(&timer->thread, NULL, timer_thread, timer);
    if (failed)
        timer->running = 0;
    pthread_mutex_unlock(&timer->lock);
    log_line("RunTimer: %llu ms", (unsigned long long)periodMs);
    return failed ? Error : Success;
}

EXPORT int16_t iXControl_DisposeTimer(Timer *timer)
{
    if (!timer)
        return InvalidParam;
    iXControl_StopTimer(timer);
    pthread_mutex_destroy(&timer->lock);
    pthread_cond_destroy(&timer->wake);
    free(timer);
    log_line("DisposeTimer");
    return Success;
}
