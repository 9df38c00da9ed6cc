/*
 * Plain data holders for a GPS data set: a header with the timezone offset and counts, a per-track
 * header with its points and segment table, a point record, a bounding region and a waypoint.
 */
using System;

namespace GpsData
{
	public class GpsDataClass_Header{
		public String progname;
		public int version;
		public int tz_offset; 		// timezone offset seconds 
		public int track_count;
		public int waypoint_count;
	};
	public class GpsDataClass_TrackHeader{
		public String name;
		public int DataCount;
		public int SegmentCount;					
		public int[][] segInfo;
		public GpsDataClass_TrackData[] trackData;
	};
	public class GpsDataClass_TrackData{
		public double Latitude;
		public double Longitude;
		public int time_utc;
		public int SegmentNo;
		public int Direction;
		public double Altitude;
		public double Distance;
		/// <summary>
		/// Allocated with each instance, so spare[0] and spare[1] can be assigned directly.
		/// </summary>
		public int[] spare = new int[2];
	};
	public class GpsDataClass_TrackRegion{
		public double	lat_north;
		public double	lon_west;
		public double	lat_south;
		public double	lon_east;
		/// <summary>
		/// Sets an inverted box, with north and east below and south and west above any valid
		/// coordinate, so min/max comparisons against a real point replace every bound.
		/// </summary>
		public void	clear(){
			lat_north = -999;
			lon_west = 999;
			lat_south = 999;
			lon_east = -999;
		}
	};
	public class GpsDataClasss_Waypoint{
		public String name;
		public String comment;
		public double latitude;
		public double longitude;
		public double altitude;
		public double radius;
		public double limit_height_min;
		public double limit_height_max;
	};
}
