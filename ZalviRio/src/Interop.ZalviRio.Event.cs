/*
 * Declares the COM types of the TortaVikComm control: one interface that joins its methods with
 * its Receiving event, and an event provider that turns managed Receiving subscriptions into calls
 * to add_Receiving and remove_Receiving. Finalize unadvises each sink held in m_aEventSinkHelpers
 * and then releases the connection point.
 */
namespace ZalviRio
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("4C47BE20-0821-4508-9DB8-C1B16885C2DA"), CoClass(typeof(TortaVikCommClass))]
    public interface TortaVikComm : _DTortaVikComm, _DTortaVikCommEvents_Event
    {
    }

    [ComEventInterface(typeof(_DTortaVikCommEvents), typeof(_DTortaVikCommEvents_EventProvider)), ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DTortaVikCommEvents_Event
    {
        event _DTortaVikCommEvents_ReceivingEventHandler Receiving;
    }

    internal sealed partial class _DTortaVikCommEvents_EventProvider
    {
        event _DTortaVikCommEvents_ReceivingEventHandler _DTortaVikCommEvents_Event.Receiving
        {
            add { this.add_Receiving(value); }
            remove { this.remove_Receiving(value); }
        }

        /// <summary>
        /// Unadvises every registered sink and releases the connection point.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                // Finalize sets the connection point to null, so a second call skips the cleanup.
                if (this.m_ConnectionPoint != null)
                {
                    foreach (_DTortaVikCommEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    // The connection point is released only after the loop, because each Unadvise
                    // call goes through it.
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
        }
    }
}
