/*
 * Runs COM event teardown while holding the provider's own monitor. The exit is in finally, so an
 * exception from Unadvise or from the release still frees the lock.
 */
namespace Microsoft.SourceSafe2005 {
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed partial class IVSSEvents_EventProvider {

        /// <summary>
        /// Unadvises every sink still attached and releases the connection point. Dispose reaches
        /// it through reflection.
        /// </summary>
        ~IVSSEvents_EventProvider() {
            try {
                Monitor.Enter(this);
                // The fields are nulled below, so a repeated run finds a null connection point and
                // does nothing.
                if ((m_ConnectionPoint != null)) {
                    foreach (IVSSEvents_SinkHelper tmpEntry in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
    }
}
