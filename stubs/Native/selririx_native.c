/*
 * Stand-in for the Windows power, monitor, wake-timer and volume functions (user32, kernel32,
 * advapi32, powrprof) that SelriRix declares in SelriRix.Commands.Management.Native.Win32 and
 * SelriRix.Share.HHDSerial. Mono maps those DLL names to this library (dllmap in the
 * assemblies' .dll.config files). Each call is recorded as one line, the function name and its
 * arguments, in the file named by SELRIRIX_NATIVE_LOG (default /tmp/selririx-native.log); no call
 * acts on the machine. A waitable timer really signals at its due time, so WaitForSingleObject
 * returns when it is due.
 */
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

#define WAIT_OBJECT_0 0x00000000u
#define WAIT_TIMEOUT 0x00000102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define TIMER_MAGIC 0x54494D52u

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;

static void record(const char *fmt, ...)
{
    const char *path = getenv("SELRIRIX_NATIVE_LOG");
    if (path == NULL || *path == '\0')
        path = "/tmp/selririx-native.log";
    pthread_mutex_lock(&log_lock);
    FILE *f = fopen(path, "a");
    if (f != NULL) {
        va_list ap;
        va_start(ap, fmt);
        vfprintf(f, fmt, ap);
        va_end(ap);
        fputc('\n', f);
        fclose(f);
    }
    pthread_mutex_unlock(&log_lock);
}

static void narrow(const WCHAR *w, char *out, size_t size)
{
    size_t i = 0;
    if (w != NULL)
        for (; w[i] != 0 && i + 1 < size; i++)
            out[i] = w[i] < 128 ? (char)w[i] : '?';
    out[i] = '\0';
}

/* ---------------------------------------------------------------- user32 */

BOOL LockWorkStation(void)
{
    record("LockWorkStation");
    return 1;
}

BOOL ExitWindowsEx(DWORD uFlags, DWORD dwReason)
{
    record("ExitWindowsEx 0x%X 0x%X", uFlags, dwReason);
    return 1;
}

intptr_t SendMessage(intptr_t hWnd, DWORD msg, intptr_t wParam, intptr_t lParam)
{
    record("SendMessage 0x%lX 0x%X 0x%lX %ld", (long)hWnd, msg, (long)wParam, (long)lParam);
    return 0;
}

int32_t SetDisplayConfig(DWORD numPathArrayElements, void *pathArray, DWORD numModeInfoArrayElements, void *modeInfoArray, DWORD flags)
{
    record("SetDisplayConfig %u %u 0x%X", numPathArrayElements, numModeInfoArrayElements, flags);
    return 0;
}

/* -------------------------------------------------------------- powrprof */

unsigned char IsPwrSuspendAllowed(void)
{
    record("IsPwrSuspendAllowed");
    return 1;
}

unsigned char IsPwrHibernateAllowed(void)
{
    record("IsPwrHibernateAllowed");
    return 1;
}

/* -------------------------------------------------------------- advapi32 */

BOOL OpenProcessToken(intptr_t processHandle, DWORD desiredAccess, intptr_t *tokenHandle)
{
    record("OpenProcessToken 0x%lX 0x%X", (long)processHandle, desiredAccess);
    if (tokenHandle != NULL)
        *tokenHandle = 0x70C;
    return 1;
}

BOOL LookupPrivilegeValue(const char *systemName, const char *name, int64_t *luid)
{
    record("LookupPrivilegeValue %s %s", systemName ? systemName : "(null)", name ? name : "(null)");
    if (luid != NULL)
        *luid = 19; /* SE_SHUTDOWN_PRIVILEGE */
    return 1;
}

#pragma pack(push, 1)
typedef struct {
    int32_t PrivilegeCount;
    int64_t Luid;
    int32_t Attributes;
} TOKEN_PRIVILEGES;
#pragma pack(pop)

BOOL AdjustTokenPrivileges(intptr_t tokenHandle, BOOL disableAll, TOKEN_PRIVILEGES *newState, DWORD bufferLength, void *previousState, void *returnLength)
{
    record("AdjustTokenPrivileges 0x%lX %d %d %lld %d", (long)tokenHandle, disableAll,
           newState ? newState->PrivilegeCount : 0, newState ? (long long)newState->Luid : 0LL,
           newState ? newState->Attributes : 0);
    return 1;
}

/* -------------------------------------------------------------- kernel32 */

BOOL SetSystemPowerState(BOOL fSuspend, BOOL fForce)
{
    record("SetSystemPowerState %d %d", fSuspend, fForce);
    return 1;
}

intptr_t GetCurrentProcess(void)
{
    record("GetCurrentProcess");
    return -1;
}

DWORD SetThreadExecutionState(DWORD esFlags)
{
    static DWORD previous = 0x80000000u;
    record("SetThreadExecutionState 0x%X", esFlags);
    DWORD result = previous;
    if (esFlags & 0x80000000u)
        previous = esFlags;
    return result;
}

static BOOL volume_information(const WCHAR *rootPathName, DWORD *serial, const char *fn)
{
    char root[260];
    narrow(rootPathName, root, sizeof root);
    record("%s %s", fn, root);
    if (serial != NULL) {
        DWORD h = 0x5E1A1C00u;
        for (const char *p = root; *p; p++)
            h = h * 31u + (unsigned char)*p;
        *serial = h;
    }
    return 1;
}

BOOL GetVolumeInformationW(const WCHAR *rootPathName, WCHAR *volumeNameBuffer, DWORD volumeNameSize, DWORD *volumeSerialNumber,
                           DWORD *maximumComponentLength, DWORD *fileSystemFlags, WCHAR *fileSystemNameBuffer, DWORD fileSystemNameSize)
{
    if (volumeNameBuffer != NULL && volumeNameSize > 0)
        volumeNameBuffer[0] = 0;
    if (fileSystemNameBuffer != NULL && fileSystemNameSize > 0)
        fileSystemNameBuffer[0] = 0;
    if (maximumComponentLength != NULL)
        *maximumComponentLength = 255;
    if (fileSystemFlags != NULL)
        *fileSystemFlags = 0;
    return volume_information(rootPathName, volumeSerialNumber, "GetVolumeInformation");
}

BOOL GetVolumeInformation(const WCHAR *rootPathName, WCHAR *volumeNameBuffer, DWORD volumeNameSize, DWORD *volumeSerialNumber,
                          DWORD *maximumComponentLength, DWORD *fileSystemFlags, WCHAR *fileSystemNameBuffer, DWORD fileSystemNameSize)
{
    return GetVolumeInformationW(rootPathName, volumeNameBuffer, volumeNameSize, volumeSerialNumber,
                                 maximumComponentLength, fileSystemFlags, fileSystemNameBuffer, fileSystemNameSize);
}

/* Waitable timers: a due time on the real-time clock, signalled once it has passed. */
typedef struct {
    uint32_t magic;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    int manual_reset;
    int armed;
    int signaled;
    struct timespec due;
} waitable_timer;

/* Handles of live timers, so any other handle value is never dereferenced */
#define MAX_TIMERS 256
static waitable_timer *timers[MAX_TIMERS];
static pthread_mutex_t timers_lock = PTHREAD_MUTEX_INITIALIZER;

static waitable_timer *as_timer(intptr_t handle)
{
    waitable_timer *found = NULL;
    pthread_mutex_lock(&timers_lock);
    for (int i = 0; i < MAX_TIMERS; i++)
        if (timers[i] != NULL && (intptr_t)timers[i] == handle)
            found = timers[i];
    pthread_mutex_unlock(&timers_lock);
    return found;
}

static int due_passed(const waitable_timer *t, const struct timespec *now)
{
    return now->tv_sec > t->due.tv_sec || (now->tv_sec == t->due.tv_sec && now->tv_nsec >= t->due.tv_nsec);
}

intptr_t CreateWaitableTimer(void *timerAttributes, BOOL manualReset, const char *timerName)
{
    waitable_timer *t = calloc(1, sizeof *t);
    t->magic = TIMER_MAGIC;
    pthread_mutex_init(&t->lock, NULL);
    pthread_cond_init(&t->cond, NULL);
    t->manual_reset = manualReset;
    pthread_mutex_lock(&timers_lock);
    int slot = -1;
    for (int i = 0; i < MAX_TIMERS && slot < 0; i++)
        if (timers[i] == NULL)
            slot = i;
    if (slot >= 0)
        timers[slot] = t;
    pthread_mutex_unlock(&timers_lock);
    if (slot < 0) {
        free(t);
        record("CreateWaitableTimer %d %s -> 0x0", manualReset, timerName ? timerName : "(null)");
        return 0;
    }
    record("CreateWaitableTimer %d %s -> 0x%lX", manualReset, timerName ? timerName : "(null)", (long)(intptr_t)t);
    return (intptr_t)t;
}

/* dueTime: positive = absolute FILETIME (100 ns since 1601 UTC), negative = relative 100 ns */
BOOL SetWaitableTimer(intptr_t timer, const int64_t *dueTime, int32_t period, void *completionRoutine, void *argToCompletionRoutine, BOOL resume)
{
    waitable_timer *t = as_timer(timer);
    int64_t due = dueTime ? *dueTime : 0;
    record("SetWaitableTimer 0x%lX %lld %d %d", (long)timer, (long long)due, period, resume);
    if (t == NULL)
        return 0;
    struct timespec target;
    if (due >= 0) {
        int64_t unix100ns = due - 116444736000000000LL;
        target.tv_sec = (time_t)(unix100ns / 10000000LL);
        target.tv_nsec = (long)((unix100ns % 10000000LL) * 100);
        if (target.tv_nsec < 0) {
            target.tv_sec -= 1;
            target.tv_nsec += 1000000000L;
        }
    } else {
        clock_gettime(CLOCK_REALTIME, &target);
        int64_t rel = -due;
        target.tv_sec += (time_t)(rel / 10000000LL);
        target.tv_nsec += (long)((rel % 10000000LL) * 100);
        if (target.tv_nsec >= 1000000000L) {
            target.tv_sec += 1;
            target.tv_nsec -= 1000000000L;
        }
    }
    pthread_mutex_lock(&t->lock);
    t->due = target;
    t->armed = 1;
    t->signaled = 0;
    pthread_cond_broadcast(&t->cond);
    pthread_mutex_unlock(&t->lock);
    return 1;
}

BOOL CancelWaitableTimer(intptr_t timer)
{
    waitable_timer *t = as_timer(timer);
    record("CancelWaitableTimer 0x%lX", (long)timer);
    if (t == NULL)
        return 0;
    pthread_mutex_lock(&t->lock);
    t->armed = 0;
    pthread_cond_broadcast(&t->cond);
    pthread_mutex_unlock(&t->lock);
    return 1;
}

DWORD WaitForSingleObject(intptr_t handle, DWORD milliseconds)
{
    waitable_timer *t = as_timer(handle);
    record("WaitForSingleObject 0x%lX %u", (long)handle, milliseconds);
    if (t == NULL)
        return WAIT_FAILED;

    struct timespec now, limit;
    clock_gettime(CLOCK_REALTIME, &now);
    limit = now;
    if (milliseconds != INFINITE) {
        limit.tv_sec += milliseconds / 1000;
        limit.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
        if (limit.tv_nsec >= 1000000000L) {
            limit.tv_sec += 1;
            limit.tv_nsec -= 1000000000L;
        }
    }

    DWORD result = WAIT_TIMEOUT;
    pthread_mutex_lock(&t->lock);
    for (;;) {
        clock_gettime(CLOCK_REALTIME, &now);
        if (t->armed && due_passed(t, &now)) {
            t->armed = 0;
            t->signaled = 1;
        }
        if (t->signaled) {
            if (!t->manual_reset)
                t->signaled = 0;
            result = WAIT_OBJECT_0;
            break;
        }
        if (milliseconds != INFINITE && (now.tv_sec > limit.tv_sec || (now.tv_sec == limit.tv_sec && now.tv_nsec >= limit.tv_nsec)))
            break;
        /* wake at the due time or the wait limit, whichever is first */
        struct timespec until = limit;
        int bounded = milliseconds != INFINITE;
        if (t->armed && (!bounded || t->due.tv_sec < until.tv_sec || (t->due.tv_sec == until.tv_sec && t->due.tv_nsec < until.tv_nsec))) {
            until = t->due;
            bounded = 1;
        }
        if (bounded)
            pthread_cond_timedwait(&t->cond, &t->lock, &until);
        else
            pthread_cond_wait(&t->cond, &t->lock);
    }
    pthread_mutex_unlock(&t->lock);
    record("WaitForSingleObject 0x%lX -> 0x%X", (long)handle, result);
    return result;
}

BOOL CloseHandle(intptr_t handle)
{
    waitable_timer *t = as_timer(handle);
    record("CloseHandle 0x%lX", (long)handle);
    if (t != NULL) {
        pthread_mutex_lock(&timers_lock);
        for (int i = 0; i < MAX_TIMERS; i++)
            if (timers[i] == t)
                timers[i] = NULL;
        pthread_mutex_unlock(&timers_lock);
        t->magic = 0;
        pthread_cond_destroy(&t->cond);
        pthread_mutex_destroy(&t->lock);
        free(t);
    }
    return 1;
}
