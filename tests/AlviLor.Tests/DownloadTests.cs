/*
 * Tests the download path from the toolbar through the port dialog into frmMain's CGpsData, using
 * the logger text in Ui.Memory. The checks cover progress, track names, segments split at the 40 s
 * time gap, waypoints taken from the points of interest, and a red fix on a painted frame. A
 * second download takes its region from its own records. A logger file that cannot be read leaves
 * the dialog open with a message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlviLor;
using GpsData;
using Xunit;

public class DownloadTests
{
	[Fact]
	public void DownloadShowsTheTrackInSegmentsWithItsWaypoints()
	{
		using (frmMain f = Ui.Open())
		{
			Form dialog = Ui.Download(f, Ui.Memory);

			Assert.False(dialog.Visible);
			// download reports after every record, so the last report is 5 of 5 and sets both the
			// Maximum and the Value.
			Assert.Equal(5, Ui.Field<ToolStripProgressBar>(dialog, "toolStripProgressBar1").Maximum);
			Assert.Equal(5, Ui.Field<ToolStripProgressBar>(dialog, "toolStripProgressBar1").Value);
			CGpsData gd = Ui.Field<CGpsData>(f, "gd");
			Assert.Equal("first", gd.getTrackName(0));
			int from = 0, to = 0;
			// Records 0 and 1 form segment 1. Records 2 to 4 form segment 2, because the 40 s gap
			// from 1700006390 to 1700006430 starts it. The later TRACK second line does not start
			// a new segment.
			gd.getSegmentInfo(0, 1, ref from, ref to);
			Assert.Equal(new[] { 0, 1 }, new[] { from, to });
			gd.getSegmentInfo(0, 2, ref from, ref to);
			Assert.Equal(new[] { 2, 4 }, new[] { from, to });
			Assert.Equal(2, gd.getTrackSegmentCount(0));
			Assert.Equal(2, gd.gmphdr.waypoint_count);
			double lat = 0, lon = 0, alt = 0;
			// Waypoint 1 comes from POI 3 beta and sits at record 3, 35.03 139.05 130.
			gd.getWaypointPosition(1, ref lat, ref lon, ref alt);
			Assert.Equal(new[] { 35.03, 139.05, 130 }, new[] { lat, lon, alt });
			Assert.Equal("beta", gd.getWaypointName(1));
			using (Bitmap shot = Ui.Paint(f))
			{
				PointF p = Ui.Pixel(35.03, 139.05);
				Assert.Equal(Color.Red.ToArgb(), shot.GetPixel((int)p.X, (int)p.Y).ToArgb());
			}
		}
	}

	[Fact]
	public void ASecondDownloadTakesTheRegionOfItsOwnTrackOnly()
	{
		using (frmMain f = Ui.Open())
		{
			Ui.Download(f, "ID 7\nTRACK far\n36.00 140.00 100 1700006380\n");
			Ui.Download(f, Ui.Memory);
			double north = 0, west = 0, south = 0, east = 0;
			Ui.Field<CGpsData>(f, "gd").getTrackRegion(ref north, ref west, ref south, ref east);
			// This is the bounding box of Ui.Memory alone. The earlier fix at 36.00 140.00 lies
			// outside it.
			Assert.Equal(new[] { 35.04, 139.00, 35.00, 139.06 }, new[] { north, west, south, east });
		}
	}

	[Fact]
	public void APortThatWillNotOpenIsReportedAndTheDialogStays()
	{
		using (frmMain f = Ui.Open())
		{
			// Nothing is written to this path, so OpenPort cannot read the file and fails.
			Environment.SetEnvironmentVariable("TORTAVIK_LOGGER", Ui.Temp(".txt"));
			bool stayed = false;
			var forms = Ui.Click(f, "tSBDownload_Click",
				d => { Ui.PressDownload(d); stayed = d.Visible; d.Close(); },
				Ui.Accept);

			// The forms are the download dialog first and then the message box raised from its
			// click.
			Assert.Equal(2, forms.Count);
			Assert.Equal("The port could not be opened.", Ui.Message(forms[1]));
			Assert.True(stayed);
			Assert.Equal(0, Ui.Field<int>(f, "m_trackDataCount"));
		}
	}
}
