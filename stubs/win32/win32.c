/*
 * Stand-in for the Windows host's User32, PSAPI and Kernel32, so that Win32Application.Win32
 * runs on Linux. It exports only the functions that Win32.cs's own methods call, with the
 * signatures that Win32.cs declares (32-bit handles, BOOL as int, byte buffers), and answers
 * from /proc:
 * - a process handle and a module handle are the process id;
 * - the desktop holds one top-level window for each process, its handle the pid and its class
 *   name the process's name (/proc/PID/comm);
 * - ShowWindow and BringWindowToTop change nothing and print what was asked to standard error.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define DESKTOP_WINDOW 0x7FFFFFFF /* above every pid: Linux's pid_max is at most 2^22 */

typedef int (*WNDENUMPROC)(int32_t hwnd, int32_t lParam);

/* Reads the executable's path of a process; its length, or -1. */
static int read_exe(int32_t pid, char *path, size_t size)
{
	char link[64];
	snprintf(link, sizeof link, "/proc/%d/exe", pid);
	ssize_t n = readlink(link, path, size - 1);
	if (n < 0)
		return -1;
	path[n] = '\0';
	return (int)n;
}

/* Reads the process's name, the class name of its window; its length, or -1. */
static int read_comm(int32_t pid, char *name, size_t size)
{
	char file[64];
	snprintf(file, sizeof file, "/proc/%d/comm", pid);
	FILE *f = fopen(file, "r");
	if (f == NULL)
		return -1;
	if (fgets(name, (int)size, f) == NULL)
		name[0] = '\0';
	fclose(f);
	name[strcspn(name, "\n")] = '\0';
	return (int)strlen(name);
}

/* Copies text into a caller's buffer of size bytes, truncated and ended by a NUL; the length copied. */
static int32_t copy_out(const char *text, char *buffer, int32_t size)
{
	if (buffer == NULL || size <= 0)
		return 0;
	int32_t n = (int32_t)strlen(text);
	if (n > size - 1)
		n = size - 1;
	memcpy(buffer, text, n);
	buffer[n] = '\0';
	return n;
}

/* Calls visit for each process id in /proc until it returns 0; 0 when /proc can't be read. */
static int for_each_pid(int (*visit)(int32_t pid, void *state), void *state)
{
	DIR *dir = opendir("/proc");
	if (dir == NULL)
		return 0;
	struct dirent *entry;
	while ((entry = readdir(dir)) != NULL)
	{
		char *end;
		long pid = strtol(entry->d_name, &end, 10);
		if (*end != '\0' || pid <= 0)
			continue;
		if (!visit((int32_t)pid, state))
			break;
	}
	closedir(dir);
	return 1;
}

struct pid_list { int32_t *ids; int32_t max; int32_t count; };

static int add_pid(int32_t pid, void *state)
{
	struct pid_list *list = state;
	if (list->count >= list->max)
		return 0;
	list->ids[list->count++] = pid;
	return 1;
}

int EnumProcesses(int32_t *pProcessIds, int32_t cb, int32_t *pBytesReturned)
{
	struct pid_list list = { pProcessIds, cb / (int32_t)sizeof(int32_t), 0 };
	if (!for_each_pid(add_pid, &list))
		return 0;
	*pBytesReturned = list.count * (int32_t)sizeof(int32_t);
	return 1;
}

int32_t OpenProcess(int32_t dwDesiredAccess, int bInheritHandle, int32_t dwProcessId)
{
	char path[4096];
	(void)dwDesiredAccess;
	(void)bInheritHandle;
	return read_exe(dwProcessId, path, sizeof path) < 0 ? 0 : dwProcessId;
}

int EnumProcessModules(int32_t hProcess, int32_t *lphModule, int32_t cb, int32_t *lpcbNeeded)
{
	if (OpenProcess(0, 0, hProcess) == 0)
		return 0;
	if (cb >= (int32_t)sizeof(int32_t))
		lphModule[0] = hProcess;
	*lpcbNeeded = sizeof(int32_t);
	return 1;
}

int32_t GetModuleFileNameExA(int32_t hProcess, int32_t hModule, char *lpFilename, int32_t nSize)
{
	char path[4096];
	if (hModule != hProcess || read_exe(hProcess, path, sizeof path) < 0)
		return 0;
	for (char *c = path; *c; c++)
		if (*c == '/')
			*c = '\\';
	return copy_out(path, lpFilename, nSize);
}

int32_t GetDesktopWindow(void)
{
	return DESKTOP_WINDOW;
}

struct enum_windows { WNDENUMPROC callback; int32_t lParam; };

static int visit_window(int32_t pid, void *state)
{
	struct enum_windows *e = state;
	return e->callback(pid, e->lParam);
}

int EnumChildWindows(int32_t hWndParent, WNDENUMPROC lpEnumFunc, int32_t lParam)
{
	struct enum_windows e = { lpEnumFunc, lParam };
	if (hWndParent != DESKTOP_WINDOW && hWndParent != 0)
		return 0; /* the processes' windows have no children */
	return for_each_pid(visit_window, &e);
}

int32_t GetWindowThreadProcessId(int32_t hWnd, int32_t *lpdwProcessId)
{
	char name[256];
	if (read_comm(hWnd, name, sizeof name) < 0)
		return 0;
	if (lpdwProcessId != NULL)
		*lpdwProcessId = hWnd;
	return hWnd; /* the main thread's id is the pid */
}

int32_t GetClassNameA(int32_t hWnd, char *lpClassName, int32_t nMaxCount)
{
	char name[256];
	if (read_comm(hWnd, name, sizeof name) < 0)
		return 0;
	return copy_out(name, lpClassName, nMaxCount);
}

static void print_request(const char *function, int32_t hWnd, const char *detail)
{
	char name[256];
	if (read_comm(hWnd, name, sizeof name) < 0)
		strcpy(name, "?");
	fprintf(stderr, "win32 stand-in: %s window %d (%s)%s\n", function, hWnd, name, detail);
}

int ShowWindow(int32_t hWnd, int32_t nCmdShow)
{
	char detail[32];
	snprintf(detail, sizeof detail, ", command %d", nCmdShow);
	print_request("ShowWindow", hWnd, detail);
	return 1; /* every window of the stand-in is visible */
}

int BringWindowToTop(int32_t hWnd)
{
	print_request("BringWindowToTop", hWnd, "");
	return 1;
}

int CloseHandle(int32_t hObject)
{
	return hObject != 0; /* a process handle is its pid: nothing is held open */
}
