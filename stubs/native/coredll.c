/* Stand-in for Windows CE coredll.dll: the functions the project P/Invokes, acting as a plain device (see README). */
#include "ce.h"
#include <dlfcn.h>
#include <fnmatch.h>
#include <mntent.h>
#include <pthread.h>
#include <spawn.h>
#include <sys/file.h>
#include <sys/statvfs.h>
#include <sys/sysinfo.h>
#include <sys/wait.h>

extern char **environ;
typedef int BOOL;
typedef struct { int16_t y, mo, dow, d, h, mi, s, ms; } SYSTEMTIME;
typedef struct { uint32_t lo, hi; } FT;

static FT filetime(time_t s, long ns)
{
	uint64_t v = ((uint64_t)s + 11644473600ULL) * 10000000ULL + ns / 100;
	return (FT){ (uint32_t)v, (uint32_t)(v >> 32) };
}

static BOOL fail(int e) { errno = e; return 0; }

static ceh *newh(int type, int idx)
{
	ceh *h = calloc(1, sizeof *h);
	*h = (ceh){ CEMAGIC, type, -1, 0, 0, 0, idx };
	return h;
}

static int w32err(int e)
{
	switch (e) {
	case ENOENT: return 2;
	case ENOTDIR: return 3;
	case EACCES: case EPERM: case EROFS: return 5;
	case EEXIST: return 80;
	case ENOSPC: return 112;
	case EBUSY: return 32;
	default: return 31;
	}
}

/* ---- memory, time ---- */
void *LocalAlloc(unsigned flags, int n) { return flags & 0x40 ? calloc(1, n) : malloc(n); }
void *LocalFree(void *p) { free(p); return NULL; }
void *LocalReAlloc(void *p, int n, unsigned flags) { return realloc(p, n); }

static long clockoff(long *set)
{
	char f[1100];
	long v = 0;
	FILE *o = fopen(devfile("clock", f), set ? "w" : "r");
	if (o && set) fprintf(o, "%ld\n", v = *set);
	else if (o && fscanf(o, "%ld", &v) != 1) v = 0;
	if (o) fclose(o);
	return v;
}

BOOL GetLocalTime(SYSTEMTIME *st)
{
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	time_t t = ts.tv_sec + clockoff(NULL);
	struct tm m;
	localtime_r(&t, &m);
	*st = (SYSTEMTIME){ m.tm_year + 1900, m.tm_mon + 1, m.tm_wday, m.tm_mday, m.tm_hour, m.tm_min, m.tm_sec, ts.tv_nsec / 1000000 };
	errno = 0;
	return 1;
}

BOOL SetLocalTime(SYSTEMTIME *st)
{
	if (st->mo < 1 || st->mo > 12 || st->d < 1 || st->d > 31 || st->h > 23 || st->mi > 59 || st->s > 59) return fail(87);
	struct tm m = { .tm_year = st->y - 1900, .tm_mon = st->mo - 1, .tm_mday = st->d, .tm_hour = st->h, .tm_min = st->mi, .tm_sec = st->s, .tm_isdst = -1 };
	long off = mktime(&m) - time(NULL);
	clockoff(&off);
	celog("SetLocalTime %04d-%02d-%02d %02d:%02d:%02d", st->y, st->mo, st->d, st->h, st->mi, st->s);
	errno = 0;
	return 1;
}

BOOL SystemTimeToFileTime(SYSTEMTIME *st, int64_t *ft)
{
	struct tm m = { .tm_year = st->y - 1900, .tm_mon = st->mo - 1, .tm_mday = st->d, .tm_hour = st->h, .tm_min = st->mi, .tm_sec = st->s };
	FT f = filetime(timegm(&m), st->ms * 1000000L);
	*ft = (int64_t)f.hi << 32 | f.lo;
	return 1;
}

void GlobalMemoryStatus(uint32_t *ms)
{
	struct sysinfo si;
	sysinfo(&si);
	uint64_t u = si.mem_unit, t = si.totalram * u, f = (si.freeram + si.bufferram) * u;
#define C32(x) ((x) > 0xFFFFFFFFULL ? 0xFFFFFFFFU : (uint32_t)(x))
	uint32_t v[8] = { 32, t ? (uint32_t)((t - f) * 100 / t) : 0, C32(t), C32(f), C32(si.totalswap * u), C32(si.freeswap * u), C32(t + si.totalswap * u), C32(f + si.freeswap * u) };
	memcpy(ms, v, sizeof v);
}

/* RAM split between object store and programs, in pages; the store share is kept in the device folder. */
BOOL GetSystemMemoryDivision(int *storage, int *ram, int *page)
{
	struct sysinfo si;
	char f[1100];
	sysinfo(&si);
	int total = (int)((uint64_t)si.totalram * si.mem_unit / 4096), st = total / 2;
	FILE *o = fopen(devfile("memdiv", f), "r");
	if (o && fscanf(o, "%d", &st) != 1) st = total / 2;
	if (o) fclose(o);
	*storage = st, *ram = total - st, *page = 4096;
	errno = 0;
	return 1;
}

int SetSystemMemoryDivision(int pages)
{
	int s, r, p;
	char f[1100];
	GetSystemMemoryDivision(&s, &r, &p);
	if (pages <= 0 || pages >= s + r) return errno = 87, 3;
	FILE *o = fopen(devfile("memdiv", f), "w");
	if (!o) return errno = 5, 3;
	fprintf(o, "%d\n", pages), fclose(o);
	celog("SetSystemMemoryDivision %d pages", pages);
	return errno = 0, 0;
}

/* ---- files and disks ---- */
BOOL GetDiskFreeSpaceEx(const char *dir, uint64_t *avail, uint64_t *total, uint64_t *freeb)
{
	char p[4096];
	struct statvfs v;
	if (statvfs(dir ? cepath(dir, p) : "/", &v)) return fail(w32err(errno));
	if (avail) *avail = (uint64_t)v.f_bavail * v.f_frsize;
	if (total) *total = (uint64_t)v.f_blocks * v.f_frsize;
	if (freeb) *freeb = (uint64_t)v.f_bfree * v.f_frsize;
	return 1;
}

BOOL DeleteFile(const char *path)
{
	char p[4096];
	struct stat st;
	if (lstat(cepath(path, p), &st) == 0 && S_ISDIR(st.st_mode)) return fail(5);
	return unlink(p) ? fail(w32err(errno)) : (errno = 0, 1);
}

typedef int (*copyprog)(int64_t, int64_t, int64_t, int64_t, int, int, void *, void *, void *);

BOOL CopyFileEx(const char *from, const char *to, copyprog cb, void *data, int *cancel, int flags)
{
	char a[4096], b[4096], buf[65536];
	struct stat st;
	int in = open(cepath(from, a), O_RDONLY), out, r = 0, quiet = 0;
	if (in < 0 || fstat(in, &st)) return fail(w32err(errno));
	out = open(cepath(to, b), O_WRONLY | O_CREAT | O_TRUNC | (flags & 1 ? O_EXCL : 0), st.st_mode & 0777);
	if (out < 0) return r = w32err(errno), close(in), fail(r);
	int64_t done = 0;
	ssize_t n;
#define PROG(why) if (cb && !quiet) { int c = cb(st.st_size, done, st.st_size, done, 1, why, NULL, NULL, data); if (c == 1 || c == 2) { r = 1235; goto end; } quiet = c == 3; }
	PROG(1);
	while (!(cancel && *cancel ? (r = 1235) : 0) && (n = read(in, buf, sizeof buf))) {
		if (n < 0) { r = w32err(errno); break; }
		for (ssize_t w = 0, k; w < n; w += k)
			if ((k = write(out, buf + w, n - w)) < 0) { r = w32err(errno); goto end; }
		done += n;
		PROG(0);
	}
end:
	close(in);
	if (close(out) && !r) r = w32err(errno);
	if (r) { unlink(b); return fail(r); }
	struct timespec tm[2] = { st.st_atim, st.st_mtim };
	utimensat(AT_FDCWD, b, tm, 0);
	return errno = 0, 1;
}

typedef struct { uint32_t attr; FT c, a, w; uint32_t hi, lo, oid; char name[260], alt[14]; } FINDDATA;

void *FindFirstFileW(const char *pattern, FINDDATA *fd)
{
	char p[4096];
	cepath(pattern, p);
	char *sl = strrchr(p, '/');
	ceh *h = newh(H_FIND, 0);
	snprintf(h->pat, sizeof h->pat, "%s", sl ? sl + 1 : p);
	snprintf(h->path, sizeof h->path, "%.*s", sl && sl > p ? (int)(sl - p) : 1, sl ? p : ".");
	h->dir = opendir(h->path);
	for (struct dirent *e; h->dir && (e = readdir(h->dir));) {
		char f[4400];
		struct stat st;
		if (fnmatch(h->pat, e->d_name, FNM_CASEFOLD | FNM_NOESCAPE) || !strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
		snprintf(f, sizeof f, "%s/%s", h->path, e->d_name);
		if (stat(f, &st)) continue;
		memset(fd, 0, sizeof *fd);
		fd->attr = S_ISDIR(st.st_mode) ? 0x10 : (access(f, W_OK) ? 1 : 0x20);
		fd->c = filetime(st.st_ctim.tv_sec, st.st_ctim.tv_nsec), fd->a = filetime(st.st_atim.tv_sec, st.st_atim.tv_nsec);
		fd->w = filetime(st.st_mtim.tv_sec, st.st_mtim.tv_nsec);
		fd->hi = (uint64_t)st.st_size >> 32, fd->lo = (uint32_t)st.st_size;
		snprintf(fd->name, sizeof fd->name, "%s", e->d_name);
		errno = 0;
		return h;
	}
	if (h->dir) closedir(h->dir);
	free(h);
	errno = 2;
	return (void *)-1;
}

BOOL FindClose(void *p)
{
	ceh *h = hget(p, H_FIND);
	if (!h) return 0;
	closedir(h->dir), free(h);
	return 1;
}

/* ---- named events and mutexes, shared between processes through files in <device>/obj ---- */
static ceh *named(int type, const char *name, int *existed)
{
	char d[1100], f[1400];
	ceh *h = newh(type, 0);
	devfile("obj", d);
	*existed = 0;
	if (!name || !*name) {
		snprintf(f, sizeof f, "%s/anonXXXXXX", d);
		if ((h->fd = open(d, O_TMPFILE | O_RDWR, 0600)) < 0 && (h->fd = mkstemp(f)) >= 0) unlink(f);
		return h->fd < 0 ? free(h), NULL : h;
	}
	int n = snprintf(f, sizeof f, "%s/", d);
	for (; *name && n < (int)sizeof f - 1; name++) f[n++] = *name == '/' ? '|' : *name;
	f[n] = 0;
	int g = open(strcat(d, "/.lock"), O_CREAT | O_RDWR, 0666);
	flock(g, LOCK_EX);
	if ((h->fd = open(f, O_CREAT | O_RDWR, 0666)) >= 0) {
		*existed = flock(h->fd, LOCK_EX | LOCK_NB) != 0;
		flock(h->fd, LOCK_SH);
	}
	close(g);
	if (h->fd < 0) return free(h), NULL;
	return h;
}

static int rangelock(ceh *h, int off, int type, int wait)
{
	struct flock fl = { .l_type = type, .l_whence = SEEK_SET, .l_start = off, .l_len = 1 };
	return fcntl(h->fd, wait ? F_OFD_SETLKW : F_OFD_SETLK, &fl) == 0;
}

void *CreateEvent(void *attr, BOOL manual, BOOL initial, const char *name)
{
	int ex;
	ceh *h = named(H_EVENT, name, &ex);
	if (!h) return (void *)(intptr_t)fail(w32err(errno));
	char s[2] = { initial ? 1 : 0, manual ? 1 : 0 };
	if (!ex) pwrite(h->fd, s, 2, 0);
	errno = ex ? 183 : 0;
	return h;
}

void *CreateMutex(void *attr, BOOL owner, const char *name)
{
	int ex;
	ceh *h = named(H_MUTEX, name, &ex);
	if (!h) return (void *)(intptr_t)fail(w32err(errno));
	if (owner && !ex) h->done = rangelock(h, 1, F_WRLCK, 0);
	errno = ex ? 183 : 0;
	return h;
}

BOOL ReleaseMutex(void *p)
{
	ceh *h = hget(p, H_MUTEX);
	if (!h) return 0;
	if (!h->done) return fail(288);
	h->done = 0;
	rangelock(h, 1, F_UNLCK, 0);
	return errno = 0, 1;
}

static int evtake(ceh *h)
{
	char s[2] = { 0, 0 };
	rangelock(h, 0, F_WRLCK, 1);
	pread(h->fd, s, 2, 0);
	if (s[0] && !s[1]) pwrite(h->fd, "", 1, 0);
	rangelock(h, 0, F_UNLCK, 0);
	return s[0];
}

static int procdone(ceh *h)
{
	int st;
	if (!h->done && waitpid(h->pid, &st, WNOHANG) == h->pid)
		h->done = 1, h->code = WIFEXITED(st) ? WEXITSTATUS(st) : 0x80000000 | WTERMSIG(st);
	return h->done;
}

int WaitForSingleObject(void *p, int ms)
{
	ceh *h = hget(p, 0);
	if (!h) return -1;
	for (long t = 0;; t += 10) {
		if (h->type == H_MUTEX && (h->done || (h->done = rangelock(h, 1, F_WRLCK, 0)))) return errno = 0, 0;
		if ((h->type == H_EVENT && evtake(h)) || (h->type == H_PROC && procdone(h))) return errno = 0, 0;
		if (h->type > H_PROC) return fail(6), -1;
		if (ms != -1 && t >= ms) return errno = 0, 0x102;
		usleep(10000);
	}
}

BOOL CloseHandle(void *p)
{
	ceh *h = hget(p, 0);
	if (!h) return 0;
	if (h->fd >= 0 && h->type <= H_MUTEX) close(h->fd);
	if (h->dir) closedir(h->dir);
	free(h);
	return errno = 0, 1;
}

/* ---- processes: managed .exe files run under mono ---- */
typedef struct { void *hp, *ht; int pid, tid; } PROCINFO;

static void *reap(void *pid)
{
	waitpid((pid_t)(intptr_t)pid, NULL, 0);
	return NULL;
}

BOOL CreateProcess(const char *image, const char *cmd, void *sa, void *ta, int inh, int fl, void *env, void *dir, void *si, PROCINFO *pi)
{
	char p[4096], args[4096], mz[2] = "", *argv[64], *sv;
	int n = 0, fd = open(cepath(image, p), O_RDONLY);
	pid_t pid;
	if (fd < 0) return fail(w32err(errno));
	read(fd, mz, 2), close(fd);
	if (mz[0] == 'M' && mz[1] == 'Z') argv[n++] = (char *)"mono";
	else if (access(p, X_OK)) return fail(193);
	argv[n++] = p;
	snprintf(args, sizeof args, "%s", cmd ? cmd : "");
	for (char *a = strtok_r(args, " ", &sv); a && n < 63; a = strtok_r(NULL, " ", &sv)) argv[n++] = a;
	argv[n] = NULL;
	if ((errno = posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ))) return fail(w32err(errno));
	if (pi) {
		ceh *h = newh(H_PROC, 0);
		h->pid = pid;
		*pi = (PROCINFO){ h, NULL, pid, pid };
	} else {
		pthread_t t;
		pthread_create(&t, NULL, reap, (void *)(intptr_t)pid), pthread_detach(t);
	}
	return errno = 0, 1;
}

BOOL GetExitCodeProcess(void *p, int *code)
{
	ceh *h = hget(p, H_PROC);
	if (!h) return 0;
	*code = procdone(h) ? h->code : 259;
	return errno = 0, 1;
}

/* ---- device requests that are logged, never done ---- */
int SetSystemPowerState(const char *state, int flags, int opt)
{
	celog("SetSystemPowerState state=%s flags=0x%x options=0x%x (not done)", state ? state : "(null)", flags, opt);
	return 0;
}
BOOL TouchCalibrate(void) { celog("TouchCalibrate"); return errno = 0, 1; }
void NKDbgPrintfW(const char *msg) { celog("debug: %s", msg ? msg : ""); }
void SignalStarted(unsigned n) { celog("SignalStarted %u", n); }

/* ---- X display of the run ($DISPLAY): keys, pointer, windows; libX11/libXtst are loaded on first use ---- */
typedef long (*xf)();
static void *X, *XT, *dpy, *olderr;
static pthread_mutex_t xm = PTHREAD_MUTEX_INITIALIZER;
static int xerr;
static int xignore(void *d, void *e) { return xerr = 1, 0; }
#define XC(n) ((xf)dlsym(strncmp(#n, "XTest", 5) ? X : XT, #n))
#define ROOT XC(XDefaultRootWindow)(dpy)

static void *xlock(void)
{
	pthread_mutex_lock(&xm);
	if (!X && (X = dlopen("libX11.so.6", RTLD_NOW))) XT = dlopen("libXtst.so.6", RTLD_NOW);
	if (X && !dpy && getenv("DISPLAY")) dpy = (void *)XC(XOpenDisplay)(NULL);
	if (!dpy) pthread_mutex_unlock(&xm);
	else olderr = (void *)XC(XSetErrorHandler)(xignore), xerr = 0;
	return dpy;
}
static void xdone(void)
{
	XC(XSync)(dpy, 0), XC(XSetErrorHandler)(olderr);
	pthread_mutex_unlock(&xm);
}

static long vk2ks(int v)
{
	static const uint16_t t[][2] = { { 8, 0xff08 }, { 9, 0xff09 }, { 13, 0xff0d }, { 16, 0xffe1 }, { 17, 0xffe3 }, { 18, 0xffe9 },
		{ 19, 0xff13 }, { 27, 0xff1b }, { 32, ' ' }, { 33, 0xff55 }, { 34, 0xff56 }, { 35, 0xff57 }, { 36, 0xff50 }, { 37, 0xff51 },
		{ 38, 0xff52 }, { 39, 0xff53 }, { 40, 0xff54 }, { 45, 0xff63 }, { 46, 0xffff }, { 0x6a, 0xffaa }, { 0x6b, 0xffab },
		{ 0x6d, 0xffad }, { 0x6e, 0xffae }, { 0x6f, 0xffaf }, { 0xa0, 0xffe1 }, { 0xa1, 0xffe2 }, { 0xa2, 0xffe3 }, { 0xa3, 0xffe4 },
		{ 0xa4, 0xffe9 }, { 0xa5, 0xffea }, { 0xba, ';' }, { 0xbb, '=' }, { 0xbc, ',' }, { 0xbd, '-' }, { 0xbe, '.' }, { 0xbf, '/' },
		{ 0xc0, '`' }, { 0xdb, '[' }, { 0xdc, '\\' }, { 0xdd, ']' }, { 0xde, '\'' } };
	if ((v >= '0' && v <= '9') || (v >= 'A' && v <= 'Z')) return v | 0x20;
	if (v >= 0x60 && v <= 0x69) return 0xffb0 + v - 0x60;
	if (v >= 0x70 && v <= 0x87) return 0xffbe + v - 0x70;
	for (size_t i = 0; i < sizeof t / sizeof *t; i++)
		if (t[i][0] == v) return t[i][1];
	return 0;
}

int16_t GetAsyncKeyState(int vk)
{
	char keys[32];
	long ks = vk2ks(vk), down = 0;
	if (!ks || !xlock()) return 0;
	XC(XQueryKeymap)(dpy, keys);
	for (int i = 0; i < (vk >= 16 && vk <= 18 ? 2 : 1); i++) {
		unsigned char kc = XC(XKeysymToKeycode)(dpy, ks + i);
		down |= kc && (keys[kc / 8] >> (kc % 8) & 1);
	}
	xdone();
	return down ? (int16_t)0x8000 : 0;
}

void keybd_event(unsigned char vk, unsigned char scan, unsigned flags, unsigned extra)
{
	long ks = vk2ks(vk);
	if (!ks || !xlock()) return;
	unsigned char kc = XC(XKeysymToKeycode)(dpy, ks);
	if (kc && XT) XC(XTestFakeKeyEvent)(dpy, kc, !(flags & 2), 0);
	xdone();
}

void mouse_event(int flags, int dx, int dy, int data, void *extra)
{
	if (!xlock()) return;
	if (XT && flags & 1 && flags & 0x8000)
		XC(XTestFakeMotionEvent)(dpy, -1, dx * XC(XDisplayWidth)(dpy, 0) / 65536, dy * XC(XDisplayHeight)(dpy, 0) / 65536, 0);
	else if (XT && flags & 1) XC(XTestFakeRelativeMotionEvent)(dpy, dx, dy, 0);
	for (int b = 0; XT && b < 6; b++)
		if (flags & (2 << b)) XC(XTestFakeButtonEvent)(dpy, (int[]){ 1, 1, 3, 3, 2, 2 }[b], !(b & 1), 0);
	xdone();
}

BOOL SetCursorPos(int x, int y)
{
	if (!xlock()) return 0;
	XC(XWarpPointer)(dpy, 0, ROOT, 0, 0, 0, 0, x, y);
	xdone();
	return 1;
}

static int cursor;
int ShowCursor(BOOL show) { return __atomic_add_fetch(&cursor, show ? 1 : -1, __ATOMIC_SEQ_CST); }

static long findwin(long w, const char *title, int depth)
{
	unsigned long root, parent, *kids = NULL, found = 0;
	unsigned n = 0;
	char *name = NULL;
	if (depth && XC(XFetchName)(dpy, w, &name) && name) {
		found = !title || !strcmp(name, title) ? w : 0;
		XC(XFree)(name);
	}
	if (!found && depth < 3 && XC(XQueryTree)(dpy, w, &root, &parent, &kids, &n))
		for (unsigned i = n; i-- && !found;) found = findwin(kids[i], title, depth + 1);
	if (kids) XC(XFree)(kids);
	return found;
}

void *FindWindowW(const char *cls, const char *title)
{
	long w = 0;
	if (xlock()) w = findwin(ROOT, title, 0), xdone();
	return (void *)w;
}

void *GetWindow(void *hwnd, int cmd)
{
	unsigned long root, parent, *kids = NULL, r = 0;
	unsigned n = 0;
	if (!xlock()) return NULL;
	if (cmd == 5) XC(XQueryTree)(dpy, (long)hwnd, &root, &parent, &kids, &n), r = n ? kids[n - 1] : 0;
	else if (cmd < 4 && XC(XQueryTree)(dpy, (long)hwnd, &root, &parent, &kids, &n)) {
		if (kids) XC(XFree)(kids), kids = NULL;
		XC(XQueryTree)(dpy, parent, &root, &parent, &kids, &n);
		for (unsigned i = 0; i < n; i++)
			if (kids[i] == (unsigned long)hwnd) {
				long j = cmd == 0 ? (long)n - 1 : cmd == 1 ? 0 : cmd == 2 ? (long)i - 1 : (long)i + 1;
				r = j >= 0 && j < (long)n ? kids[j] : 0;
			}
	}
	if (kids) XC(XFree)(kids);
	xdone();
	return (void *)r;
}

int GetWindowTextW(void *hwnd, char *buf, int cch)
{
	char *name = NULL;
	int n = 0;
	if (cch > 0) *buf = 0;
	if (!xlock()) return 0;
	if (XC(XFetchName)(dpy, (long)hwnd, &name) && name) n = snprintf(buf, cch, "%s", name), XC(XFree)(name);
	xdone();
	return n < cch ? n : cch - 1;
}

int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, unsigned flags)
{
	if (!xlock()) return 0;
	if (!(flags & 2)) XC(XMoveWindow)(dpy, (long)hwnd, x, y);
	if (!(flags & 1)) XC(XResizeWindow)(dpy, (long)hwnd, cx, cy);
	if (flags & 0x40) XC(XMapWindow)(dpy, (long)hwnd);
	if (flags & 0x80) XC(XUnmapWindow)(dpy, (long)hwnd);
	if (!(flags & 4) && (long)after <= 1) ((long)after == 1 ? XC(XLowerWindow) : XC(XRaiseWindow))(dpy, (long)hwnd);
	xdone();
	return 1;
}

void *GetForegroundWindow(void)
{
	long w = 0;
	int rev;
	if (xlock()) XC(XGetInputFocus)(dpy, &w, &rev), xdone();
	return (void *)(w > 1 ? w : 0);
}

int SetForegroundWindow(void *hwnd)
{
	if (!hwnd || !xlock()) return 0;
	XC(XRaiseWindow)(dpy, (long)hwnd);
	XC(XSetInputFocus)(dpy, (long)hwnd, 2, 0);
	XC(XSync)(dpy, 0);
	int ok = !xerr;
	xdone();
	return ok;
}

/* ---- GDI for screen captures: a screen DC reads the X display, DIB sections are plain memory ---- */
typedef struct { int kind, w, h, bpp; long win; uint8_t *bits; void *sel; } gdi;
static gdi *gdis[64];
static gdi *gdiget(void *p, int kind)
{
	for (int i = 0; i < 64; i++)
		if (p && gdis[i] == p && gdis[i]->kind == kind) return p;
	return NULL;
}
static gdi *gdinew(int kind)
{
	for (int i = 0; i < 64; i++)
		if (!gdis[i]) return gdis[i] = calloc(1, sizeof(gdi)), gdis[i]->kind = kind, gdis[i];
	return NULL;
}
static void gdifree(void *p, int kind)
{
	for (int i = 0; i < 64; i++)
		if (p && gdis[i] == p && gdis[i]->kind == kind) free(gdis[i]->bits), free(gdis[i]), gdis[i] = NULL;
}

void *GetDC(void *hwnd)
{
	gdi *g = gdinew(1);
	if (g) g->win = (long)hwnd;
	return g;
}
void *CreateCompatibleDC(void *hdc) { return gdinew(2); }
int ReleaseDC(void *hwnd, void *hdc) { gdifree(hdc, 1); return 1; }
void DeleteDC(void *hdc) { gdifree(hdc, 2); }
void DeleteObject(void *obj) { gdifree(obj, 3); }

void *CreateDIBSection(void *hdc, const int32_t *bih, unsigned usage, void **bits, void *sec, unsigned off)
{
	gdi *g = gdinew(3);
	if (!g) return NULL;
	g->w = bih[1], g->h = bih[2], g->bpp = ((const uint16_t *)bih)[7];
	*bits = g->bits = calloc((g->w * g->bpp + 31) / 32 * 4, abs(g->h));
	return g;
}

void *SelectObject(void *hdc, void *obj)
{
	gdi *d = gdiget(hdc, 2);
	void *old = d ? d->sel : NULL;
	if (d) d->sel = obj;
	return old;
}

BOOL StretchBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, unsigned rop)
{
	gdi *d = gdiget(dst, 2), *s = gdiget(src, 1), *b = d ? gdiget(d->sel, 3) : NULL;
	if (!s || !b || w <= 0 || h <= 0 || sw <= 0 || sh <= 0 || !xlock()) return 0;
	void *im = (void *)XC(XGetImage)(dpy, s->win ? s->win : ROOT, sx, sy, sw, sh, ~0UL, 2);
	xf pixel = XC(XGetPixel);
	int stride = (b->w * b->bpp + 31) / 32 * 4;
	for (int j = 0; im && j < h; j++)
		for (int i = 0; i < w; i++) {
			int px = x + i, py = y + j;
			if (px < 0 || px >= b->w || py < 0 || py >= abs(b->h)) continue;
			unsigned long c = pixel(im, i * sw / w, j * sh / h);
			uint8_t *row = b->bits + (b->h > 0 ? b->h - 1 - py : py) * stride;
			if (b->bpp == 16) ((uint16_t *)row)[px] = (c >> 19 & 31) << 10 | (c >> 11 & 31) << 5 | (c >> 3 & 31);
			else if (b->bpp >= 24) memcpy(row + px * b->bpp / 8, &c, 3);
		}
	if (im) XC(XDestroyImage)(im);
	xdone();
	return im != NULL;
}

BOOL BitBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, unsigned rop)
{
	return StretchBlt(dst, x, y, w, h, src, sx, sy, w, h, rop);
}

/* Window messages go through the windowing toolkit; a broadcast WM_FONTCHANGE needs nothing (fonts are added to fontconfig). */
void *SendMessageW(void *hwnd, int msg, void *w, void *l) { return NULL; }
void *CreateWindowExW(void) { errno = 50; return NULL; }

static struct { void *w; int i; void *v; } wl[64];
static int wslot(void *hwnd, int idx)
{
	int k = -1;
	for (int i = 63; i >= 0; i--)
		if ((wl[i].w == hwnd && wl[i].i == idx) || (!wl[i].w && k < 0)) k = i;
	return k;
}
void *GetWindowLong(void *hwnd, int idx) { int k = wslot(hwnd, idx); return k >= 0 && wl[k].w ? wl[k].v : NULL; }
void *SetWindowLong(void *hwnd, int idx, void *v)
{
	int k = wslot(hwnd, idx);
	if (k < 0) return NULL;
	void *old = wl[k].w ? wl[k].v : NULL;
	wl[k].w = hwnd, wl[k].i = idx, wl[k].v = v;
	return old;
}

/* ---- fonts: added to fontconfig, which the drawing library of the process uses ---- */
static void w2u(const uint16_t *w, char *o, int n)
{
	int k = 0;
	for (; w && *w && k < n - 4; w++)
		if (*w < 0x80) o[k++] = *w;
		else if (*w < 0x800) o[k++] = 0xC0 | *w >> 6, o[k++] = 0x80 | (*w & 63);
		else o[k++] = 0xE0 | *w >> 12, o[k++] = 0x80 | (*w >> 6 & 63), o[k++] = 0x80 | (*w & 63);
	o[k] = 0;
}

int AddFontResource(const uint16_t *file)
{
	char u[4096], p[4096];
	static void *fc;
	w2u(file, u, sizeof u);
	if (access(cepath(u, p), R_OK) || (!fc && !(fc = dlopen("libfontconfig.so.1", RTLD_NOW)))) return 0;
	return ((int (*)(void *, const char *))dlsym(fc, "FcConfigAppFontAddFile"))(NULL, p) ? 1 : 0;
}
int RemoveFontResource(const uint16_t *file) { return 0; }

/* ---- network shares: a share that is reachable as a folder is linked under /Network/<local name> ---- */
typedef struct { int scope, type, disp, usage; uint16_t *local, *remote, *comment, *provider; } NETRES;

int WNetAddConnection3(void *hwnd, NETRES *nr, const char *pass, const char *user, int flags)
{
	char l[512], r[4096], rp[4096], lp[600];
	struct stat st;
	w2u(nr->local, l, sizeof l), w2u(nr->remote, r, sizeof r);
	if (stat(cepath(r, rp), &st) || !S_ISDIR(st.st_mode)) return 53;
	mkdir("/Network", 0777);
	snprintf(lp, sizeof lp, "/Network/%s", l);
	if (!lstat(lp, &st)) return 85;
	if (symlink(rp, lp)) return 5;
	celog("WNetAddConnection3 %s -> %s", lp, rp);
	return 0;
}

int WNetCancelConnection2(const char *name, int flags, BOOL force)
{
	char lp[600];
	struct stat st;
	snprintf(lp, sizeof lp, "/Network/%s", name ? name : "");
	if (lstat(lp, &st) || !S_ISLNK(st.st_mode)) return 2250;
	return unlink(lp) ? 5 : 0;
}

/* ---- storage manager: the device drives, each a store with one partition "Part00" ---- */
typedef struct { int cb; char profile[32]; uint32_t cls, type, flags; } SDI;
typedef struct { int cb; char dev[8], name[32]; uint32_t cls, type; SDI sdi; uint32_t flags; uint64_t nsec; uint32_t bps; uint64_t fsec, big; FT cr, mod; uint32_t attr, parts, mounts; } STOREINFO;
typedef struct { int cb; char name[32], fs[32], vol[64]; int64_t nsec; FT cr, mod; uint32_t attr; uint8_t type; } PARTINFO;
static const char *drives[] = { "DiskC", "DiskC2", "DiskA", "USBDisk", "Hard Disk" };
#define NDRV (int)(sizeof drives / sizeof *drives)

static int drive(int i, char *path, struct stat *st)
{
	sprintf(path, "/%s", drives[i]);
	return !stat(path, st) && S_ISDIR(st->st_mode);
}

static int storeinfo(int i, STOREINFO *s)
{
	char p[64];
	struct stat st;
	struct statvfs v;
	for (; i < NDRV && !drive(i, p, &st); i++);
	if (i >= NDRV || statvfs(p, &v)) return -1;
	memset(s, 0, sizeof *s);
	s->cb = sizeof *s, s->cls = s->sdi.cls = 1, s->sdi.cb = sizeof s->sdi;
	snprintf(s->dev, sizeof s->dev, "DSK%d:", (i + 1) % 10), snprintf(s->name, sizeof s->name, "%s", drives[i]);
	snprintf(s->sdi.profile, sizeof s->sdi.profile, "%s", drives[i]);
	s->bps = 512, s->nsec = (uint64_t)v.f_blocks * v.f_frsize / 512, s->fsec = (uint64_t)v.f_bfree * v.f_frsize / 512;
	s->cr = filetime(st.st_ctim.tv_sec, 0), s->mod = filetime(st.st_mtim.tv_sec, 0), s->parts = s->mounts = 1;
	return i;
}

void *FindFirstStore(STOREINFO *s)
{
	int i = storeinfo(0, s);
	return i < 0 ? (errno = 18, (void *)-1) : newh(H_SSEARCH, i);
}

BOOL FindNextStore(void *p, STOREINFO *s)
{
	ceh *h = hget(p, H_SSEARCH);
	int i = h ? storeinfo(h->idx + 1, s) : -1;
	return i < 0 ? fail(h ? 18 : 6) : (h->idx = i, 1);
}

BOOL FindCloseStore(void *p) { return CloseHandle(hget(p, H_SSEARCH)); }

void *OpenStore(const char *dev)
{
	char p[64];
	struct stat st;
	for (int i = 0; dev && i < NDRV; i++)
		if (!strncasecmp(dev, "DSK", 3) && atoi(dev + 3) == i + 1 && drive(i, p, &st)) {
			ceh *h = newh(H_STORE, i);
			strcpy(h->path, p);
			return errno = 0, h;
		}
	return errno = 2, (void *)-1;
}

static BOOL partinfo(ceh *st, PARTINFO *pi)
{
	STOREINFO s;
	FILE *m = setmntent("/proc/self/mounts", "r");
	size_t best = 0;
	if (storeinfo(st->idx, &s) != st->idx) return fail(21);
	memset(pi, 0, sizeof *pi);
	pi->cb = sizeof *pi, pi->nsec = s.nsec, pi->cr = s.cr, pi->mod = s.mod;
	strcpy(pi->name, "Part00"), snprintf(pi->vol, sizeof pi->vol, "\\%s", drives[st->idx]);
	for (struct mntent *e; m && (e = getmntent(m));) {
		size_t n = strlen(e->mnt_dir);
		if (n >= best && !strncmp(st->path, e->mnt_dir, n) && (n == 1 || !st->path[n] || st->path[n] == '/'))
			best = n, snprintf(pi->fs, sizeof pi->fs, "%s", e->mnt_type);
	}
	if (m) endmntent(m);
	return errno = 0, 1;
}

void *FindFirstPartition(void *store, PARTINFO *pi)
{
	ceh *h = hget(store, H_STORE);
	if (!h || !partinfo(h, pi)) return (void *)-1;
	return newh(H_PSEARCH, h->idx);
}
BOOL FindNextPartition(void *p, PARTINFO *pi) { return fail(hget(p, H_PSEARCH) ? 18 : 6); }
BOOL FindClosePartition(void *p) { return CloseHandle(hget(p, H_PSEARCH)); }

void *OpenPartition(void *store, const char *name)
{
	ceh *s = hget(store, H_STORE);
	if (!s) return (void *)-1;
	if (!name || strcasecmp(name, "Part00")) return errno = 2, (void *)-1;
	ceh *h = newh(H_PART, s->idx);
	strcpy(h->path, s->path);
	h->done = 1;
	return errno = 0, h;
}

static BOOL mount(void *p, int type, int on)
{
	ceh *h = hget(p, type);
	if (!h) return 0;
	celog("%s %s", on ? "Mount" : "Dismount", h->path);
	return h->done = on, errno = 0, 1;
}
BOOL MountPartition(void *p) { return mount(p, H_PART, 1); }
BOOL DismountPartition(void *p) { return mount(p, H_PART, 0); }
BOOL DismountStore(void *p) { return mount(p, H_STORE, 0); }

BOOL FormatStore(void *p)
{
	ceh *h = hget(p, H_STORE);
	if (h) celog("FormatStore %s (not done)", h->path);
	return fail(h ? 5 : 6);
}

BOOL CreatePartition(void *p, const char *name, int64_t sectors)
{
	return fail(hget(p, H_STORE) ? 112 : 6);
}
