/*
 * Holds one set of GPS tracks and waypoints in memory and writes or reads it as XML. A caller
 * first sizes the tracks with allocateTrack. It then sizes each track with allocateTrackData,
 * fills its points with setTrackData, and calls updateTrackProp. That call builds per-segment
 * index ranges and widens the shared bounding region, and it must run before segments or the
 * region are read. Waypoints are sized in one step by allocateWaypoint; after that, their setters
 * and getters ignore out-of-range indices. The header's counts are the bounds that the name and
 * waypoint accessors check.
 */
namespace GpsData
{
	using System;
	using System.IO;
	using System.Xml;
	//Import Xml serialization class.
	using System.Xml.Serialization;
	
	public class CGpsData
	{
		public GpsDataClass_Header gmphdr;
		public GpsDataClass_TrackHeader[] gmptrkhdr;
		public GpsDataClass_TrackData[][] gmptrkdat;
		public GpsDataClass_TrackRegion  gmptrkrgn;
		public GpsDataClasss_Waypoint[]  gmpwpt;

		public CGpsData()
		{
			gmphdr = new GpsDataClass_Header();

			gmphdr.progname    = "Garmap CE";
			gmphdr.version     = 101;
			// Offset of the local zone at construction time, in whole seconds; for example, UTC+9
			// gives 32400. It includes daylight saving if that is in effect at that moment.
			gmphdr.tz_offset   = (int)(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now)).TotalSeconds;

			gmphdr.track_count = 0;
			gmphdr.waypoint_count = 0;

			gmptrkrgn = new GpsDataClass_TrackRegion();
			gmptrkrgn.clear();
		}

		// ヘッダ情報の取得
		public int getTzOffset()
		{
			return gmphdr.tz_offset;
		}

		// +++++ トラック情報の処理 +++++
		public void deallocateTrack()
		{
			gmphdr.track_count = 0;
			gmptrkhdr = null;
			gmptrkdat = null;
		}
		/// <summary>
		/// Any earlier track headers, point arrays and region are replaced without being kept.
		/// </summary>
		public bool allocateTrack(int nTracks)
		{
			// Apart from the constructor, only this call clears the region, so the region keeps
			// growing over every track that updateTrackProp processes until the next allocation.
			gmptrkrgn.clear();
			gmphdr.track_count = nTracks;
			// Header and point slots start null, so allocateTrackData must run for a track before
			// its name, count or points are used.
			gmptrkhdr = new GpsDataClass_TrackHeader[nTracks];
			gmptrkdat = new GpsDataClass_TrackData[nTracks][];
			return true;
		}
		public bool allocateTrackData(int tno, int nData)
		{
			gmptrkhdr[tno]           = new GpsDataClass_TrackHeader();
			gmptrkhdr[tno].DataCount = nData;
			gmptrkdat[tno] = new GpsDataClass_TrackData[nData];
			return true;
		}
		public int getTrackCount()
		{
			return gmphdr.track_count;
		}
		public bool setTrackName(int tno, String name)
		{
			// The check covers only the range 0 to track_count-1; the header for tno must already
			// exist from allocateTrackData.
			if( 0>tno  || gmphdr.track_count<=tno){
				return false;
			}
			gmptrkhdr[tno].name = name;
			return true;
		}
		public String getTrackName(int tno)
		{
			if( 0>tno  || gmphdr.track_count<=tno){
				return "error";
			}
			return gmptrkhdr[tno].name;
		}
		public int getTrackDataCount(int tno)
		{
			return gmptrkhdr[tno].DataCount;
		}
		public bool setTrackData(int tno, int dno, GpsDataClass_TrackData td)
		{
			// updateTrackProp treats SegmentNo as 1-based, and the largest value seen becomes
			// SegmentCount. For example, points numbered 1 and 3 give three segments, and segment
			// 2 ends up as -1, -1.
			gmptrkdat[tno][dno] = td;

			// セグメント番号の最大を記録
			if( td.SegmentNo > gmptrkhdr[tno].SegmentCount){
				gmptrkhdr[tno].SegmentCount = td.SegmentNo;
			}

			return true;
		}
		public bool updateTrackProp(int tno)
		{
			int nSegments = gmptrkhdr[tno].SegmentCount;
			int nData     = gmptrkhdr[tno].DataCount;
			// One [from, to] pair per segment, indexed by segment number minus one.
			gmptrkhdr[tno].segInfo = new int[nSegments][];

			// セグメントすうカウント
			for( int sg=1; sg<=nSegments; sg++){
				int from = -1;
				int to   = -1;
				gmptrkhdr[tno].segInfo[sg-1]    = new int[2];

				// Each segment rescans every point, so the cost is segments times points. The
				// region checks give the same result on each pass, and a track with no segments
				// leaves the region unchanged.
				for( int i=0; i<nData; i++){

					// セグメント始終の判定
					if( sg == gmptrkdat[tno][i].SegmentNo){
						if( -1 == from){
							from = i;
						}

						// from keeps the first index and to the last index carrying this number,
						// even if other segments lie between them. For example, SegmentNo
						// 1,1,2,2,2 gives {0,1} and {2,4}, and 1,2,1 gives segment 1 as {0,2}.
						to = i;
					}

					// 全体のリージョン更新
					if( gmptrkrgn.lat_north < gmptrkdat[tno][i].Latitude ){
						gmptrkrgn.lat_north = gmptrkdat[tno][i].Latitude;
					}
					if( gmptrkrgn.lat_south > gmptrkdat[tno][i].Latitude ){
						gmptrkrgn.lat_south = gmptrkdat[tno][i].Latitude;
					}
					if( gmptrkrgn.lon_west > gmptrkdat[tno][i].Longitude ){
						gmptrkrgn.lon_west = gmptrkdat[tno][i].Longitude;
					}
					if( gmptrkrgn.lon_east < gmptrkdat[tno][i].Longitude ){
						gmptrkrgn.lon_east = gmptrkdat[tno][i].Longitude;
					}
				}

				// セグメント情報を格納
				gmptrkhdr[tno].segInfo[sg-1][0] = from;
				// A segment number that has no points stays at -1, -1.
				gmptrkhdr[tno].segInfo[sg-1][1] = to;
			}

			return true;
		}
		public int getTrackSegmentCount(int tno)
		{
			return gmptrkhdr[tno].SegmentCount;
		}
		public bool getSegmentInfo(int tno, int sgno, ref int from, ref int to)
		{
			// sgno is 1-based and is valid only after updateTrackProp has built segInfo.
			from = gmptrkhdr[tno].segInfo[sgno-1][0];
			to   = gmptrkhdr[tno].segInfo[sgno-1][1];
			return true;
		}
		public GpsDataClass_TrackData getTrackData(int tno, int dno)
		{
			return gmptrkdat[tno][dno];
		}
		public void getTrackRegion(ref double lat_north, ref double lon_west, ref double lat_south, ref double lon_east)
		{
			// Returns the box around every track processed since the last clear, not around a
			// single track.
			lat_north = gmptrkrgn.lat_north;
			lon_west  = gmptrkrgn.lon_west;
			lat_south = gmptrkrgn.lat_south;
			lon_east  = gmptrkrgn.lon_east;
		}

		// +++++ ウェイポイント情報の処理 +++++
		public void deallocateWaypoint()
		{
			gmpwpt = null;
			gmphdr.waypoint_count = 0;
		}
		public void allocateWaypoint(int nWaypoints)
		{
			gmpwpt = new GpsDataClasss_Waypoint[nWaypoints];
			gmphdr.waypoint_count = nWaypoints;
			
			// Every slot gets an object, so the setters below can write fields without checking
			// for null.
			for( int i=0; i<nWaypoints; i++){
				gmpwpt[i] = new GpsDataClasss_Waypoint();
			}
		}
		public void setWaypointName(int wno, String name)
		{
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return;
			}
			gmpwpt[wno].name = name;
		}
		public String getWaypointName(int wno)
		{
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return "no name";
			}
			return gmpwpt[wno].name;
		}
		public void setWaypointComment(int wno, String comment)
		{
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return;
			}
			gmpwpt[wno].comment = comment;
		}
		public String getWaypointComment(int wno)
		{
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return "no comment";
			}
			return gmpwpt[wno].comment;
		}
		public void setWaypointPosition(int wno, double latitude, double longitude, double altitude)
		{
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return;
			}
			gmpwpt[wno].latitude  = latitude;
			gmpwpt[wno].longitude = longitude;
			gmpwpt[wno].altitude  = altitude;
		}
		public void getWaypointPosition(int wno, ref double latitude, ref double longitude, ref double altitude)
		{
			// When the index is out of range, the ref arguments keep the caller's values.
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return;
			}
			latitude  = gmpwpt[wno].latitude;
			longitude = gmpwpt[wno].longitude;
			altitude  = gmpwpt[wno].altitude;
		}
		public void setWaypointProp(int wno, double radius, double limit_height_min, double limit_height_max)
		{
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return;
			}
			gmpwpt[wno].radius           = radius;
			gmpwpt[wno].limit_height_min = limit_height_min;
			gmpwpt[wno].limit_height_max = limit_height_max;
		}
		public void getWaypointProp(int wno, ref double radius, ref double limit_height_min, ref double limit_height_max)
		{
			if( 0>wno  || gmphdr.waypoint_count<=wno){
				return;
			}
			radius           = gmpwpt[wno].radius;
			limit_height_min = gmpwpt[wno].limit_height_min;
			limit_height_max = gmpwpt[wno].limit_height_max;
		}

		public bool save(String filename)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(CGpsData));
			// FileMode.Create overwrites any existing file, and the serializer writes the public
			// fields of this object.
			FileStream fs = new FileStream(filename, FileMode.Create);
			serializer.Serialize(fs, this);
			fs.Close();
			return true;
		}
		public bool load(String filename)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(CGpsData));
			CGpsData newData;
			using (FileStream fs = new FileStream(filename, FileMode.Open)){
				// The serializer builds a fresh instance, which runs the constructor before the
				// values from the file replace its fields.
				newData = (CGpsData)serializer.Deserialize(fs);
			}

			// The fields are taken over by reference from the loaded instance, and the region
			// comes from the file rather than being recomputed.
			gmphdr      = newData.gmphdr;
			gmptrkhdr   = newData.gmptrkhdr;
			gmptrkdat   = newData.gmptrkdat;
			gmptrkrgn   = newData.gmptrkrgn;
			gmpwpt      = newData.gmpwpt;
			return true;
		}
	}
}
