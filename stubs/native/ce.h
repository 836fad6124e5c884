/* Stand-in helpers shared by the Windows CE native DLL stand-ins: device state folder, log, CE path mapping, handles. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define CEMAGIC 0x43454831
enum { H_EVENT = 1, H_MUTEX, H_PROC, H_FIND, H_STORE, H_PART, H_SSEARCH, H_PSEARCH };
typedef struct { int magic, type, fd, pid, done, code, idx; DIR *dir; char path[4096], pat[256]; } ceh;

static inline ceh *hget(void *p, int type)
{
	ceh *h = p;
	if (!h || h == (void *)-1 || h->magic != CEMAGIC || (type && h->type != type)) { errno = 6; return NULL; }
	return h;
}

/* Device state lives in $CE_DEVICE_DIR (default /tmp/cedevice): clock offset, FRAM, named objects, device.log. */
static inline const char *devdir(void)
{
	static char d[1024];
	if (!*d) {
		snprintf(d, sizeof d, "%s", getenv("CE_DEVICE_DIR") ? getenv("CE_DEVICE_DIR") : "/tmp/cedevice");
		char o[1100];
		mkdir(d, 0777), snprintf(o, sizeof o, "%s/obj", d), mkdir(o, 0777);
	}
	return d;
}

static inline char *devfile(const char *name, char *out)
{
	snprintf(out, 1100, "%s/%s", devdir(), name);
	return out;
}

static inline void celog(const char *fmt, ...)
{
	char f[1100], t[32];
	int e = errno;
	FILE *o = fopen(devfile("device.log", f), "a");
	time_t now = time(NULL);
	if (o) {
		strftime(t, sizeof t, "%F %T", localtime(&now));
		fprintf(o, "%s [%d] ", t, getpid());
		va_list a;
		va_start(a, fmt), vfprintf(o, fmt, a), va_end(a);
		fputc('\n', o), fclose(o);
	}
	errno = e;
}

/* A CE path (\DiskC\x) as a Linux path (/DiskC/x), each missing component matched case-insensitively as MONO_IOMAP does. */
static inline char *cepath(const char *in, char *out)
{
	char tmp[4096], cand[4096], *sv, *tok;
	struct stat st;
	size_t n = 0;
	for (; in && *in && n < 4095; in++) out[n++] = *in == '\\' ? '/' : *in;
	out[n] = 0;
	if (!n || lstat(out, &st) == 0) return out;
	strcpy(tmp, out), strcpy(cand, out[0] == '/' ? "" : ".");
	for (tok = strtok_r(tmp, "/", &sv); tok; tok = strtok_r(NULL, "/", &sv)) {
		char base[4096];
		strcpy(base, cand);
		snprintf(cand, sizeof cand, "%s/%s", base, tok);
		if (lstat(cand, &st) == 0) continue;
		DIR *d = opendir(*base ? base : "/");
		struct dirent *e;
		while (d && (e = readdir(d)))
			if (!strcasecmp(e->d_name, tok)) { snprintf(cand, sizeof cand, "%s/%s", base, e->d_name); break; }
		if (d) closedir(d);
	}
	return strcpy(out, cand);
}
