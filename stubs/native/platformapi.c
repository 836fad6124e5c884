/* Stand-in for the controller board's PlatformAPI.dll (also built as SAPAP.dll), whose functions are imported by ordinal ("#N"). */
#include "ce.h"
#include <dlfcn.h>
#include <sys/file.h>

#define S_OK 0
#define S_NOSUPPORT (-1)
#define S_FAIL ((int)0x80004005)
#define FRAMSIZE 32768
#define CODE(f) ((f) << 2 | 400 << 13)
#define ORD(n, name, args) int name args __asm__("\"#" #n "\""); int name args

static int lockfd = -1;

static int state(const char *name, void *buf, int len, long off, int write)
{
	char f[1100];
	int fd = open(devfile(name, f), write ? O_RDWR | O_CREAT : O_RDONLY, 0666), n = 0;
	if (fd < 0) return write ? -1 : 0;
	n = write ? pwrite(fd, buf, len, off) : pread(fd, buf, len, off);
	close(fd);
	if (!write && n >= 0 && n < len) memset((char *)buf + n, 0, len - n), n = len;
	return n;
}

ORD(1, PlatformAPIInit, (void)) { return S_OK; }
ORD(2, PlatformAPIUninit, (void)) { return S_OK; }
ORD(3, PlatformAPIShutdown, (void)) { celog("PlatformAPIShutdown (not done)"); return S_OK; }

/* DeviceIoControl-like entry: codes are (function << 2) | (400 << 13); outputs start with an hr word. */
ORD(4, Platform_API, (int code, uint32_t *in, int nin, int32_t *out, int nout))
{
	uint32_t lcd[2] = { 0, 0 };
	if (code == CODE(2672) && nout >= 12) {
		state("obits", in, 8, 0, 1);
		out[0] = 0, out[1] = out[2] = 0;
		return S_OK;
	}
	if (code == CODE(2584) && nout >= 12) {
		state("lcd", lcd, 8, 0, 0);
		if (!lcd[0]) {
			void *x = dlopen("libX11.so.6", RTLD_NOW), *d = x && getenv("DISPLAY") ? ((void *(*)(void *))dlsym(x, "XOpenDisplay"))(NULL) : NULL;
			if (!d) return S_NOSUPPORT;
			lcd[0] = ((int (*)(void *, int))dlsym(x, "XDisplayWidth"))(d, 0), lcd[1] = ((int (*)(void *, int))dlsym(x, "XDisplayHeight"))(d, 0);
			((int (*)(void *))dlsym(x, "XCloseDisplay"))(d);
		}
		out[0] = 0, out[1] = lcd[0], out[2] = lcd[1];
		return S_OK;
	}
	if (code == CODE(2585) && nin >= 8 && nout >= 4) {
		out[0] = state("lcd", in, 8, 0, 1) == 8 ? 0 : 0x10000102;
		celog("SetLcdResolution %ux%u (boot configuration, used from the next start)", in[0], in[1]);
		return S_OK;
	}
	return S_NOSUPPORT;
}

ORD(11, PlatformVersion, (int *v)) { *v = 100; return S_OK; }
ORD(12, PlatformApiVersion, (int *v)) { *v = 100; return S_OK; }
ORD(13, GetBaseBoardID, (uint16_t *buf, int len, int *read)) { if (len > 0) *buf = 0; *read = 0; return S_NOSUPPORT; }

ORD(14, GetExtentionBoardID, (uint16_t *buf, int len, int *read))
{
	char id[256] = "";
	int n = 0;
	state("extboard", id, 255, 0, 0);
	for (; id[n] && n < len - 1; n++) buf[n] = (unsigned char)id[n];
	if (len > 0) buf[n] = 0;
	*read = n;
	return S_OK;
}

ORD(15, SetExtentionBoardID, (const char *id, int len, int *written))
{
	char f[1100];
	FILE *o = fopen(devfile("extboard", f), "w");
	if (!o) return S_FAIL;
	*written = fprintf(o, "%.*s", len, id ? id : "");
	fclose(o);
	return S_OK;
}

ORD(16, GetHW_ID, (uint32_t *id)) { return S_NOSUPPORT; }
ORD(17, DeviceBaseAddr, (int dev, uint32_t *addr)) { return S_NOSUPPORT; }
ORD(18, GetBLVersion, (int *v)) { return S_NOSUPPORT; }
ORD(21, BackLightOn, (void)) { return state("backlight", "\1", 1, 0, 1) == 1 ? S_OK : S_FAIL; }
ORD(22, BackLightOff, (void)) { return state("backlight", "\0", 1, 0, 1) == 1 ? S_OK : S_FAIL; }

ORD(23, GetCpuTemperture, (int *t))
{
	FILE *f = fopen("/sys/class/thermal/thermal_zone0/temp", "r");
	int v, ok = f && fscanf(f, "%d", &v) == 1;
	if (f) fclose(f);
	if (!ok) return S_NOSUPPORT;
	*t = v / 1000;
	return S_OK;
}

ORD(24, FPGADownload, (const char *buf, int len)) { celog("FPGADownload %d bytes (no FPGA)", len); return S_NOSUPPORT; }

/* FRAM: a file-backed byte array; FramLock/FramUnlock take it exclusively between processes. */
static int fram(int addr, int n, void *buf, int write)
{
	if (addr < 0 || n < 0 || addr + n > FRAMSIZE) return S_FAIL;
	return state("fram", buf, n, addr, write) == n ? S_OK : S_FAIL;
}
ORD(25, FramReadByte, (int a, uint8_t *v)) { return fram(a, 1, v, 0); }
ORD(26, FramWriteByte, (int a, uint8_t v)) { return fram(a, 1, &v, 1); }
ORD(27, FramReadByteArray, (int a, int n, uint8_t *b)) { return fram(a, n, b, 0); }
ORD(28, FramWriteByteArray, (int a, int n, uint8_t *b)) { return fram(a, n, b, 1); }
ORD(29, FramReadLong, (int a, int32_t *v)) { return fram(a, 4, v, 0); }
ORD(30, FramWriteLong, (int a, int32_t v)) { return fram(a, 4, &v, 1); }
ORD(31, FramReadLongArray, (int a, int n, int32_t *b)) { return fram(a, 4 * n, b, 0); }
ORD(32, FramWriteLongArray, (int a, int n, int32_t *b)) { return fram(a, 4 * n, b, 1); }

ORD(33, FramLock, (void))
{
	char f[1100];
	if (lockfd < 0) lockfd = open(devfile("fram.lock", f), O_RDWR | O_CREAT, 0666);
	return lockfd >= 0 && !flock(lockfd, LOCK_EX) ? S_OK : S_FAIL;
}
ORD(34, FramUnlock, (void))
{
	if (lockfd < 0) return S_FAIL;
	close(lockfd), lockfd = -1;
	return S_OK;
}
ORD(35, FramSize, (int *n)) { *n = FRAMSIZE; return S_OK; }
ORD(36, FramLockStatus, (int *locked)) { *locked = lockfd >= 0; return S_OK; }

ORD(37, LEDSetStatus, (int no, int mode))
{
	uint8_t m = mode;
	return no >= 0 && no < 64 && state("leds", &m, 1, no, 1) == 1 ? S_OK : S_FAIL;
}

/* Board registers: a sparse file indexed by address. */
ORD(51, RawMemRead, (uint32_t a, uint32_t *v)) { return state("rawmem", v, 4, a, 0) == 4 ? S_OK : S_FAIL; }
ORD(52, RawMemWrite, (uint32_t a, uint32_t v)) { return state("rawmem", &v, 4, a, 1) == 4 ? S_OK : S_FAIL; }
ORD(53, Reboot, (void)) { celog("Reboot (not done)"); return S_OK; }
