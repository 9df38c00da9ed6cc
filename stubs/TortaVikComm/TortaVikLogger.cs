// Stand-in for the TortaVik GPS logger behind the TortaVikComm ActiveX control. Its memory is the
// text file named by the environment variable TORTAVIK_LOGGER, numbers in the invariant culture:
//   ID <device id>
//   TRACK <name>                           names the records that follow it
//   <lat> <lon> <alt> <unix UTC seconds>   one record a line
//   POI <record index> <name>
namespace AxZalviRio {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	
	public class TortaVikLogger : ZalviRio._DTortaVikComm {
		
		private class Record {
			public double lat, lon, alt;
			public int ts;
			public string track;
		}
		
		private class Poi {
			public int number;
			public string name;
		}
		
		private const int SectorRecords = 64;
		
		private List<ZalviRio._DTortaVikCommEvents> sinks = new List<ZalviRio._DTortaVikCommEvents>();
		private string memoryFile;
		private bool open;
		private int id;
		private List<Record> memory = new List<Record>();
		private List<Poi> memoryPois = new List<Poi>();
		private List<Record> trackData = new List<Record>();
		private List<Poi> poiData = new List<Poi>();
		
		public void Advise(ZalviRio._DTortaVikCommEvents sink) {
			sinks.Add(sink);
		}
		
		public bool OpenPort(short port, int baudrate) {
			memoryFile = Environment.GetEnvironmentVariable("TORTAVIK_LOGGER");
			string[] lines;
			try {
				lines = File.ReadAllLines(memoryFile);
			}
			catch (Exception) {
				return false;
			}
			memory.Clear();
			memoryPois.Clear();
			string track = "";
			foreach (string line in lines) {
				string[] f = line.Trim().Split(new char[] { ' ' }, 2);
				if (f[0] == "ID") {
					id = int.Parse(f[1], CultureInfo.InvariantCulture);
				}
				else if (f[0] == "TRACK") {
					track = f[1];
				}
				else if (f[0] == "POI") {
					string[] p = f[1].Split(new char[] { ' ' }, 2);
					Poi poi = new Poi();
					poi.number = int.Parse(p[0], CultureInfo.InvariantCulture);
					poi.name = p[1];
					memoryPois.Add(poi);
				}
				else if (f[0] != "") {
					string[] n = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					Record r = new Record();
					r.lat = double.Parse(n[0], CultureInfo.InvariantCulture);
					r.lon = double.Parse(n[1], CultureInfo.InvariantCulture);
					r.alt = double.Parse(n[2], CultureInfo.InvariantCulture);
					r.ts = int.Parse(n[3], CultureInfo.InvariantCulture);
					r.track = track;
					memory.Add(r);
				}
			}
			open = true;
			return true;
		}
		
		public bool ClosePort() {
			bool wasOpen = open;
			open = false;
			return wasOpen;
		}
		
		public bool ResetBaudrate(short port) {
			return open;
		}
		
		public int GetDeviceID() {
			return id;
		}
		
		public int readApproximateTrackCount() {
			return memory.Count;
		}
		
		public int eraseTrackData() {
			File.WriteAllText(memoryFile, "ID " + id.ToString(CultureInfo.InvariantCulture) + "\n");
			memory.Clear();
			memoryPois.Clear();
			return 0;
		}
		
		public int download() {
			return transfer(1);
		}
		
		public int downloadSectorBySector() {
			return transfer(SectorRecords);
		}
		
		/// <summary>
		/// Copies the memory step records at a time, reporting progress after each step.
		/// </summary>
		private int transfer(int step) {
			trackData.Clear();
			for (int i = 0; i < memory.Count; i += step) {
				trackData.AddRange(memory.GetRange(i, Math.Min(step, memory.Count - i)));
				foreach (ZalviRio._DTortaVikCommEvents sink in sinks) {
					sink.Receiving(trackData.Count, memory.Count);
				}
			}
			poiData = new List<Poi>(memoryPois);
			return trackData.Count;
		}
		
		public int getTrackCount() {
			return trackData.Count;
		}
		
		public void getTrackData(int dno, ref double lat, ref double lon, ref double alt, ref int ts) {
			Record r = trackData[dno];
			lat = r.lat;
			lon = r.lon;
			alt = r.alt;
			ts = r.ts;
		}
		
		public string getTrackNameStr(int dno) {
			return trackData[dno].track;
		}
		
		public int getPoiCount() {
			return poiData.Count;
		}
		
		public int getPoiDataNumber(int pno) {
			return poiData[pno].number;
		}
		
		public string getPoiNameStr(int pno) {
			return poiData[pno].name;
		}
	}
}
