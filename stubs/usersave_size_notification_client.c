/* Stand-in for usersave_size_notification_client.dll, the native client that reports save-data usage
   to Overlay (src/Overlay/App.cs). Instead of the real source of updates it reads standard input: each
   line is a used percentage, passed to the callback with the current Unix time. */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>
#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#else
#include <pthread.h>
#define EXPORT
#define CALLBACK
#endif

/* Overlay's delegate carries no calling convention, so .NET marshals it as the platform default. */
typedef void (CALLBACK *cbk_on_update)(float used_percentage, unsigned long long timestamp);

static cbk_on_update volatile callback;

#ifdef _WIN32
static DWORD WINAPI read_updates(LPVOID unused)
#else
static void *read_updates(void *unused)
#endif
{
    char line[64];
    while (fgets(line, sizeof line, stdin))
    {
        cbk_on_update cbk = callback;
        if (!cbk)
            break;
        cbk(strtof(line, NULL), (unsigned long long)time(NULL));
    }
    return 0;
}

/* bool is marshalled as a 4-byte BOOL, so both functions return int. */
EXPORT int start_receiving_updates(cbk_on_update cbk)
{
    callback = cbk;
#ifdef _WIN32
    HANDLE thread = CreateThread(NULL, 0, read_updates, NULL, 0, NULL);
    if (!thread)
        return 0;
    CloseHandle(thread);
#else
    pthread_t thread;
    if (pthread_create(&thread, NULL, read_updates, NULL))
        return 0;
    pthread_detach(thread);
#endif
    return 1;
}

/* No callback is made after this returns, though the reader may still wait for a line. */
EXPORT int stop_receiving_updates(void)
{
    callback = NULL;
    return 1;
}
