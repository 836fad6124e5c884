/* Stand-in for Windows CE fatutil.dll: ScanVolumeEx walks the folder of a mounted partition (a device drive) and reports what it finds. */
#include "ce.h"
#include <ftw.h>
#include <linux/fiemap.h>
#include <linux/fs.h>
#include <pthread.h>
#include <sys/ioctl.h>

typedef struct {
	int cb;
	uint32_t flags, fat;
	uint32_t lostcl, badcl, lostch, baddirs, badfiles, total, frag, fatsok, notfixed;
	void (*progress)(uint32_t);
	int (*message)(const char *, const char *, int);
	ceh *cancel;
} SCANPARAMS;

static pthread_mutex_t m = PTHREAD_MUTEX_INITIALIZER;
static SCANPARAMS *sp;
static long count, seen, files, fragged;
static int lastpct;

static int cancelled(void)
{
	char c = 0;
	return sp->cancel && hget(sp->cancel, H_EVENT) && pread(sp->cancel->fd, &c, 1, 0) == 1 && c;
}

static int counter(const char *p, const struct stat *st, int t, struct FTW *f) { count++; return 0; }

static int visit(const char *p, const struct stat *st, int t, struct FTW *f)
{
	if (t == FTW_DNR) sp->baddirs++;
	else if (t == FTW_NS) sp->badfiles++;
	else if (t == FTW_F && S_ISREG(st->st_mode)) {
		struct { struct fiemap f; struct fiemap_extent e[2]; } fm = { .f = { .fm_length = ~0ULL, .fm_extent_count = 2 } };
		int fd = open(p, O_RDONLY);
		files++;
		if (fd < 0) sp->badfiles++;
		else if (!ioctl(fd, FS_IOC_FIEMAP, &fm) && fm.f.fm_mapped_extents > 1) fragged++;
		if (fd >= 0) close(fd);
	}
	int pct = (int)(++seen * 100 / count);
	if (sp->progress && pct != lastpct) sp->progress(lastpct = pct);
	return cancelled();
}

int ScanVolumeEx(void *vol, SCANPARAMS *p)
{
	ceh *h = hget(vol, H_PART);
	int r;
	if (!h || !p) return 6;
	if (!h->done) return 21;
	pthread_mutex_lock(&m);
	sp = p, count = seen = files = fragged = 0, lastpct = -1;
	memset(&p->lostcl, 0, 9 * sizeof(uint32_t));
	nftw(h->path, counter, 16, FTW_PHYS);
	r = count ? nftw(h->path, visit, 16, FTW_PHYS) : -1;
	p->frag = files ? (uint32_t)(fragged * 100 / files) : 0;
	p->total = p->baddirs + p->badfiles, p->fatsok = 1, p->notfixed = p->total != 0;
	if (!r && p->progress && lastpct != 100) p->progress(100);
	pthread_mutex_unlock(&m);
	return r > 0 ? 1223 : r < 0 ? 3 : 0;
}
