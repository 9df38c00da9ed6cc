/*
 * Tests how frmMain sets, draws and moves the native library's view. The view state is read back
 * through getCenter_MapBmpMgr and Geocoord2Pixel_MapBmpMgr, and painted pixels are compared. The
 * tests cover zooming with and without a map, a map drawn under the track, clipped repaints,
 * dragging, resizing, centring, and a file that holds only a waypoint. LoadMap goes through the
 * LoadMap toolbar handler and its file dialog, so the map is in place before each download.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using AlviLor;
using MapBmpManagerDLLWrapper;
using Xunit;

// The map library keeps one map for the process: the test without a map comes first.
[TestCaseOrderer("DeclarationOrder", "AlviLor.Tests")]
public class MapViewTests
{
	static readonly Color West = Color.FromArgb(0, 0, 255), East = Color.FromArgb(0, 255, 0);

	// A 200 x 140 pixel map of 34.98..35.05 N, 138.98..139.08 E, its west half blue, its east half green.
	static void LoadMap(frmMain f)
	{
		// The map info file names the image by file name only and is written next to it in the
		// temp folder.
		string image = Ui.Temp(".png");
		using (Bitmap map = new Bitmap(200, 140))
		using (Graphics g = Graphics.FromImage(map))
		{
			g.FillRectangle(new SolidBrush(West), 0, 0, 100, 140);
			g.FillRectangle(new SolidBrush(East), 100, 0, 100, 140);
			map.Save(image, ImageFormat.Png);
		}
		string info = Ui.Temp("mapinfo.dat", Path.GetFileName(image) + "\n35.05 138.98 34.98 139.08\n");
		Ui.Click(f, "stbLoadMap_Click", Ui.ChooseFile(info, 1));
	}

	static PointF Center()
	{
		double lat = 0, lon = 0;
		CMapBmpManagerDLLWrapper.getCenter_MapBmpMgr(ref lat, ref lon);
		return Ui.Pixel(lat, lon);
	}

	// Where the last fix lies from the view's centre.
	static SizeF LastFix()
	{
		// The last fix of Ui.Memory is at 35.04 139.06. Its pixel offset from the centre grows
		// with the scale, so it measures the zoom.
		PointF p = Ui.Pixel(35.04, 139.06), c = Center();
		return new SizeF(p.X - c.X, p.Y - c.Y);
	}

	/// <summary>
	/// The centre must not move, so each zoom scales the view about its centre.
	/// </summary>
	static void Zoom(frmMain f, string handler, SizeF expected)
	{
		PointF c = Center();
		Ui.Call(f, handler, null, EventArgs.Empty);
		Assert.Equal(c, Center());
		Assert.Equal(expected.Width, LastFix().Width, 3);
		Assert.Equal(expected.Height, LastFix().Height, 3);
	}

	[Fact]
	public void ZoomWithoutAMapStepsFromTheTrackViewAndOrgSizeFitsItAgain()
	{
		using (frmMain f = Ui.Open())
		{
			Ui.Download(f, Ui.Memory);
			Assert.False(CMapBmpManagerDLLWrapper.IsMapLoaded_MapBmpMgr());
			SizeF fit = LastFix();
			// The expected offsets use a factor of 1.2 per step: zoom in, zoom in and zoom out
			// give 1.2, 1.44 and 1.2.
			Zoom(f, "tSBZoomIn_Click", new SizeF(fit.Width * 1.2f, fit.Height * 1.2f));
			Zoom(f, "tSBZoomIn_Click", new SizeF(fit.Width * 1.44f, fit.Height * 1.44f));
			Zoom(f, "tSBZoomOut_Click", new SizeF(fit.Width * 1.2f, fit.Height * 1.2f));
			// Without a map, OrgSize returns to exactly the view fitted to the track.
			Ui.Call(f, "tSBZoomReset_Click", null, EventArgs.Empty);
			Assert.Equal(fit, LastFix());
		}
	}

	[Fact]
	public void LoadMapShowsTheMapWithTheTrackOnItAndZoomsAgainstItsPixels()
	{
		using (frmMain f = Ui.Open())
		{
			LoadMap(f);
			Ui.Download(f, Ui.Memory);
			using (Bitmap shot = Ui.Paint(f))
			{
				PointF fix = Ui.Pixel(35.03, 139.05), west = Ui.Pixel(35.04, 138.99), east = Ui.Pixel(34.99, 139.07);
				Assert.Equal(Color.Red.ToArgb(), shot.GetPixel((int)fix.X, (int)fix.Y).ToArgb());
				Assert.Equal(West.ToArgb(), shot.GetPixel((int)west.X, (int)west.Y).ToArgb());
				Assert.Equal(East.ToArgb(), shot.GetPixel((int)east.X, (int)east.Y).ToArgb());
			}
			// 0.10 degrees of longitude span the map's 200 pixels, which gives 0.0005 degrees a
			// pixel. The 140 pixels over 0.07 degrees of latitude give the same scale.
			Assert.Equal(200, Ui.Pixel(35, 139.08).X - Ui.Pixel(35, 138.98).X, 3);
			// At 0.0005 degrees a pixel the last fix lies 0.06 degrees east and 0.04 degrees north
			// of the centre, which is 120 and -80 pixels. Y is negative because pixel rows grow
			// southward. Each zoom step multiplies both by 1.2.
			Zoom(f, "tSBZoomIn_Click", new SizeF(0.06f / 0.0005f * 1.2f, -0.04f / 0.0005f * 1.2f));
			Zoom(f, "tSBZoomIn_Click", new SizeF(0.06f / 0.0005f * 1.44f, -0.04f / 0.0005f * 1.44f));
			// With a map loaded, OrgSize goes back to the map's own pixel scale.
			Zoom(f, "tSBZoomReset_Click", new SizeF(0.06f / 0.0005f, -0.04f / 0.0005f));
		}
	}

	// A partial repaint, such as a tooltip hiding, draws the map only inside the area it repaints.
	[Fact]
	public void APartialRepaintLeavesThePixelsOutsideItsClipAsTheyWere()
	{
		using (frmMain f = Ui.Open())
		{
			LoadMap(f);
			Ui.Download(f, Ui.Memory);
			// A 30 by 20 clip inside the frame: every pixel outside it must keep the first paint.
			Rectangle clip = new Rectangle(20, 40, 30, 20);
			using (Bitmap shot = Ui.Paint(f))
			using (Bitmap before = new Bitmap(shot))
			{
				using (Graphics g = Graphics.FromImage(shot))
				{
					g.SetClip(clip);
					// The second paint draws into the same bitmap through the clipped Graphics.
					Ui.Call(f, "frmMain_Paint", f, new PaintEventArgs(g, clip));
				}
				for (int x = 0; x < shot.Width; x++)
					for (int y = 0; y < shot.Height; y++)
						if (!clip.Contains(x, y)) Assert.Equal(before.GetPixel(x, y), shot.GetPixel(x, y));
			}
		}
	}

	[Fact]
	public void DraggingMovesMapAndTrackWithTheMouse()
	{
		using (frmMain f = Ui.Open())
		{
			LoadMap(f);
			Ui.Download(f, Ui.Memory);
			PointF before = Ui.Pixel(35.03, 139.05);
			Color[] colors;
			// Two map pixels 40 apart are sampled now and must reappear shifted by the whole drag.
			using (Bitmap shot = Ui.Paint(f)) colors = new[] { shot.GetPixel(300, 100), shot.GetPixel(340, 100) };
			// A move with no button held must not shift the view.
			Ui.Call(f, "frmMain_MouseMove", f, new MouseEventArgs(MouseButtons.None, 0, 50, 50, 0));
			Assert.Equal(before, Ui.Pixel(35.03, 139.05));

			// Two moves of 20 by 10 each must shift the view by the total, 40 right and 20 down,
			// and not by each move's distance from the press point added up.
			Ui.Call(f, "frmMain_MouseDown", f, new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
			Ui.Call(f, "frmMain_MouseMove", f, new MouseEventArgs(MouseButtons.Left, 0, 120, 110, 0));
			Ui.Call(f, "frmMain_MouseMove", f, new MouseEventArgs(MouseButtons.Left, 0, 140, 120, 0));
			Ui.Call(f, "frmMain_MouseUp", f, new MouseEventArgs(MouseButtons.Left, 1, 140, 120, 0));
			// After the release, a move with no button must leave the view where the drag put it.
			Ui.Call(f, "frmMain_MouseMove", f, new MouseEventArgs(MouseButtons.None, 0, 200, 200, 0));

			PointF after = Ui.Pixel(35.03, 139.05);
			Assert.Equal(40, after.X - before.X, 3);
			Assert.Equal(20, after.Y - before.Y, 3);
			using (Bitmap shot = Ui.Paint(f))
			{
				// The map moves by the same 40 and 20 pixels as the track.
				Assert.Equal(colors, new[] { shot.GetPixel(340, 120), shot.GetPixel(380, 120) });
			}
		}
	}

	[Fact]
	public void ResizeKeepsTheScaleAndCentresTheViewInTheNewSize()
	{
		using (frmMain f = Ui.Open())
		{
			Ui.Download(f, Ui.Memory);
			SizeF last = LastFix();
			// Growing the window by 100 by 60 must keep the scale, so the offset is unchanged, and
			// must put the centre in the middle of the new width.
			f.ClientSize = new Size(f.ClientSize.Width + 100, f.ClientSize.Height + 60);
			Assert.Equal(last, LastFix());
			Assert.Equal(f.ClientSize.Width / 2f, Center().X, 3);
		}
	}

	[Fact]
	public void CenteringPutsTheFirstFixInTheMiddle()
	{
		using (frmMain f = Ui.Open())
		{
			Ui.Download(f, Ui.Memory);
			// The view is dragged off centre first, so Centering has to move the first fix, 35.00
			// 139.00, to the centre.
			Ui.Call(f, "frmMain_MouseDown", f, new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
			Ui.Call(f, "frmMain_MouseMove", f, new MouseEventArgs(MouseButtons.Left, 0, 150, 150, 0));
			Ui.Call(f, "tSBCentering_Click", null, EventArgs.Empty);
			Assert.Equal(Center(), Ui.Pixel(35.00, 139.00));
		}
	}

	[Fact]
	public void LoadingAFileWithOnlyWaypointsOverAMapKeepsTheWaypointsAndDrawsNoTrack()
	{
		using (frmMain f = Ui.Open())
		{
			LoadMap(f);
			// A .gm2 file that holds one waypoint named summit and no track records.
			string file = Ui.Temp(".gm2", "GM2 0 0 1\nW 35.01 139.02 110 400 0 0 0\nsummit\n\n");
			Ui.Click(f, "tSBLoad_Click", Ui.ChooseFile(file, 1));
			// No track is counted, but the waypoint is still loaded while a map is shown.
			Assert.Equal(0, Ui.Field<int>(f, "m_trackDataCount"));
			Assert.Equal("summit", Ui.Field<GpsData.CGpsData>(f, "gd").getWaypointName(0));
		}
	}
}
