/*
 * Checks that frmMain opens visible with its toolbar buttons in a fixed order. It also tests
 * CGpsData without the form: an XML save and load of a track with a name, segments and a waypoint,
 * and the region of a two-point track.
 */
using System.Linq;
using System.Windows.Forms;
using AlviLor;
using GpsData;
using Xunit;

public class StartTests
{
	[Fact]
	public void MainWindowOpensWithItsToolbar()
	{
		using (frmMain f = Ui.Open())
		{
			Assert.True(f.Visible);
			// The comparison is by sequence, so the order of the buttons matters as well as their
			// text.
			Assert.Equal(new[] { "LoadMap", "Download", "Zi", "Zo", "OrgSize", "Save", "Load", "Centering" },
				Ui.Field<ToolStrip>(f, "toolStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text));
		}
	}
}

public class GpsDataTests
{
	/// <summary>
	/// Takes latitude and longitude pairs. SegmentNo = 1 + i / 2 puts records in pairs, so three
	/// points fall in segments 1, 1 and 2. updateTrackProp runs after every record is set.
	/// </summary>
	static CGpsData Track(params double[] latLon)
	{
		CGpsData gd = new CGpsData();
		gd.allocateTrack(1);
		gd.allocateTrackData(0, latLon.Length / 2);
		for (int i = 0; i < latLon.Length / 2; i++)
		{
			gd.setTrackData(0, i, new GpsDataClass_TrackData { Latitude = latLon[2 * i], Longitude = latLon[2 * i + 1], SegmentNo = 1 + i / 2, time_utc = i });
		}
		gd.updateTrackProp(0);
		return gd;
	}

	[Fact]
	public void XmlSaveAndLoadKeepTracksSegmentsAndWaypoints()
	{
		CGpsData gd = Track(35.0, 139.0, 35.1, 139.1, 35.2, 139.2);
		gd.setTrackName(0, "flight");
		gd.allocateWaypoint(1);
		gd.setWaypointName(0, "top");
		gd.setWaypointPosition(0, 35.1, 139.1, 1200);
		string file = Ui.Temp(".xml");
		gd.save(file);

		CGpsData back = new CGpsData();
		back.load(file);
		int from = 0, to = 0;
		back.getSegmentInfo(0, 2, ref from, ref to);
		// Segment 2 of the three-point track holds only record 2, so from and to are both 2.
		Assert.Equal(new[] { 2, 2 }, new[] { from, to });
		Assert.Equal("flight", back.getTrackName(0));
		Assert.Equal(139.2, back.getTrackData(0, 2).Longitude);
		double lat = 0, lon = 0, alt = 0;
		back.getWaypointPosition(0, ref lat, ref lon, ref alt);
		Assert.Equal(new[] { 35.1, 139.1, 1200 }, new[] { lat, lon, alt });
		Assert.Equal("top", back.getWaypointName(0));
	}

	[Fact]
	public void TheRegionOfAOneSegmentTrackRunningNorthEastSpansItsFirstAndLastFix()
	{
		CGpsData gd = Track(35.00, 139.00, 35.01, 139.01);
		double north = 0, west = 0, south = 0, east = 0;
		gd.getTrackRegion(ref north, ref west, ref south, ref east);
		// North and south are the larger and smaller latitude. West and east are the smaller and
		// larger longitude.
		Assert.Equal(new[] { 35.01, 139.00, 35.00, 139.01 }, new[] { north, west, south, east });
	}
}
