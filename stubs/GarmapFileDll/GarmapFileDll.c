/*
 * Stand-in for the native file library GarmapFileDll.dll that CGarmapFileDLLWrapper calls, with
 * the entry points AlviLor uses. It keeps one set of tracks and one of waypoints in memory,
 * saves and loads them as gm2 files in a plain text form of its own, and writes and reads
 * track 0 as an IGC flight record.
 *
 * gm2:  GM2 <timezone offset> <track count> <waypoint count>
 *       a track:    T <point count>, its name, then a line a point: <segment> <lat> <lon> <alt> <unix UTC>
 *       a waypoint: W <lat> <lon> <alt> <radius> <dst> <symbol> <display>, its id, its comment
 */
#include <ctype.h>
#include <iconv.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct { short sg; double lat, lon, alt; int t; } Point;
typedef struct { char *name; int count; Point *pt; } Track;
typedef struct { char *id, *cmt; double lat, lon, alt; short rad; float dst; short smbl, dspl; } Waypoint;

static Track *trk;
static int trk_count;
static Waypoint *wpt;
static int wpt_count;
static int tz_offset;
static char line[4096];

static const char *nz(const char *s) { return s ? s : ""; }

static char *next_line(FILE *f)
{
	if (!fgets(line, sizeof line, f)) line[0] = 0;
	line[strcspn(line, "\r\n")] = 0;
	return line;
}

/* Appends add zeroed elements of size bytes to the array p of *count elements. */
static void *append(void *p, int *count, int add, size_t size)
{
	p = realloc(p, (*count + add) * size);
	memset((char *)p + *count * size, 0, add * size);
	*count += add;
	return p;
}

void SetTimezoneOffset_GMPF(int o) { tz_offset = o; }

void DeleteTrackAll_GMPF(void)
{
	for (int i = 0; i < trk_count; i++) { free(trk[i].name); free(trk[i].pt); }
	free(trk);
	trk = NULL;
	trk_count = 0;
}

int AddTrack_GMPF(int tc)
{
	trk = append(trk, &trk_count, tc, sizeof *trk);
	return 1;
}

int AllocateTrackDataBuffer_GMPF(int tno, int dc)
{
	free(trk[tno].pt);
	trk[tno].pt = calloc(dc, sizeof(Point));
	trk[tno].count = dc;
	return 1;
}

int SetTrackName_GMPF(int tno, const char *name)
{
	free(trk[tno].name);
	trk[tno].name = strdup(nz(name));
	return 1;
}

int SetTrackPosition_GMPF(int tno, int dno, short sgno, double lat, double lon, double alt)
{
	Point *p = &trk[tno].pt[dno];
	p->sg = sgno; p->lat = lat; p->lon = lon; p->alt = alt;
	return 1;
}

int SetTrackUnixUTC_GMPF(int tno, int dno, int t) { trk[tno].pt[dno].t = t; return 1; }
int GetTrackCount_GMPF(void) { return trk_count; }
int GetTrackDataCount_GMPF(int tno) { return trk[tno].count; }
int GetTrackUnixUTC_GMPF(int tno, int dno) { return trk[tno].pt[dno].t; }

/* Returns the point's segment number. */
int GetTrackPosition_GMPF(int tno, int dno, double *lat, double *lon, double *alt)
{
	Point *p = &trk[tno].pt[dno];
	*lat = p->lat; *lon = p->lon; *alt = p->alt;
	return p->sg;
}

void DeleteWaypointAll_GMPF(void)
{
	for (int i = 0; i < wpt_count; i++) { free(wpt[i].id); free(wpt[i].cmt); }
	free(wpt);
	wpt = NULL;
	wpt_count = 0;
}

int AddWaypointBuffer_GMPF(int wc)
{
	wpt = append(wpt, &wpt_count, wc, sizeof *wpt);
	return wpt_count;
}

int SetWaypointData_GMPF(int dno, const char *id, const char *comment, double lat, double lon,
	double alt, short rad, float dst, short smbl, short dspl)
{
	Waypoint *w = &wpt[dno];
	free(w->id);
	free(w->cmt);
	w->id = strdup(nz(id)); w->cmt = strdup(nz(comment));
	w->lat = lat; w->lon = lon; w->alt = alt;
	w->rad = rad; w->dst = dst; w->smbl = smbl; w->dspl = dspl;
	return 1;
}

int GetWaypointCount_GMPF(void) { return wpt_count; }
short GetWaypointRadius_GMPF(int dno) { return wpt[dno].rad; }

int GetWaypointPosition_GMPF(int dno, double *lat, double *lon, double *alt)
{
	*lat = wpt[dno].lat; *lon = wpt[dno].lon; *alt = wpt[dno].alt;
	return 1;
}

/* Hands back a BSTR as Mono reads one: byte length, UTF-16LE text, NUL; the caller frees it. */
void GetWaypointID_GMPF(int dno, char **id)
{
	char *in = (char *)nz(wpt[dno].id), *b, *out;
	size_t inleft = strlen(in), outleft = inleft * 2;
	iconv_t cd = iconv_open("UTF-16LE", "UTF-8");

	b = calloc(1, outleft + 6);
	out = b + 4;
	iconv(cd, &in, &inleft, &out, &outleft);
	iconv_close(cd);
	*(unsigned *)b = (unsigned)(out - (b + 4));
	*id = b + 4;
}

int Save_GMPF(const char *filename)
{
	FILE *f = fopen(filename, "w");

	if (!f) return 0;
	fprintf(f, "GM2 %d %d %d\n", tz_offset, trk_count, wpt_count);
	for (int i = 0; i < trk_count; i++) {
		fprintf(f, "T %d\n%s\n", trk[i].count, nz(trk[i].name));
		for (int j = 0; j < trk[i].count; j++) {
			Point *p = &trk[i].pt[j];
			fprintf(f, "%d %.17g %.17g %.17g %d\n", p->sg, p->lat, p->lon, p->alt, p->t);
		}
	}
	for (int i = 0; i < wpt_count; i++) {
		Waypoint *w = &wpt[i];
		fprintf(f, "W %.17g %.17g %.17g %d %.9g %d %d\n%s\n%s\n", w->lat, w->lon, w->alt,
			w->rad, w->dst, w->smbl, w->dspl, nz(w->id), nz(w->cmt));
	}
	return fclose(f) == 0;
}

int Load_GMPF(const char *filename)
{
	int tz, tc, wc, n = 0;
	FILE *f = fopen(filename, "r");

	if (!f) return 0;
	if (sscanf(next_line(f), "GM2 %d %d %d", &tz, &tc, &wc) != 3) {
		fclose(f);
		return 0;
	}
	DeleteTrackAll_GMPF();
	DeleteWaypointAll_GMPF();
	tz_offset = tz;
	AddTrack_GMPF(tc);
	for (int i = 0; i < tc; i++) {
		sscanf(next_line(f), "T %d", &n);
		AllocateTrackDataBuffer_GMPF(i, n);
		trk[i].name = strdup(next_line(f));
		for (int j = 0; j < n; j++) {
			Point *p = &trk[i].pt[j];
			sscanf(next_line(f), "%hd %lf %lf %lf %d", &p->sg, &p->lat, &p->lon, &p->alt, &p->t);
		}
	}
	AddWaypointBuffer_GMPF(wc);
	for (int i = 0; i < wc; i++) {
		Waypoint *w = &wpt[i];
		sscanf(next_line(f), "W %lf %lf %lf %hd %f %hd %hd", &w->lat, &w->lon, &w->alt,
			&w->rad, &w->dst, &w->smbl, &w->dspl);
		w->id = strdup(next_line(f));
		w->cmt = strdup(next_line(f));
	}
	fclose(f);
	return 1;
}

/* Track 0 as an IGC flight record: A, HFDTE (UTC date of the first fix), pilot, a B record a fix. */
int WriteIGCFile_GMPF(const char *filename, int datakind, const char *id, const char *name1)
{
	FILE *f;
	struct tm d;
	time_t t;

	if (trk_count < 1 || !(f = fopen(filename, "w"))) return 0;
	t = trk[0].count ? trk[0].pt[0].t : 0;
	gmtime_r(&t, &d);
	fprintf(f, "A%s\r\nHFDTE%02d%02d%02d\r\nHFPLTPILOT:%s\r\n", nz(id),
		d.tm_mday, d.tm_mon + 1, d.tm_year % 100, nz(name1));
	for (int i = 0; i < trk[0].count; i++) {
		Point *p = &trk[0].pt[i];
		int la = (int)lround(fabs(p->lat) * 60000), lo = (int)lround(fabs(p->lon) * 60000);
		int alt = (int)lround(p->alt);
		t = p->t;
		gmtime_r(&t, &d);
		fprintf(f, "B%02d%02d%02d%02d%05d%c%03d%05d%cA%05d%05d\r\n", d.tm_hour, d.tm_min, d.tm_sec,
			la / 60000, la % 60000, p->lat < 0 ? 'S' : 'N',
			lo / 60000, lo % 60000, p->lon < 0 ? 'W' : 'E', alt, alt);
	}
	return fclose(f) == 0;
}

/* The B records as one track in segment 1, dated from HFDTE and rolling on past midnight. */
int ReadIGCFile_GMPF(const char *filename, int datakind)
{
	FILE *f = fopen(filename, "r");
	struct tm d = {0};
	time_t day = 0;
	int last = -1;

	if (!f) return 0;
	DeleteTrackAll_GMPF();
	DeleteWaypointAll_GMPF();
	AddTrack_GMPF(1);
	while (fgets(line, sizeof line, f)) {
		int h, mi, s, lad, lam, lod, lom, pa, ga;
		char ns, ew, *p = line + 5;

		if (!strncmp(line, "HFDTE", 5)) {
			while (*p && !isdigit((unsigned char)*p)) p++;
			if (sscanf(p, "%2d%2d%2d", &d.tm_mday, &d.tm_mon, &d.tm_year) == 3) {
				d.tm_mon -= 1;
				d.tm_year += 100;
				day = timegm(&d);
			}
		} else if (sscanf(line, "B%2d%2d%2d%2d%5d%c%3d%5d%c%*c%5d%5d", &h, &mi, &s,
				&lad, &lam, &ns, &lod, &lom, &ew, &pa, &ga) == 11) {
			int tod = h * 3600 + mi * 60 + s;
			Point *pt;

			if (tod < last) day += 86400;
			last = tod;
			trk[0].pt = append(trk[0].pt, &trk[0].count, 1, sizeof(Point));
			pt = &trk[0].pt[trk[0].count - 1];
			pt->sg = 1;
			pt->lat = (lad + lam / 60000.0) * (ns == 'S' ? -1 : 1);
			pt->lon = (lod + lom / 60000.0) * (ew == 'W' ? -1 : 1);
			pt->alt = ga;
			pt->t = (int)(day + tod);
		}
	}
	fclose(f);
	return 1;
}
