/*
 * Stand-in for the native map library MapBmpManagerDll.dll that CMapBmpManagerDLLWrapper calls.
 * It keeps one map image and one view: a centre, a scale in pixels per degree of longitude and of
 * latitude, the draw size and the display origin. The image is drawn with libgdiplus.
 *
 * A map description (mapinfo.dat) is plain text: the image file (BMP or PNG), relative to the
 * description's folder, on the first line; its north, west, south and east edges in degrees on
 * the second.
 */
#include <iconv.h>
#include <math.h>
#include <stdio.h>
#include <string.h>

int GdipLoadImageFromFile(const char *utf16path, void **image);
int GdipDisposeImage(void *image);
int GdipGetImageWidth(void *image, unsigned *w);
int GdipGetImageHeight(void *image, unsigned *h);
int GdipCreateFromHDC(void *hdc, void **graphics);
int GdipDeleteGraphics(void *graphics);
int GdipSetClipRectI(void *graphics, int x, int y, int w, int h, int mode);
int GdipSetClipGraphics(void *graphics, void *src, int mode);
int GdipGetDC(void *graphics, void **hdc);
int GdipReleaseDC(void *graphics, void *hdc);
int GdipDrawImageRectRectI(void *graphics, void *image, int dx, int dy, int dw, int dh,
	int sx, int sy, int sw, int sh, int unit, void *attr, void *cb, void *cbdata);

static double c_lat, c_lon, scale_x = 1, scale_y = 1;
static int draw_w, draw_h, org_x, org_y;
static double rgn_n, rgn_w, rgn_s, rgn_e;
static void *map_img;
static unsigned map_pw, map_ph;
static double map_n, map_w, map_s, map_e;

int IsMapLoaded_MapBmpMgr(void) { return map_img != NULL; }

void Geocoord2Pixel_MapBmpMgr(double lat, double lon, double *x, double *y)
{
	*x = draw_w / 2.0 + (lon - c_lon) * scale_x - org_x;
	*y = draw_h / 2.0 - (lat - c_lat) * scale_y - org_y;
}

void SetGeoCoordViewRegion_MapBmpMgr(double n, double w, double s, double e)
{
	rgn_n = n; rgn_w = w; rgn_s = s; rgn_e = e;
}

void SetDrawSizeViewRegion_MapBmpMgr(int w, int h) { draw_w = w; draw_h = h; }
void ExpandRectViewRegion_MapBmpMgr(int w, int h) { draw_w = w; draw_h = h; }
void setDispOrigin_MapBmpMgr(int x, int y) { org_x = x; org_y = y; }

void FitViewRegion_MapBmpMgr(void)
{
	double s = fmin(draw_w / (rgn_e - rgn_w), draw_h / (rgn_n - rgn_s));
	c_lat = (rgn_n + rgn_s) / 2;
	c_lon = (rgn_w + rgn_e) / 2;
	if (isfinite(s)) scale_x = scale_y = s;
}

/* With a map, zoom against the image's own resolution; without, a factor on the present scale. */
void setZoom_MapBmpMgr(double zoom)
{
	if (map_img) {
		scale_x = zoom * map_pw / (map_e - map_w);
		scale_y = zoom * map_ph / (map_n - map_s);
	} else {
		scale_x *= zoom;
		scale_y *= zoom;
	}
}

void getCenter_MapBmpMgr(double *lat, double *lon) { *lat = c_lat; *lon = c_lon; }
void centering_MapBmpMgr(double lat, double lon) { c_lat = lat; c_lon = lon; }

/* The view follows the mouse: the point under the cursor stays under it. */
void shift_MapBmpMgr(int dx, int dy)
{
	c_lon -= dx / scale_x;
	c_lat += dy / scale_y;
}

int loadMapInfo_MapBmpMgr(const char *filename)
{
	char path[4096], line[2048], wpath[8192] = {0};
	double n, w, s, e;
	void *img;
	FILE *f = fopen(filename, "r");
	const char *slash = strrchr(filename, '/');
	int dir = slash ? (int)(slash - filename + 1) : 0;

	if (!f) return 0;
	if (!fgets(line, sizeof line, f) || fscanf(f, "%lf %lf %lf %lf", &n, &w, &s, &e) != 4) {
		fclose(f);
		return 0;
	}
	fclose(f);
	line[strcspn(line, "\r\n")] = 0;
	snprintf(path, sizeof path, "%.*s%s", dir, filename, line);

	char *in = path, *out = wpath;
	size_t inleft = strlen(path), outleft = sizeof wpath - 2;
	iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
	iconv(cd, &in, &inleft, &out, &outleft);
	iconv_close(cd);
	if (GdipLoadImageFromFile(wpath, &img) != 0) return 0;

	if (map_img) GdipDisposeImage(map_img);
	map_img = img;
	GdipGetImageWidth(img, &map_pw);
	GdipGetImageHeight(img, &map_ph);
	map_n = n; map_w = w; map_s = s; map_e = e;
	centering_MapBmpMgr((n + s) / 2, (w + e) / 2);
	setZoom_MapBmpMgr(1.0);
	return 1;
}

void drawMap_MapBmpMgr(void *hdc, int x, int y, int w, int h)
{
	void *g, *dc;
	double x0, y0, x1, y1;

	if (!map_img || GdipCreateFromHDC(hdc, &g) != 0) return;
	Geocoord2Pixel_MapBmpMgr(map_n, map_w, &x0, &y0);
	Geocoord2Pixel_MapBmpMgr(map_s, map_e, &x1, &y1);
	/* Like a real device context, draw only inside the area being painted: under Mono the hdc is
	   the paint's own Graphics, whose clip is that area, and g starts with no clip. Its clip can
	   be read only while its device context is released; it is taken again for ReleaseHdc. */
	GdipReleaseDC(hdc, hdc);
	GdipSetClipGraphics(g, hdc, 0);
	GdipGetDC(hdc, &dc);
	GdipSetClipRectI(g, x, y, w - x, h - y, 1);
	GdipDrawImageRectRectI(g, map_img, (int)x0, (int)y0, (int)(x1 - x0), (int)(y1 - y0),
		0, 0, map_pw, map_ph, 2, NULL, NULL, NULL);
	GdipDeleteGraphics(g);
}
