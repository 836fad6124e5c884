/* Stand-in for the board support library SUSI.dll: init and the panel screen switch. */
#include "ce.h"

static int screen(int on)
{
	char f[1100];
	FILE *o = fopen(devfile("screen", f), "w");
	if (o) fprintf(o, "%d\n", on), fclose(o);
	return errno = o ? 0 : 5, o != NULL;
}

int SusiInit(void) { return errno = 0, 1; }
int SusiUnInit(void) { return errno = 0, 1; }
int SusiVCScreenOn(void) { return screen(1); }
int SusiVCScreenOff(void) { return screen(0); }
