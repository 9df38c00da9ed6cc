// Stand-in for the ActiveX host System.Windows.Forms.AxHost, which under Mono cannot host a COM
// control. Declared in namespace AxZalviRio, it becomes AxTortaVikComm's base class. In place of
// the TortaVikComm control it creates the logger stand-in (TortaVikLogger.cs).
namespace AxZalviRio {
	using System.ComponentModel;
	using System.Windows.Forms;
	
	public class AxHost : Control, ISupportInitialize {
		
		private object ocx;
		
		public AxHost(string clsid) {
		}
		
		public System.Windows.Forms.AxHost.State OcxState { get; set; }
		
		public object GetOcx() {
			return ocx;
		}
		
		protected virtual void AttachInterfaces() {
		}
		
		protected virtual void CreateSink() {
		}
		
		protected virtual void DetachSink() {
		}
		
		public void BeginInit() {
		}
		
		/// <summary>
		/// Creates the control and connects its events to the host, as AxHost does through
		/// CreateSink, whose ConnectionPointCookie Mono cannot make.
		/// </summary>
		public void EndInit() {
			TortaVikLogger logger = new TortaVikLogger();
			ocx = logger;
			AttachInterfaces();
			logger.Advise(new AxTortaVikCommEventMulticaster((AxTortaVikComm)this));
		}
	}
}
