/*
 * Wraps a COM control, identified by a class ID, in a Windows Forms AxHost so .NET code can call
 * its methods and handle its Receiving event. Every method wrapper first checks the interface
 * field ocx, which AttachInterfaces fills from GetOcx. While ocx is null the wrapper throws
 * InvalidActiveXStateException; otherwise it forwards the arguments and returns the control's
 * result unchanged. Events travel the other way: CreateSink connects an
 * AxTortaVikCommEventMulticaster to the control's connection point, the control calls its
 * Receiving method, and that builds a _DTortaVikCommEvents_ReceivingEvent and raises it through
 * the wrapper's Receiving handlers. DetachSink ends that connection.
 */
namespace AxZalviRio {
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	
	
	/// <summary>
	/// DefaultEvent makes Receiving the event the forms designer picks first; the Clsid attribute
	/// must name the same class ID as the string the constructor passes to the base class.
	/// </summary>
	[DefaultEvent("Receiving")]
	[DesignTimeVisible(true)]
	[System.Windows.Forms.AxHost.ClsidAttribute("{c6463173-58d5-4519-a290-dd4faf5c6efc}")]
	public class AxTortaVikComm : AxHost {
		
		/// <summary>
		/// Typed interface to the running control; null until AttachInterfaces succeeds.
		/// </summary>
		private ZalviRio._DTortaVikComm ocx;
		
		private AxTortaVikCommEventMulticaster eventMulticaster;
		
		/// <summary>
		/// Handle for the connection-point link made in CreateSink, used by DetachSink to
		/// disconnect; stays null if CreateSink failed.
		/// </summary>
		private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
		
		public AxTortaVikComm() : 
				base("c6463173-58d5-4519-a290-dd4faf5c6efc") {
		}
		
		/// <summary>
		/// Combined delegate of all Receiving subscribers; null when none are attached.
		/// </summary>
		private _DTortaVikCommEvents_ReceivingEventHandler receivingHandler;
		
		public event _DTortaVikCommEvents_ReceivingEventHandler Receiving {
			// Synchronized locks on this instance, so concurrent add and remove cannot lose a
			// subscriber during the read-modify-write of the delegate field.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				receivingHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				receivingHandler -= value;
			}
		}
		
		public virtual bool OpenPort(System.Int16 port, int baudrate) {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("OpenPort", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _retval = this.ocx.OpenPort(port, baudrate);
			return _retval;
		}
		
		public virtual bool ClosePort() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ClosePort", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _retval = this.ocx.ClosePort();
			return _retval;
		}
		
		public virtual int GetDeviceID() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetDeviceID", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.GetDeviceID();
			return _retval;
		}
		
		public virtual int eraseTrackData() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("eraseTrackData", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.eraseTrackData();
			return _retval;
		}
		
		public virtual int readApproximateTrackCount() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("readApproximateTrackCount", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.readApproximateTrackCount();
			return _retval;
		}
		
		public virtual int download() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("download", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.download();
			return _retval;
		}
		
		public virtual int downloadSectorBySector() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("downloadSectorBySector", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.downloadSectorBySector();
			return _retval;
		}
		
		public virtual int getTrackCount() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("getTrackCount", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.getTrackCount();
			return _retval;
		}
		
		public virtual int getPoiCount() {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("getPoiCount", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.getPoiCount();
			return _retval;
		}
		
		/// <summary>
		/// No range check is done here; the index goes to the control unchanged.
		/// </summary>
		public virtual int getPoiDataNumber(int pno) {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("getPoiDataNumber", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _retval = this.ocx.getPoiDataNumber(pno);
			return _retval;
		}
		
		/// <summary>
		/// Returns nothing itself; by the C# ref rule, callers must assign all four ref arguments
		/// before the call, and any values the control writes come back through them.
		/// </summary>
		public virtual void getTrackData(int dno, ref double lat, ref double lon, ref double alt, ref int ts) {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("getTrackData", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.getTrackData(dno, ref lat, ref lon, ref alt, ref ts);
		}
		
		public virtual bool ResetBaudrate(short port) {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ResetBaudrate", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _retval = this.ocx.ResetBaudrate(port);
			return _retval;
		}
		
		public virtual string getTrackNameStr(int dno) {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("getTrackNameStr", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _retval = this.ocx.getTrackNameStr(dno);
			return _retval;
		}
		
		public virtual string getPoiNameStr(int pno) {
			if ((this.ocx == null)) {
				throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("getPoiNameStr", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _retval = this.ocx.getPoiNameStr(pno);
			return _retval;
		}
		
		/// <summary>
		/// Passes this.ocx to the connection point, so it relies on AttachInterfaces having set it
		/// first; any exception is swallowed, leaving cookie null and no Receiving events
		/// delivered.
		/// </summary>
		protected override void CreateSink() {
			try {
				eventMulticaster = new AxTortaVikCommEventMulticaster(this);
				cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, eventMulticaster, typeof(ZalviRio._DTortaVikCommEvents));
			}
			catch (System.Exception ) {
			}
		}
		
		/// <summary>
		/// When cookie was never created the call throws, and the catch ignores it.
		/// </summary>
		protected override void DetachSink() {
			try {
				cookie.Disconnect();
			}
			catch (System.Exception ) {
			}
		}
		
		/// <summary>
		/// If GetOcx fails or the cast fails, the exception is swallowed and ocx stays null, so
		/// later method calls throw InvalidActiveXStateException.
		/// </summary>
		protected override void AttachInterfaces() {
			try {
				this.ocx = ((ZalviRio._DTortaVikComm)(this.GetOcx()));
			}
			catch (System.Exception ) {
			}
		}
		
		/// <summary>
		/// The null test skips raising when no handler is attached.
		/// </summary>
		internal void RaiseOnReceiving(object sender, _DTortaVikCommEvents_ReceivingEvent e) {
			if ((this.receivingHandler != null)) {
				this.receivingHandler(sender, e);
			}
		}
	}
	
	/// <summary>
	/// Carries the two integers from one Receiving callback as public fields, copied unchanged by
	/// the constructor.
	/// </summary>
	public class _DTortaVikCommEvents_ReceivingEvent {
		
		public int nReceived;
		
		public int nTotal;
		
		public _DTortaVikCommEvents_ReceivingEvent(int nReceived, int nTotal) {
			this.nReceived = nReceived;
			this.nTotal = nTotal;
		}
	}
	
	/// <summary>
	/// ClassInterfaceType.None exposes to COM only the implemented _DTortaVikCommEvents interface,
	/// the one the connection point is asked for in CreateSink.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxTortaVikCommEventMulticaster : ZalviRio._DTortaVikCommEvents {
		
		private AxTortaVikComm parent;
		
		public AxTortaVikCommEventMulticaster(AxTortaVikComm parent)  {
			this.parent = parent;
		}
		
		/// <summary>
		/// Called by the control through the connection point; forwards the two ints with the
		/// wrapper as sender, so handlers see the AxTortaVikComm instance rather than the COM
		/// object.
		/// </summary>
		public virtual void Receiving(int nReceived, int nTotal) {
			_DTortaVikCommEvents_ReceivingEvent e = new _DTortaVikCommEvents_ReceivingEvent(nReceived, nTotal);
			parent.RaiseOnReceiving(parent, e);
		}
	}
	
	public delegate void _DTortaVikCommEvents_ReceivingEventHandler(object sender, _DTortaVikCommEvents_ReceivingEvent e);
}
