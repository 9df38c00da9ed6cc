/*
 * Saves a downloaded track through the toolbar's save dialog, then loads the file into a new
 * frmMain. The checks confirm that records, segments, waypoints and times come back, for filter 1
 * (.gm2) and filter 2 (.igc). A save with nothing loaded shows a message instead.
 */
using System;
using System.IO;
using System.Linq;
using AlviLor;
using GpsData;
using Xunit;

public class SaveLoadTests
{
	static CGpsData SaveThenLoad(string file, int filterIndex)
	{
		using (frmMain f = Ui.Open())
		{
			Ui.Download(f, Ui.Memory);
			Ui.Click(f, "tSBSave_Click", Ui.ChooseFile(file, filterIndex));
		}
		using (frmMain f = Ui.Open())
		{
			Ui.Click(f, "tSBLoad_Click", Ui.ChooseFile(file, filterIndex));
			Assert.Equal(5, Ui.Field<int>(f, "m_trackDataCount"));
			return Ui.Field<CGpsData>(f, "gd");
		}
	}

	[Fact]
	public void Gm2LoadGivesBackTheSavedTrackSegmentsAndWaypoints()
	{
		CGpsData gd = SaveThenLoad(Ui.Temp(".gm2"), 1);

		GpsDataClass_TrackData td = gd.getTrackData(0, 3);
		// Record 3 is the first fix after the 40 s gap, so its segment is 2.
		Assert.Equal(new[] { 35.03, 139.05, 130, 1700006440, 2 }, new[] { td.Latitude, td.Longitude, td.Altitude, td.time_utc, td.SegmentNo });
		Assert.Equal(2, gd.getTrackSegmentCount(0));
		Assert.Equal(2, gd.gmphdr.waypoint_count);
		double lat = 0, lon = 0, alt = 0, radius = 0, min = 0, max = 0;
		gd.getWaypointPosition(1, ref lat, ref lon, ref alt);
		gd.getWaypointProp(1, ref radius, ref min, ref max);
		Assert.Equal(new[] { 35.03, 139.05, 130, 400 }, new[] { lat, lon, alt, radius });
		Assert.Equal("beta", gd.getWaypointName(1));
	}

	[Fact]
	public void IgcHoldsTheFixesAsBRecordsAndLoadsBackAcrossMidnight()
	{
		string file = Ui.Temp(".igc");
		CGpsData gd = SaveThenLoad(file, 2);

		string[] lines = File.ReadAllLines(file);
		Assert.Equal(new[] { "AID", "HFDTE141123", "HFPLTPILOT:NAME1" }, lines.Take(3));
		// IGC B record: time 23:59:40, 35°00.000'N, 139°00.000'E, validity A, then both altitudes
		// as 00100.
		Assert.Equal("B2359403500000N13900000EA0010000100", lines[3]);
		// The last record crosses midnight: 00:00:50, 35°02.400'N = 35.04, 139°03.600'E = 139.06,
		// altitudes 140.
		Assert.Equal("B0000503502400N13903600EA0014000140", lines[7]);
		GpsDataClass_TrackData td = gd.getTrackData(0, 4);
		// The time of day wraps, yet time_utc must come back as the later 1700006450. Values are
		// rounded to 9 places because minutes converted to degrees are not exact doubles.
		Assert.Equal(new[] { 35.04, 139.06, 140, 1700006450, 1 }, new[] { td.Latitude, td.Longitude, td.Altitude, td.time_utc, td.SegmentNo }.Select(x => Math.Round(x, 9)));
	}

	[Fact]
	public void SaveWithNothingLoadedSaysNoData()
	{
		using (frmMain f = Ui.Open())
		{
			var forms = Ui.Click(f, "tSBSave_Click", Ui.Accept);
			Assert.Equal("NO DATA", Ui.Message(forms.Single()));
		}
	}
}
