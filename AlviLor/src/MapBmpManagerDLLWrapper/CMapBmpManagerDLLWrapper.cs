using System;
using System.Runtime.InteropServices;

namespace MapBmpManagerDLLWrapper
{
	/// <summary>
	/// Static entry points into one native library that keeps the map image and the view (centre,
	/// scale, draw size and display origin) in its own memory.
	/// </summary>
	public class CMapBmpManagerDLLWrapper
	{
		[DllImport("MapBmpManagerDll.dll")]
		public static extern bool 	IsMapLoaded_MapBmpMgr();

		[DllImport("MapBmpManagerDll.dll")]
		public static extern bool 	loadMapInfo_MapBmpMgr(string filename);

		/// <summary>
		/// x, y, w and h are the left, top, right and bottom of the drawing area.
		/// </summary>
		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	drawMap_MapBmpMgr(IntPtr hdc, int x, int y, int w, int h);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	Geocoord2Pixel_MapBmpMgr(double lat, double lon, ref double x, ref double y);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	SetGeoCoordViewRegion_MapBmpMgr(double lat_north, double lon_west, double lat_south, double lon_east);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	SetDrawSizeViewRegion_MapBmpMgr(int w, int h);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	ExpandRectViewRegion_MapBmpMgr(int w, int h);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	setDispOrigin_MapBmpMgr(int x, int y);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	FitViewRegion_MapBmpMgr();

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	setZoom_MapBmpMgr(double zoom);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	getCenter_MapBmpMgr(ref double lat, ref double lon);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	centering_MapBmpMgr(double lat, double lon);

		[DllImport("MapBmpManagerDll.dll")]
		public static extern void 	shift_MapBmpMgr(int dx, int dy);
	}
}
