/*
 * Shows a map bitmap through the map manager library and overlays track 0 from a CGpsData instance
 * as red polylines. Data moves among three places: the hidden device control, the Garmap file
 * library, and the gd object. Download reads points from the device control into gd, Load goes
 * through the library and copyGMF2Internal, and Save runs copyInternal2GMF before the library
 * writes. m_trackDataCount gates drawing and saving. setupViewParameter either centers a loaded
 * map on the first point or fits the view to the track region.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using MapBmpManagerDLLWrapper;
using GarmapFileDLLWrapper;
using GpsData;

namespace AlviLor
{
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// -9999 in both drag fields marks that no drag is in progress; MouseDown sets them,
		/// MouseUp restores the marker, and MouseMove ignores events while it is present.
		/// </summary>
		int m_dragX = -9999;
		int m_dragY = -9999;
		/// <summary>
		/// Running zoom factor handed to setZoom: each zoom click multiplies or divides it by 1.2,
		/// and reset or load returns it to 1.0.
		/// </summary>
		double m_zoomf = 1.0;
		/// <summary>
		/// Holds all tracks and waypoints, but Paint, centering and view setup only read track 0.
		/// </summary>
		CGpsData gd = new CGpsData();
		
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripButton stbLoadMap;

		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ToolStripButton tSBDownload;
		internal AxZalviRio.AxTortaVikComm axTortaVikComm1;
		private System.Windows.Forms.ToolStripButton tSBZoomIn;
		private System.Windows.Forms.ToolStripButton tSBZoomOut;
		private System.Windows.Forms.ToolStripButton tSBZoomReset;
		private System.Windows.Forms.ToolStripButton tSBSave;
		private System.Windows.Forms.ToolStripButton tSBLoad;
		private System.Windows.Forms.ToolStripButton tSBCentering;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		
		/// <summary>
		/// Non-null only while the download dialog is open, so the device control's Receiving
		/// handler can update its progress bar.
		/// </summary>
		private frmTortaVikDownload m_fdownload;
		/// <summary>
		/// Point count of track 0; zero means nothing is drawn and Save shows "NO DATA".
		/// </summary>
		private int m_trackDataCount;


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Each toolbar button is wired to its Click handler here; the device control is added but
		/// kept invisible, and only its Receiving event is handled.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.stbLoadMap = new System.Windows.Forms.ToolStripButton();
			this.tSBDownload = new System.Windows.Forms.ToolStripButton();
			this.tSBZoomIn = new System.Windows.Forms.ToolStripButton();
			this.tSBZoomOut = new System.Windows.Forms.ToolStripButton();
			this.tSBZoomReset = new System.Windows.Forms.ToolStripButton();
			this.tSBSave = new System.Windows.Forms.ToolStripButton();
			this.tSBLoad = new System.Windows.Forms.ToolStripButton();
			this.tSBCentering = new System.Windows.Forms.ToolStripButton();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.axTortaVikComm1 = new AxZalviRio.AxTortaVikComm();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.axTortaVikComm1)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stbLoadMap,
            this.tSBDownload,
            this.tSBZoomIn,
            this.tSBZoomOut,
            this.tSBZoomReset,
            this.tSBSave,
            this.tSBLoad,
            this.tSBCentering});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(473, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// stbLoadMap
			// 
			this.stbLoadMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.stbLoadMap.Image = ((System.Drawing.Image)(resources.GetObject("stbLoadMap.Image")));
			this.stbLoadMap.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.stbLoadMap.Name = "stbLoadMap";
			this.stbLoadMap.Size = new System.Drawing.Size(54, 22);
			this.stbLoadMap.Text = "LoadMap";
			this.stbLoadMap.Click += new System.EventHandler(this.stbLoadMap_Click);
			// 
			// tSBDownload
			// 
			this.tSBDownload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tSBDownload.Image = ((System.Drawing.Image)(resources.GetObject("tSBDownload.Image")));
			this.tSBDownload.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tSBDownload.Name = "tSBDownload";
			this.tSBDownload.Size = new System.Drawing.Size(58, 22);
			this.tSBDownload.Text = "Download";
			this.tSBDownload.Click += new System.EventHandler(this.tSBDownload_Click);
			// 
			// tSBZoomIn
			// 
			this.tSBZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tSBZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("tSBZoomIn.Image")));
			this.tSBZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tSBZoomIn.Name = "tSBZoomIn";
			this.tSBZoomIn.Size = new System.Drawing.Size(23, 22);
			this.tSBZoomIn.Text = "Zi";
			this.tSBZoomIn.Click += new System.EventHandler(this.tSBZoomIn_Click);
			// 
			// tSBZoomOut
			// 
			this.tSBZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tSBZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("tSBZoomOut.Image")));
			this.tSBZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tSBZoomOut.Name = "tSBZoomOut";
			this.tSBZoomOut.Size = new System.Drawing.Size(23, 22);
			this.tSBZoomOut.Text = "Zo";
			this.tSBZoomOut.Click += new System.EventHandler(this.tSBZoomOut_Click);
			// 
			// tSBZoomReset
			// 
			this.tSBZoomReset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tSBZoomReset.Image = ((System.Drawing.Image)(resources.GetObject("tSBZoomReset.Image")));
			this.tSBZoomReset.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tSBZoomReset.Name = "tSBZoomReset";
			this.tSBZoomReset.Size = new System.Drawing.Size(48, 22);
			this.tSBZoomReset.Text = "OrgSize";
			this.tSBZoomReset.Click += new System.EventHandler(this.tSBZoomReset_Click);
			// 
			// tSBSave
			// 
			this.tSBSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tSBSave.Image = ((System.Drawing.Image)(resources.GetObject("tSBSave.Image")));
			this.tSBSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tSBSave.Name = "tSBSave";
			this.tSBSave.Size = new System.Drawing.Size(34, 22);
			this.tSBSave.Text = "Save";
			this.tSBSave.Click += new System.EventHandler(this.tSBSave_Click);
			// 
			// tSBLoad
			// 
			this.tSBLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tSBLoad.Image = ((System.Drawing.Image)(resources.GetObject("tSBLoad.Image")));
			this.tSBLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tSBLoad.Name = "tSBLoad";
			this.tSBLoad.Size = new System.Drawing.Size(33, 22);
			this.tSBLoad.Text = "Load";
			this.tSBLoad.Click += new System.EventHandler(this.tSBLoad_Click);
			// 
			// tSBCentering
			// 
			this.tSBCentering.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tSBCentering.Image = ((System.Drawing.Image)(resources.GetObject("tSBCentering.Image")));
			this.tSBCentering.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tSBCentering.Name = "tSBCentering";
			this.tSBCentering.Size = new System.Drawing.Size(58, 22);
			this.tSBCentering.Text = "Centering";
			this.tSBCentering.Click += new System.EventHandler(this.tSBCentering_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Location = new System.Drawing.Point(0, 271);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(473, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// axTortaVikComm1
			// 
			this.axTortaVikComm1.Enabled = true;
			this.axTortaVikComm1.Location = new System.Drawing.Point(16, 46);
			this.axTortaVikComm1.Name = "axTortaVikComm1";
			this.axTortaVikComm1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axTortaVikComm1.OcxState")));
			this.axTortaVikComm1.Size = new System.Drawing.Size(32, 32);
			this.axTortaVikComm1.TabIndex = 2;
			this.axTortaVikComm1.Visible = false;
			this.axTortaVikComm1.Receiving += new AxZalviRio._DTortaVikCommEvents_ReceivingEventHandler(this.axTortaVikComm1_Receiving);
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(473, 293);
			this.Controls.Add(this.axTortaVikComm1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.toolStrip1);
			this.MinimumSize = new System.Drawing.Size(300, 200);
			this.Name = "frmMain";
			this.Text = "TortaVik Data Management Application";
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMain_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseDown);
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseMove);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.axTortaVikComm1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}



		public frmMain() : base()
		{
			InitializeComponent();
		}


		
		/// <summary>
		/// The map area is the client area between the toolbar and the status strip; the map bitmap
		/// is painted first and the track lines on top of it.
		/// </summary>
		private void frmMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			int x,y,w,h;
			
			x = 0;
			y = toolStrip1.Height;
			w = ClientSize.Width;
			h = ClientSize.Height - statusStrip1.Height;
			if (CMapBmpManagerDLLWrapper.IsMapLoaded_MapBmpMgr()){
				// While the HDC is held, GDI+ calls on e.Graphics fail, so it is released before
				// any track is drawn.
				IntPtr hdc = e.Graphics.GetHdc();
				CMapBmpManagerDLLWrapper.drawMap_MapBmpMgr(hdc, x, y, w, h);
				e.Graphics.ReleaseHdc();
			}
			
			if (0 < m_trackDataCount)
			{
				int s_no= -1, e_no=-1;
				double scrx=0, scry=0;
				int segcount;
				System.Drawing.Point[][] points;
				
				segcount = gd.getTrackSegmentCount(0);
				points = new System.Drawing.Point[segcount][];
				
				// Segment numbers run from 1 to segcount, so segment i is stored at index i-1.
				for (int i=1; i<=segcount; i++){
					gd.getSegmentInfo(0, i, ref s_no, ref e_no);
					// s_no..e_no is inclusive: for example s_no=10 and e_no=14 gives 5 points.
					points[i-1] = new System.Drawing.Point[e_no -s_no + 1];
					for (int c=s_no, n=0; c<=e_no; c++, n++){
						GpsDataClass_TrackData td;
						
						td = gd.getTrackData(0, c);
						// Screen pixels come from the map manager's current view and are truncated
						// to int.
						CMapBmpManagerDLLWrapper.Geocoord2Pixel_MapBmpMgr(td.Latitude, td.Longitude, ref scrx, ref scry);
						points[i-1][n] = new System.Drawing.Point((int)scrx, (int)scry);
					}
				}
				
				GraphicsPath[] path;
				path = new GraphicsPath[segcount];
				for (int i=0; i<segcount; i++){
					path[i] = new GraphicsPath();
					path[i].StartFigure();
					path[i].AddLines(points[i]);
					using (System.Drawing.Pen pen = new System.Drawing.Pen(Color.Red,2)){
						e.Graphics.DrawPath(pen, path[i]);
					}
					path[i].Dispose();
				}
			}
		}

		private void stbLoadMap_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.Filter = "dat(*.dat)|*.dat|*.*|*.*";
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.FileName = "mapinfo.dat";
			if (DialogResult.OK != openFileDialog1.ShowDialog()) return;
			String s = openFileDialog1.FileName;
			CMapBmpManagerDLLWrapper.loadMapInfo_MapBmpMgr(s);
			this.Invalidate();
		}

		/// <summary>
		/// The download dialog is modal, and m_fdownload is set only for its duration; afterwards
		/// the received points are copied into a single track 0 and the view is set up.
		/// </summary>
		private void tSBDownload_Click(object sender, System.EventArgs e)
		{
			double lat=0.0, lon=0.0, alt=0.0;
			int ts=0;
			int segCount=1;
			
			m_fdownload = new frmTortaVikDownload(this);
			m_fdownload.ShowDialog();
			m_fdownload = null;
			
			/* display */
			m_trackDataCount = axTortaVikComm1.getTrackCount();
			if (0== m_trackDataCount) return;

			gd.allocateTrack(1);
			gd.allocateTrackData(0, m_trackDataCount);
			for (int c=0; c<m_trackDataCount; c++){
				axTortaVikComm1.getTrackNameStr(c);
			}
			
			gd.setTrackName(0, axTortaVikComm1.getTrackNameStr(0));
			
			// Reading point 0 first makes utc_old equal the first timestamp, so the first point
			// never opens a new segment.
			axTortaVikComm1.getTrackData(0, ref lat, ref lon, ref alt, ref ts);
			int utc_old = ts;
			for (int c=0; c<m_trackDataCount; c++){
				axTortaVikComm1.getTrackData(c, ref lat, ref lon, ref alt, ref ts);
				// A gap of more than 30 between consecutive ts values starts a new segment. For
				// example, 100 then 135 (gap 35) moves to segment 2, while 100 then 130 (gap 30)
				// stays in segment 1.
				if (30 < ts - utc_old){
					segCount++;
				}
				
				GpsDataClass_TrackData td = new GpsDataClass_TrackData();
				td.Latitude = lat;
				td.Longitude = lon;
				td.Altitude = alt;
				// Segments are numbered from 1, which matches the 1-based loop in Paint.
				td.SegmentNo = segCount;
				td.time_utc = ts;
				td.Direction = 0;
				td.Distance = 0.0;
				td.spare[0] = 0;
				td.spare[1] = 0;
				gd.setTrackData(0, c, td);
				
				utc_old = ts;
			}
			gd.updateTrackProp(0);
			
			
			gd.gmphdr.waypoint_count = axTortaVikComm1.getPoiCount();
			gd.allocateWaypoint(gd.gmphdr.waypoint_count);
			for (int c=0; c<gd.gmphdr.waypoint_count; c++){
				// Each POI refers to a track point by number, and its position is taken from that
				// point.
				int number = axTortaVikComm1.getPoiDataNumber(c);
		
				axTortaVikComm1.getTrackData(number, ref lat, ref lon, ref alt, ref ts);
				gd.setWaypointPosition(c, lat, lon, alt);
				gd.setWaypointName(c, axTortaVikComm1.getPoiNameStr(c));
				// Downloaded waypoints get a fixed radius of 400.0 and zero height limits.
				gd.setWaypointProp(c, 400.0, 0.0, 0.0);
			}
			
			setupViewParameter();
			this.Invalidate();
		}

		
		private void frmMain_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_dragX = e.X;
			m_dragY = e.Y;
		}

		private void frmMain_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_dragX==-9999 || m_dragY==-9999) return;
			
			int dx = e.X - m_dragX;
			int dy = e.Y - m_dragY;
			
			// Shifts by the movement since the previous event, then moves the reference point. For
			// example, down at (100,50) and a move to (110,45) shifts by (10,-5).
			CMapBmpManagerDLLWrapper.shift_MapBmpMgr(dx, dy);
			
			m_dragX = e.X;
			m_dragY = e.Y;
			this.Invalidate(false);
		}

		private void frmMain_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_dragX = m_dragY = -9999;
		}

		private void tSBZoomIn_Click(object sender, System.EventArgs e)
		{
			// Without a map the factor is set to 1.2 outright instead of compounding. With a map,
			// two clicks from 1.0 give 1.44.
			if (CMapBmpManagerDLLWrapper.IsMapLoaded_MapBmpMgr()){
				m_zoomf *= 1.2;
			}
			else{
				m_zoomf = 1.2;
			}
			
			double lat = 0.0;
			double lon = 0.0;
			// The center is read before the zoom changes and reapplied after it, so zooming keeps
			// the same geographic point in the middle.
			CMapBmpManagerDLLWrapper.getCenter_MapBmpMgr(ref lat, ref lon);
			CMapBmpManagerDLLWrapper.setZoom_MapBmpMgr(m_zoomf);
			CMapBmpManagerDLLWrapper.centering_MapBmpMgr(lat, lon);
			this.Invalidate(false);
		}

		private void tSBZoomOut_Click(object sender, System.EventArgs e)
		{
			if (CMapBmpManagerDLLWrapper.IsMapLoaded_MapBmpMgr()){
				m_zoomf /= 1.2;
			}
			else{
				m_zoomf = 1/1.2;
			}
			
			double lat = 0.0;
			double lon = 0.0;
			CMapBmpManagerDLLWrapper.getCenter_MapBmpMgr(ref lat, ref lon);
			CMapBmpManagerDLLWrapper.setZoom_MapBmpMgr(m_zoomf);
			CMapBmpManagerDLLWrapper.centering_MapBmpMgr(lat, lon);
			this.Invalidate(false);
		}

		private void tSBZoomReset_Click(object sender, System.EventArgs e)
		{
			// With a map, only the zoom returns to 1.0 and the center is left alone. Without one,
			// the view is refitted to the track region the same way setupViewParameter does it.
			if (CMapBmpManagerDLLWrapper.IsMapLoaded_MapBmpMgr()){
				m_zoomf = 1.0;
				CMapBmpManagerDLLWrapper.setZoom_MapBmpMgr(m_zoomf);
			}
			else{
				int	x, y, w, h;
				double	lat_north = 0.0, lon_west = 0.0;
				double	lat_south = 0.0, lon_east = 0.0;

				x = 0;
				y = toolStrip1.Height;
				w = ClientSize.Width;
				h = ClientSize.Height - statusStrip1.Height;
				gd.getTrackRegion(ref lat_north, ref lon_west, ref lat_south, ref lon_east);
				CMapBmpManagerDLLWrapper.SetGeoCoordViewRegion_MapBmpMgr(
					lat_north, lon_west, lat_south, lon_east);
				CMapBmpManagerDLLWrapper.SetDrawSizeViewRegion_MapBmpMgr(
					w-x, h-y);
				CMapBmpManagerDLLWrapper.setDispOrigin_MapBmpMgr(0, -statusStrip1.Height);
				CMapBmpManagerDLLWrapper.FitViewRegion_MapBmpMgr();
			}
			this.Invalidate(false);
		}

		private void axTortaVikComm1_Receiving(object sender, AxZalviRio._DTortaVikCommEvents_ReceivingEvent e)
		{
			if (null != m_fdownload){
				// Maximum is set before Value because a Value above Maximum throws.
				m_fdownload.toolStripProgressBar1.Maximum = e.nTotal;
				m_fdownload.toolStripProgressBar1.Value = e.nReceived;
			}
		}

		private void frmMain_Resize(object sender, System.EventArgs e)
		{
			int x, y, w, h;
			
			// A minimized window reports a zero client size, and this check keeps a zero size from
			// reaching the view region.
			if ((0==ClientSize.Width)||(0==ClientSize.Height)) return;
			
			x = 0;
			y = toolStrip1.Height;
			w = ClientSize.Width;
			h = ClientSize.Height- statusStrip1.Height;
			// The drawable size leaves out both strips. For example, a 473x293 client with a
			// 25-pixel toolbar and a 22-pixel status strip gives 473x246.
			CMapBmpManagerDLLWrapper.ExpandRectViewRegion_MapBmpMgr(w-x, h-y);
			this.Invalidate(false);

		}
		
		private void tSBSave_Click(object sender, System.EventArgs e)
		{
			if (0==m_trackDataCount) {
				MessageBox.Show("NO DATA");
				return;
			}
			saveFileDialog1.Filter = "gm2(*.gm2)|*.gm2|igc(*.igc)|*.igc";
			saveFileDialog1.FilterIndex = 1;
			saveFileDialog1.FileName = "";
			if (DialogResult.OK != saveFileDialog1.ShowDialog()) return;

			
			// Both file formats are written by the library from its own buffers, so gd is copied
			// into it first.
			if (1==saveFileDialog1.FilterIndex){
				copyInternal2GMF();
				CGarmapFileDLLWrapper.Save_GMPF(saveFileDialog1.FileName);
			}
			else if (2==saveFileDialog1.FilterIndex){
				String strID = "ID";
				String strName= "NAME1";
				copyInternal2GMF();
				CGarmapFileDLLWrapper.WriteIGCFile_GMPF(saveFileDialog1.FileName, 1, strID, strName);
			}
			else{
				gd.save(saveFileDialog1.FileName);
			}
		}

		private void tSBLoad_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.Filter = "gm2(*.gm2)|*.gm2|igc(*.igc)|*.igc";
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.FileName = "";
			if (DialogResult.OK != openFileDialog1.ShowDialog()) return;
			
			// Both the library and gd are emptied before reading, so old tracks and waypoints are
			// not mixed with the new file.
			CGarmapFileDLLWrapper.DeleteTrackAll_GMPF();
			CGarmapFileDLLWrapper.DeleteWaypointAll_GMPF();
			gd.deallocateTrack();
			gd.deallocateWaypoint();
			if (1==openFileDialog1.FilterIndex){
				CGarmapFileDLLWrapper.Load_GMPF(openFileDialog1.FileName);
				copyGMF2Internal();
			}
			else if (2==openFileDialog1.FilterIndex){
				CGarmapFileDLLWrapper.ReadIGCFile_GMPF(openFileDialog1.FileName, 1);
				copyGMF2Internal();
			}
			else{
				gd.load(openFileDialog1.FileName);
			}
			
			// After a load the drag state and zoom are reset, and the view is set up only if track
			// 0 has points.
			m_dragX = m_dragY = -9999;
			m_trackDataCount = (0 < gd.getTrackCount()) ? gd.getTrackDataCount(0) : 0;
			m_zoomf = 1.0;
			if (0 < m_trackDataCount) setupViewParameter();
			this.Invalidate(false);
		}

		private void tSBCentering_Click(object sender, System.EventArgs e)
		{
			GpsDataClass_TrackData td = gd.getTrackData(0, 0);
			CMapBmpManagerDLLWrapper.centering_MapBmpMgr(td.Latitude, td.Longitude);
			this.Invalidate(false);
		}
		
		/// <summary>
		/// Rebuilds gd from the library's current buffers: every track with all its points, then
		/// the waypoints. The segment number comes from GetTrackPosition_GMPF's return value.
		/// </summary>
		private bool copyGMF2Internal()
		{
			int trackCount = CGarmapFileDLLWrapper.GetTrackCount_GMPF();
			gd.allocateTrack(trackCount);
			int[] trackDataCount = new int[trackCount];
			for (int n=0; n<trackCount; n++){
				trackDataCount[n] = CGarmapFileDLLWrapper.GetTrackDataCount_GMPF(n);
				gd.allocateTrackData(n, trackDataCount[n]); 
				for (int i=0; i<trackDataCount[n]; i++){
					double lat = 0.0, lon=0.0, height=0.0;
					int unixUTC;
					short segNo;
					segNo = (short)(CGarmapFileDLLWrapper.GetTrackPosition_GMPF(
						n, i, ref lat, ref lon, ref height));
					unixUTC = CGarmapFileDLLWrapper.GetTrackUnixUTC_GMPF(n, i);
					GpsDataClass_TrackData td = new GpsDataClass_TrackData();
					td.Latitude = lat;
					td.Longitude = lon;
					td.Altitude = height;
					td.SegmentNo = segNo;
					td.time_utc = unixUTC;
					td.Direction = 0;
					td.Distance = 0.0;
					td.spare[0] = 0;
					td.spare[1] = 0;
					gd.setTrackData(n, i, td);
				}
				gd.updateTrackProp(n);
			}
			// Only track 0 is counted for drawing; a file with no tracks leaves nothing to draw.
			m_trackDataCount = (0 < trackCount) ? trackDataCount[0] : 0;
			
			gd.gmphdr.waypoint_count = CGarmapFileDLLWrapper.GetWaypointCount_GMPF();
			gd.allocateWaypoint(gd.gmphdr.waypoint_count);
			for (int n=0; n<gd.gmphdr.waypoint_count; n++){
				String strName = "";
				double lat=0.0, lon=0.0, height=0.0;
				double radiusW=0.0, limitH1=0.0, limitH2=0.0;
				
				CGarmapFileDLLWrapper.GetWaypointPosition_GMPF(n, ref lat, ref lon, ref height);
				// The waypoint's ID is used as its name in gd, and both height limits stay 0.
				CGarmapFileDLLWrapper.GetWaypointID_GMPF(n, ref strName);
				radiusW = CGarmapFileDLLWrapper.GetWaypointRadius_GMPF(n);
				gd.setWaypointPosition(n, lat, lon, height);
				gd.setWaypointName(n, strName);
				gd.setWaypointProp(n, radiusW, limitH1, limitH2);
			}
			
			return true;
		}
		
		/// <summary>
		/// Clears the library and refills it from gd: tracks point by point, then waypoints. The
		/// library's timezone offset is set to the negation of gd's offset.
		/// </summary>
		private bool copyInternal2GMF()
		{
			int trackCount = gd.getTrackCount();
			CGarmapFileDLLWrapper.SetTimezoneOffset_GMPF(-gd.getTzOffset());
			CGarmapFileDLLWrapper.DeleteTrackAll_GMPF();
			CGarmapFileDLLWrapper.DeleteWaypointAll_GMPF();
			CGarmapFileDLLWrapper.AddTrack_GMPF(trackCount);
			for (int n=0; n<trackCount; n++){
				int trackDataCount = gd.getTrackDataCount(n);
				CGarmapFileDLLWrapper.AllocateTrackDataBuffer_GMPF(n, trackDataCount);
				for (int i=0; i<trackDataCount; i++){
					String str;
					str = gd.getTrackName(n);
					GpsDataClass_TrackData td = gd.getTrackData(n, i);
					
					CGarmapFileDLLWrapper.SetTrackPosition_GMPF(
						n, i, (short)td.SegmentNo, td.Latitude, td.Longitude, td.Altitude);
					CGarmapFileDLLWrapper.SetTrackUnixUTC_GMPF(
						n, i, td.time_utc);
					// The track name is set on each point's iteration, so it is applied once per
					// point.
					CGarmapFileDLLWrapper.SetTrackName_GMPF(n, str);
				}
			}
			
			CGarmapFileDLLWrapper.AddWaypointBuffer_GMPF(gd.gmphdr.waypoint_count);
			for (int n=0; n<gd.gmphdr.waypoint_count; n++){
				String strName, strCmt;
				double lat=0.0, lon=0.0, height=0.0;
				double radius=0.0, limitH1=0.0, limitH2=0.0;
				short rad;
				float dst = 0.0F;

				strName = gd.getWaypointName(n);
				strCmt  = gd.getWaypointComment(n);
				gd.getWaypointPosition(n, ref lat, ref lon, ref height);
				gd.getWaypointProp(n, ref radius, ref limitH1, ref limitH2);
				// The radius is stored as a double but written as a short, so any fractional part
				// is cut off.
				rad = (short)radius;
				
				
				CGarmapFileDLLWrapper.SetWaypointData_GMPF(
					n, strName, strCmt, lat, lon, height,
					rad, dst, 0, 0);
			}
			
			return true;
		}

		/// <summary>
		/// Precondition: track 0 has at least one point; the download and load handlers call this
		/// only when m_trackDataCount is above zero.
		/// </summary>
		private void setupViewParameter()
		{
			int	x, y, w, h;

			// With a map loaded, only the center moves to the first point and the zoom is kept.
			// Otherwise the track's bounding region is fitted into the drawable area.
			if (true == CMapBmpManagerDLLWrapper.IsMapLoaded_MapBmpMgr()){
				GpsDataClass_TrackData td = gd.getTrackData(0, 0);
				CMapBmpManagerDLLWrapper.centering_MapBmpMgr(td.Latitude, td.Longitude);
				return;
			}
			
			double	lat_north = 0.0, lon_west = 0.0;
			double	lat_south = 0.0, lon_east = 0.0;

			x = 0;
			y = toolStrip1.Height;
			w = ClientSize.Width;
			h = ClientSize.Height- statusStrip1.Height;
			gd.getTrackRegion(ref lat_north, ref lon_west, ref lat_south, ref lon_east);
			CMapBmpManagerDLLWrapper.SetGeoCoordViewRegion_MapBmpMgr(
				lat_north, lon_west, lat_south, lon_east);
			CMapBmpManagerDLLWrapper.SetDrawSizeViewRegion_MapBmpMgr(w-x, h-y);
			CMapBmpManagerDLLWrapper.setDispOrigin_MapBmpMgr(0, -statusStrip1.Height);
			CMapBmpManagerDLLWrapper.FitViewRegion_MapBmpMgr();
		}
	}
}
