namespace Microsoft.SourceSafe2005
{
    internal sealed partial class IVSSEventsOld_EventProvider
    {
        /// <summary>
        /// Unadvises every sink still attached and releases the connection point. Dispose reaches
        /// it through reflection.
        /// </summary>
        ~IVSSEventsOld_EventProvider()
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null) return;
                foreach (IVSSEventsOld_SinkHelper eventSinkHelper in this.m_aEventSinkHelpers)
                {
                    this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
            }
        }
    }
}
