/* Stand-in for the controller's CEMMIAPI.dll: the breakpoint (restart line) search in a part program. */
#include "ce.h"

static volatile int pct, busy, quit;
static volatile long pos = -1;

/* Blocks until line lineNo (1-based) of the file is found; its byte offset is then the search data position. */
int CEMMI_BreakPointSearch(const char *file, int lineNo)
{
	char p[4096];
	struct stat st;
	FILE *f = fopen(cepath(file, p), "rb");
	long line = 1, off = 0;
	int c;
	pct = 0, pos = lineNo <= 1 ? 0 : -1, quit = 0;
	if (!f) return pct = 100, pos = -1, 0;
	busy = 1;
	fstat(fileno(f), &st);
	while (pos < 0 && !quit && (c = getc(f)) != EOF) {
		if (c == '\n' && ++line == lineNo) pos = off + 1;
		if (!(++off & 1023)) pct = off * 100 / (st.st_size ? st.st_size : 1);
	}
	fclose(f);
	if (!quit) pct = 100;
	busy = 0;
	return pos >= 0;
}

int CEMMI_BreakPointSearchPercent(void) { return pct; }
int CEMMI_BreakPointIsBusy(void) { return busy; }
void CEMMI_ExitBreakPointSearch(void) { quit = 1; }
int CEMMI_GetBreakPointSearchDataPosition(void) { return (int)pos; }
