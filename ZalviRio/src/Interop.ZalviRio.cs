/*
 * Wraps a COM device-communication control for .NET. It declares the control's dispatch interface,
 * its event interface and the coclass, whose members reach the native object by DispId. Events
 * arrive through connection points. The event provider works over the source object's
 * IConnectionPointContainer and looks up the event interface's connection point when the first
 * handler is added. It advises one sink helper per handler, and each helper forwards Receiving
 * calls to its delegate. Removing a handler unadvises that handler's helper by its cookie, and
 * removing the last one releases the connection point, so a later add looks it up again.
 */
namespace ZalviRio
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// The COM source calls this object through the _DTortaVikCommEvents dispatch interface, and it
    /// holds exactly one managed handler.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DTortaVikCommEvents_SinkHelper : _DTortaVikCommEvents
    {
        /// <summary>
        /// Stays null until add_Receiving assigns it after Advise, and Receiving drops any call
        /// made while it is null.
        /// </summary>
        public _DTortaVikCommEvents_ReceivingEventHandler m_ReceivingDelegate;
        /// <summary>
        /// The cookie Advise hands back, which remove_Receiving passes to Unadvise to detach this
        /// helper.
        /// </summary>
        public int m_dwCookie;

        internal _DTortaVikCommEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ReceivingDelegate = null;
        }

        /// <summary>
        /// Forwards the progress pair to the handler unchanged and does nothing when no handler is
        /// set.
        /// </summary>
        public void Receiving(int nReceived, int nTotal)
        {
            if (this.m_ReceivingDelegate != null)
            {
                this.m_ReceivingDelegate(nReceived, nTotal);
                return;
            }
        }
    }

    internal sealed partial class _DTortaVikCommEvents_EventProvider : _DTortaVikCommEvents_Event, IDisposable
    {
        /// <summary>
        /// Holds the live sink helpers in the order they were added. It is created by Init and set
        /// back to null when the last handler is removed, so null means nothing is advised.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;
        private IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// The cast throws InvalidCastException if the source object does not implement
        /// IConnectionPointContainer. The connection point itself is not looked up until the first
        /// handler is added.
        /// </summary>
        public _DTortaVikCommEvents_EventProvider(object source)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer) source;
        }

        /// <summary>
        /// Each call advises a new helper, even for a delegate that is already registered, so
        /// adding the same handler twice makes it run twice per event. The lock serializes this
        /// with remove_Receiving.
        /// </summary>
        public void add_Receiving(_DTortaVikCommEvents_ReceivingEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    // Runs on the first add, and again after remove_Receiving has released the
                    // connection point.
                    this.Init();
                }
                _DTortaVikCommEvents_SinkHelper helper = new _DTortaVikCommEvents_SinkHelper();
                // The out argument writes the cookie straight into the helper's field. If Advise
                // throws, the helper is never added to the list.
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_ReceivingDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        public void Dispose()
        {
            // Calls the type's Finalize method directly for cleanup, and then SuppressFinalize
            // keeps the garbage collector from running it a second time.
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        private void Init()
        {
            // The connection point is keyed by the event interface's GUID, which comes from its
            // Guid attribute.
            Guid riid = typeof(_DTortaVikCommEvents).GUID;
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Removes at most one registration, the first helper whose delegate equals the given
        /// handler. A handler that was never added, or a call made while nothing is advised, leaves
        /// everything unchanged.
        /// </summary>
        public void remove_Receiving(_DTortaVikCommEvents_ReceivingEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DTortaVikCommEvents_SinkHelper helper = (_DTortaVikCommEvents_SinkHelper) this.m_aEventSinkHelpers[i];
                        // Delegate equality compares target and method, so a separately created
                        // delegate for the same method on the same object still matches.
                        if ((helper.m_ReceivingDelegate != null) && helper.m_ReceivingDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // The count was read before RemoveAt. For example, with 1 helper,
                            // count is 1, the list is now empty and the connection point is
                            // released. With 3 helpers, count is 3 and the connection stays open
                            // for the remaining 2.
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            // Leaving the loop straight away keeps the index and count snapshot
                            // from being used after the list has changed.
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creatable control class whose members are implemented by the COM runtime. Its event is
    /// served through _DTortaVikCommEvents, the interface named in ComSourceInterfaces.
    /// </summary>
    [ComImport, Guid("C6463173-58D5-4519-A290-DD4FAF5C6EFC"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("ZalviRio._DTortaVikCommEvents\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    public class TortaVikCommClass : _DTortaVikComm, TortaVikComm, _DTortaVikCommEvents_Event
    {
        /// <summary>
        /// Each method here must carry the same DispId as the matching member of _DTortaVikComm.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern bool ClosePort();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern int GetDeviceID();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern int download();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern int downloadSectorBySector();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern int eraseTrackData();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
        public virtual extern int getPoiCount();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(10)]
        public virtual extern int getPoiDataNumber(int pno);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getPoiNameStr(int pno);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(8)]
        public virtual extern int getTrackCount();
        /// <summary>
        /// The native side fills the four ref arguments for the entry numbered dno, so the caller
        /// passes variables to receive the values.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern void getTrackData(int dno, ref double lat, ref double lon, ref double alt, ref int ts);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getTrackNameStr(int dno);
        /// <summary>
        /// Returns a bool from the dispatch call, and PreserveSig means the call has no HRESULT
        /// rewriting.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern bool OpenPort(short port, int baudrate);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        public virtual extern bool ResetBaudrate(short port);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern int readApproximateTrackCount();
        /// <summary>
        /// Adding or removing a handler here goes through the event interface that the class
        /// implements.
        /// </summary>
        public virtual extern event _DTortaVikCommEvents_ReceivingEventHandler Receiving;
    }

    /// <summary>
    /// Every call goes through IDispatch by DispId, so the DispId values, not the member order,
    /// must match the control.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable), Guid("4C47BE20-0821-4508-9DB8-C1B16885C2DA"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DTortaVikComm
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)]
        bool ClosePort();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
        int GetDeviceID();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
        int download();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
        int downloadSectorBySector();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
        int eraseTrackData();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
        int getPoiCount();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(10)]
        int getPoiDataNumber(int pno);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getPoiNameStr(int pno);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(8)]
        int getTrackCount();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
        void getTrackData(int dno, ref double lat, ref double lon, ref double alt, ref int ts);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getTrackNameStr(int dno);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)]
        bool OpenPort(short port, int baudrate);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        bool ResetBaudrate(short port);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        int readApproximateTrackCount();
    }

    /// <summary>
    /// Source interface that sink helpers implement. Its single method, DispId 1, carries the two
    /// progress counts.
    /// </summary>
    [ComImport, Guid("9A87A468-F17B-4BA8-94FA-8D1F2348BBA8"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DTortaVikCommEvents
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)]
        void Receiving(int nReceived, int nTotal);
    }

    /// <summary>
    /// Not exposed to COM. It is the managed signature that sink helpers invoke for each Receiving
    /// event.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DTortaVikCommEvents_ReceivingEventHandler(int nReceived, int nTotal);
}
