/*
 * Exposes the native GarmapFileDll.dll exports to .NET as static P/Invoke declarations for loading
 * and saving files, editing and querying tracks and segments, the time zone offset, and waypoints.
 * The class holds no fields. None of the calls take a handle, so the tracks and waypoints they
 * read and change stay inside the native library between calls, and each result depends on what
 * earlier calls left there. Every declaration uses DllImport defaults, so strings go out with
 * default ANSI marshaling and bool results are read as four-byte integers.
 */
using System.Runtime.InteropServices;

namespace GarmapFileDLLWrapper
{
	public class CGarmapFileDLLWrapper
	{
		/// <summary>
		/// The method name is the export looked up in the library, so renaming a method here would
		/// need an EntryPoint setting to keep the binding.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	Save_GMPF(string filename);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	Load_GMPF(string filename);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	ReadPOTFile_GMPF(string filename, int potkind);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	WritePOTFile_GMPF(string filename, int potkind, string name1, string name2, double A, double F, double X, double Y, double Z);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	ReadIGCFile_GMPF(string filename, int datakind);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	WriteIGCFile_GMPF(string filename, int datakind, string id, string name1);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	WriteKMLFile_GMPF(string filename, int datakind);

		/// <summary>
		/// Each ref double is passed as a pointer, so the caller reads the six values back from its
		/// own variables after the call, as the method returns nothing.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern void	GetAutoScaleValue_GMPF(ref double left, ref double top, ref double right, ref double bottom, ref double alttop, ref double altbottom);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTimezoneOffset_GMPF();

		[DllImport("GarmapFileDll.dll")]
		public static extern void 	SetTimezoneOffset_GMPF(int o);

		[DllImport("GarmapFileDll.dll")]
		public static extern void 	DeleteTrackAll_GMPF();

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	AllocateTrackDataBuffer_GMPF(int tno, int dc);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	AddTrack_GMPF(int tc);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	DeleteTrack_GMPF(int tno);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	MergeTrackSegment_GMPF(int tno, int sgno);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	DeleteTrackSegment_GMPF(int tno, int sgno);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	UpdateDistance_GMPF(int tno, double deltaA);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	SetTrackName_GMPF(int tno, string name);

		/// <summary>
		/// The ref string is marshaled as a BSTR: native code can put a new BSTR in its place, and
		/// the runtime turns that into a .NET string and frees the native copy.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern void 	GetTrackName_GMPF(int tno, [MarshalAs(UnmanagedType.BStr)] ref string name);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTrackCount_GMPF();

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTrackDataCount_GMPF(int tno);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTrackSegmentCount_GMPF(int tno);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTrackSegmentDataCount_GMPF(int tno, int sgno);

		/// <summary>
		/// from and to are read back from the caller's variables, alongside the bool result.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	GetTrackSegment_GMPF(int tno, int sgno, ref int from, ref int to);

		/// <summary>
		/// sgno is a short here while the segment queries take an int, so the native export must
		/// take a 16-bit value in this position.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	SetTrackPosition_GMPF(int tno, int dno, short sgno, double lat, double lon, double alt);

		/// <summary>
		/// Unlike GetWaypointPosition_GMPF, which returns bool, this returns an int alongside its
		/// three ref outputs.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTrackPosition_GMPF(int tno, int dno, ref double lat, ref double lon, ref double alt);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	SetTrackUnixUTC_GMPF(int tno, int dno, int t);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTrackUnixUTC_GMPF(int tno, int dno);

		[DllImport("GarmapFileDll.dll")]
		public static extern double GetTrackDistance_GMPF(int tno, int from, int to);

		[DllImport("GarmapFileDll.dll")]
		public static extern short 	GetTrackDirection_GMPF(int tno, int from);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetElapsedTime_GMPF(int tno, int from, int to);

		/// <summary>
		/// Takes the same tno, sgno and threshold as GetAirtime_GMPF, but reports a range through
		/// from and to instead of one int.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	GetInAirFromTo_GMPF(int tno, int sgno, double threshold, ref int from, ref int to);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetAirtime_GMPF(int tno, int sgno, double threshold);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetTrackDataPtr_by_time_GMPF(int tno, int t);

		[DllImport("GarmapFileDll.dll")]
		public static extern void 	DeleteWaypointAll_GMPF();

		[DllImport("GarmapFileDll.dll")]
		public static extern void 	DeleteWaypoint_GMPF(int dno);

		/// <summary>
		/// Returns an int, while AddTrack_GMPF returns bool, so callers must check the two results
		/// differently.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern int 	AddWaypointBuffer_GMPF(int wc);

		[DllImport("GarmapFileDll.dll")]
		public static extern int 	GetWaypointCount_GMPF();

		/// <summary>
		/// rad, smbl and dspl are 16-bit and dst is a float, matching the return types of the
		/// single-field getters below, so each value keeps its width from setter to getter.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	SetWaypointData_GMPF(int dno, string id, string comment, double lat, double lon, double alt, short rad, float dst, short smbl, short dspl);

		/// <summary>
		/// Same BSTR handling as GetTrackName_GMPF: the runtime reads and frees whatever string the
		/// native side places here.
		/// </summary>
		[DllImport("GarmapFileDll.dll")]
		public static extern void 	GetWaypointID_GMPF(int dno, [MarshalAs(UnmanagedType.BStr)] ref string id);

		[DllImport("GarmapFileDll.dll")]
		public static extern void 	GetWaypointComment_GMPF(int dno, [MarshalAs(UnmanagedType.BStr)] ref string comment);

		[DllImport("GarmapFileDll.dll")]
		public static extern bool 	GetWaypointPosition_GMPF(int dno, ref double lat, ref double lon, ref double alt);

		[DllImport("GarmapFileDll.dll")]
		public static extern short 	GetWaypointRadius_GMPF(int dno);

		[DllImport("GarmapFileDll.dll")]
		public static extern float 	GetWaypointDst_GMPF(int dno);

		[DllImport("GarmapFileDll.dll")]
		public static extern short 	GetWaypointSmbl_GMPF(int dno);

		[DllImport("GarmapFileDll.dll")]
		public static extern short 	GetWaypointDspl_GMPF(int dno);
	}
}
