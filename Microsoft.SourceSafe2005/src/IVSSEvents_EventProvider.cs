/*
 * Connects .NET-style event subscription to a COM connection point so that handlers for the
 * IVSSEvents events can be attached and detached. The constructor keeps only a weak reference to
 * the source's IConnectionPointContainer. The first add_ call runs Init, which looks up the
 * connection point for a fixed interface ID and creates the list of sink helpers. Each add_ method
 * creates a new sink helper, registers it with Advise, stores the returned cookie and the one
 * handler on it, and appends it to the list. Each remove_ method unadvises the first helper
 * holding an equal handler; when that was the last helper, it releases the connection point and
 * nulls both fields so the next add_ starts over.
 */
namespace Microsoft.SourceSafe2005 {
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    [ComVisible(false)]
    internal sealed partial class IVSSEvents_EventProvider : IVSSEvents_Event, IDisposable {
        
        /// <summary>
        /// Weak so that this field alone does not keep the event source alive; it is read only in
        /// Init, which casts its Target back to IConnectionPointContainer.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        
        /// <summary>
        /// Holds one sink helper per successful add_ call, in subscription order. It is null before
        /// the first add_ and again after the last helper is removed, which is why every remove_
        /// method checks it before scanning.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Doubles as the "initialized" flag: every add_ method calls Init whenever it is null, and
        /// remove_ methods null it together with the helper list after releasing the COM object.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Called under the instance lock, and only by add_ methods when m_ConnectionPoint is null.
        /// If the weakly held container has been collected, Target yields null and the
        /// FindConnectionPoint call throws before either field changes.
        /// </summary>
        private void Init() {
            IConnectionPoint tmpConnectionPoint = null;
            // The Guid constructor requires exactly 16 bytes; the value selects which outgoing
            // interface's connection point the container is asked for.
            Guid tmpIID = new Guid(new byte[] { 232, 224, 13, 42, 159, 46, 208, 17, 146, 54, 0, 170, 0, 161, 235, 149 });
            IConnectionPointContainer tmpConnectionPointContainer = ((IConnectionPointContainer)(m_wkConnectionPointContainer.Target));
            // The ComTypes signature takes the interface ID by ref and returns the connection
            // point through the out parameter.
            tmpConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            // Stored only after FindConnectionPoint returns, so a failed lookup leaves the field
            // null and the next add_ tries Init again.
            m_ConnectionPoint = tmpConnectionPoint;
            // Any earlier list is replaced, which is consistent only because Init runs just when
            // the connection point is null, and remove_ nulls both fields together.
            m_aEventSinkHelpers = new ArrayList();
        }
        
        /// <summary>
        /// Subscribes a handler to BeforeAdd through a connection of its own. Adding the same
        /// handler twice creates two helpers with two cookies, so it is advised twice and needs two
        /// remove_ calls to detach.
        /// </summary>
        public void add_BeforeAdd(IVSSEvents_BeforeAddEventHandler handler) {
            try {
                // Every add_ and remove_ method locks this same instance, so Init, Advise and
                // changes to the list never interleave between threads.
                Monitor.Enter(this);
                // Lazy start: no connection point exists until something subscribes, and after the
                // last removal the next subscription reaches this branch again.
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                // Advise registers the helper as a sink on the source and returns a cookie that
                // identifies this one registration. If Advise throws, the helper never reaches the
                // list, so there is nothing to unwind.
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                // Kept on the helper because Unadvise in remove_BeforeAdd needs this exact cookie
                // to end this one connection.
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Only the BeforeAdd field is set on this helper, so only remove_BeforeAdd can
                // match it.
                tmpSinkHelper.m_BeforeAddDelegate = handler;
                // Appended last, after Advise succeeded, so every helper in the list has a live
                // cookie.
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                // Releases the lock even when Init or Advise throws.
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Detaches one subscription: the first helper in list order whose BeforeAdd delegate
        /// equals the handler. If the handler is not found, or nothing has been added yet, the call
        /// does nothing.
        /// </summary>
        public void remove_BeforeAdd(IVSSEvents_BeforeAddEventHandler handler) {
            try {
                Monitor.Enter(this);
                // Null means no subscriptions exist, either before the first add_ or after the
                // last removal.
                if ((m_aEventSinkHelpers != null)) {
                    // The count is read once. The loop never continues past a RemoveAt, so the
                    // captured bound never exceeds the live list.
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // Helpers created for other events leave this field null and are skipped.
                        // Delegate equality compares target and method, so a separately created
                        // delegate for the same method and object still matches.
                        if (((tmpEntry.m_BeforeAddDelegate != null) 
                                    && tmpEntry.m_BeforeAddDelegate.Equals(handler))) {
                            // The entry is removed from the list before Unadvise. If Unadvise
                            // throws, the helper is already gone from the list, but the connection
                            // point stays.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            // tmpCount is the size before removal. With three helpers, tmpCount is
                            // 3, the loop breaks here, and the shared connection point stays for
                            // the remaining two. With one helper, tmpCount is 1 and the teardown
                            // below runs.
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // ReleaseComObject drops the runtime wrapper's reference to the
                            // connection point. The field must not be used afterwards, so it is
                            // nulled right after.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            // Nulling the list together with the connection point restores the
                            // uninitialized state, so the next add_ runs Init again.
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Same steps as add_BeforeAdd, with the handler stored in the AfterAdd field. Subscribing
        /// to both BeforeAdd and AfterAdd yields two helpers and two Advise connections on one
        /// shared connection point.
        /// </summary>
        public void add_AfterAdd(IVSSEvents_AfterAddEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                // The source holds one connection per helper, not one per event type, so the
                // connection count equals the list length.
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                tmpSinkHelper.m_AfterAddDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Matching uses the AfterAdd field only, so a helper made for another event never matches,
        /// even when its delegate wraps the same method.
        /// </summary>
        public void remove_AfterAdd(IVSSEvents_AfterAddEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    // Example with list [BeforeAdd h1, AfterAdd h2]: removing h2 sets tmpCount to
                    // 2, skips index 0 because its AfterAdd field is null, removes index 1, and
                    // breaks, which keeps the connection point alive for h1.
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_AfterAddDelegate != null) 
                                    && tmpEntry.m_AfterAddDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a BeforeCheckout handler. Because the lock is this instance, any outside code
        /// that locks the provider object also delays this call.
        /// </summary>
        public void add_BeforeCheckout(IVSSEvents_BeforeCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                // When Init throws, the exception leaves through finally and Advise is never
                // reached with a null connection point.
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                // The cookie value comes from the connection point; the 0 above is only the value
                // before the out parameter is written.
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                tmpSinkHelper.m_BeforeCheckoutDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first BeforeCheckout subscription equal to the handler. Example: adding h
        /// twice places helpers at index 0 and 1; one call unadvises index 0 and breaks, so h keeps
        /// receiving through index 1 until a second call.
        /// </summary>
        public void remove_BeforeCheckout(IVSSEvents_BeforeCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_BeforeCheckoutDelegate != null) 
                                    && tmpEntry.m_BeforeCheckoutDelegate.Equals(handler))) {
                            // Removing before Unadvise keeps the list from ever holding a helper
                            // whose connection has already been ended.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds an AfterCheckout handler through a new helper and connection, in the same order as
        /// the other add_ methods: init if needed, Advise, record the cookie and handler, append.
        /// </summary>
        public void add_AfterCheckout(IVSSEvents_AfterCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Set after Advise, the same as in every add_ method, so the helper's cookie is
                // known before it is added to the list.
                tmpSinkHelper.m_AfterCheckoutDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// A null handler matches nothing: entries with a null field are skipped, and Equals on a
        /// non-null delegate with null is false.
        /// </summary>
        public void remove_AfterCheckout(IVSSEvents_AfterCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        // The ArrayList is untyped, so each element is cast back. Only add_
                        // methods append to it, and they add helpers only.
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_AfterCheckoutDelegate != null) 
                                    && tmpEntry.m_AfterCheckoutDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            // With tmpCount above 1, at least one helper is left after this
                            // removal, so the list and the connection point are kept as they are.
                            if ((tmpCount > 1)) {
                                break;
                            }
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds a BeforeCheckin handler. Each call yields a new Advise connection, so the number of
        /// connections grows with each subscription to any event.
        /// </summary>
        public void add_BeforeCheckin(IVSSEvents_BeforeCheckinEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Each add_ method fills a different delegate field, which is how the remove_
                // methods tell the event types apart within one shared list.
                tmpSinkHelper.m_BeforeCheckinDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one BeforeCheckin subscription by delegate equality; order matters only when the
        /// same handler was added more than once.
        /// </summary>
        public void remove_BeforeCheckin(IVSSEvents_BeforeCheckinEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_BeforeCheckinDelegate != null) 
                                    && tmpEntry.m_BeforeCheckinDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // Reached only when the removed helper was the last one: tmpCount was
                            // 1, so the list is now empty and the connection point has no advised
                            // sinks left from this provider.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds an AfterCheckin handler. When several threads subscribe at once, the lock lets only
        /// one of them see a null connection point and run Init.
        /// </summary>
        public void add_AfterCheckin(IVSSEvents_AfterCheckinEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                // All helpers share the single connection point found by Init, so Advise here and
                // Unadvise in remove_AfterCheckin address the same object.
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                tmpSinkHelper.m_AfterCheckinDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first matching AfterCheckin subscription. When no helper matches, the loop
        /// ends without changes and the connection stays open for the others.
        /// </summary>
        public void remove_AfterCheckin(IVSSEvents_AfterCheckinEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_AfterCheckinDelegate != null) 
                                    && tmpEntry.m_AfterCheckinDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // After release, any later remove_ call finds the list null and
                            // returns at once, without touching the released object.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds a BeforeUndoCheckout handler through its own helper and cookie; the handler is
        /// invoked through that helper's connection until the matching remove_ call.
        /// </summary>
        public void add_BeforeUndoCheckout(IVSSEvents_BeforeUndoCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Only this field identifies the helper as a BeforeUndoCheckout subscription for
                // remove_BeforeUndoCheckout.
                tmpSinkHelper.m_BeforeUndoCheckoutDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper whose BeforeUndoCheckout delegate equals the handler, and tears
        /// down the connection point if it was the last helper of any kind.
        /// </summary>
        public void remove_BeforeUndoCheckout(IVSSEvents_BeforeUndoCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_BeforeUndoCheckoutDelegate != null) 
                                    && tmpEntry.m_BeforeUndoCheckoutDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            // The test counts helpers of every event type, not just this one, so
                            // the connection point outlives any single event's subscriptions.
                            if ((tmpCount > 1)) {
                                break;
                            }
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds an AfterUndoCheckout handler. A failure in Init or Advise leaves the list
        /// unchanged, because the append happens last.
        /// </summary>
        public void add_AfterUndoCheckout(IVSSEvents_AfterUndoCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                // Each Advise call gets its own cookie, so the helpers in the list can be
                // unadvised one by one.
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                tmpSinkHelper.m_AfterUndoCheckoutDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one AfterUndoCheckout subscription. Example: with helpers for BeforeAdd,
        /// AfterUndoCheckout and AfterRename, tmpCount is 3; the AfterUndoCheckout helper at index
        /// 1 is removed and unadvised, and the loop breaks.
        /// </summary>
        public void remove_AfterUndoCheckout(IVSSEvents_AfterUndoCheckoutEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_AfterUndoCheckoutDelegate != null) 
                                    && tmpEntry.m_AfterUndoCheckoutDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds a BeforeRename handler on the connection point shared by all events, creating it
        /// first if no subscription is active.
        /// </summary>
        public void add_BeforeRename(IVSSEvents_BeforeRenameEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Assigned to the helper's BeforeRename field alone; the other delegate fields
                // stay untouched by this method.
                tmpSinkHelper.m_BeforeRenameDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper with an equal BeforeRename delegate. Nothing is released while
        /// other helpers remain.
        /// </summary>
        public void remove_BeforeRename(IVSSEvents_BeforeRenameEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_BeforeRenameDelegate != null) 
                                    && tmpEntry.m_BeforeRenameDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // Teardown order: unadvise the last helper, release the COM object,
                            // then null both fields. This leaves m_ConnectionPoint null, which is
                            // the condition add_ methods test to run Init.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds an AfterRename handler. The lock is held across the Advise call into COM, so other
        /// subscriptions on this provider wait until it returns.
        /// </summary>
        public void add_AfterRename(IVSSEvents_AfterRenameEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // The helper now ties the AfterRename handler to the cookie recorded just above.
                tmpSinkHelper.m_AfterRenameDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one AfterRename subscription. Helpers before the match in list order are only
        /// inspected, never changed.
        /// </summary>
        public void remove_AfterRename(IVSSEvents_AfterRenameEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_AfterRenameDelegate != null) 
                                    && tmpEntry.m_AfterRenameDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // Only the last removal releases the connection point; the earlier
                            // removals each end just their own connection through Unadvise.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds a BeforeBranch handler with a dedicated helper, so a BeforeBranch subscription can
        /// be detached later without affecting subscriptions to other events.
        /// </summary>
        public void add_BeforeBranch(IVSSEvents_BeforeBranchEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // The helper records the BeforeBranch handler; remove_BeforeBranch compares this
                // field by delegate equality.
                tmpSinkHelper.m_BeforeBranchDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first BeforeBranch helper equal to the handler. A call before any add_
        /// returns at once because the list is null.
        /// </summary>
        public void remove_BeforeBranch(IVSSEvents_BeforeBranchEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_BeforeBranchDelegate != null) 
                                    && tmpEntry.m_BeforeBranchDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            // Example: if this BeforeBranch helper was one of two in the list,
                            // tmpCount is 2, the loop exits here, and the connection point and the
                            // other helper remain.
                            if ((tmpCount > 1)) {
                                break;
                            }
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds an AfterBranch handler; like every add_ method, it runs Init first when the
        /// previous subscriptions have all been removed.
        /// </summary>
        public void add_AfterBranch(IVSSEvents_AfterBranchEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Only AfterBranch is set here; remove_ methods for other events see null in their
                // own field and skip this helper.
                tmpSinkHelper.m_AfterBranchDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one AfterBranch subscription by delegate equality, unadvising it by its stored
        /// cookie.
        /// </summary>
        public void remove_AfterBranch(IVSSEvents_AfterBranchEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_AfterBranchDelegate != null) 
                                    && tmpEntry.m_AfterBranchDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // This branch needs the removed entry to have been the only one, which
                            // tmpCount equal to 1 guarantees.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds a BeginCommand handler with its own helper and cookie on the shared connection
        /// point.
        /// </summary>
        public void add_BeginCommand(IVSSEvents_BeginCommandEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // The BeginCommand field is what remove_BeginCommand compares against.
                tmpSinkHelper.m_BeginCommandDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first BeginCommand helper equal to the handler; later duplicates stay
        /// subscribed.
        /// </summary>
        public void remove_BeginCommand(IVSSEvents_BeginCommandEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_BeginCommandDelegate != null) 
                                    && tmpEntry.m_BeginCommandDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // Release happens under the lock, so no add_ can use the connection
                            // point between release and the nulling below.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds an EndCommand handler. Subscribing one handler to BeginCommand and EndCommand
        /// creates two helpers, each with its own connection.
        /// </summary>
        public void add_EndCommand(IVSSEvents_EndCommandEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Only the EndCommand field is assigned on this helper.
                tmpSinkHelper.m_EndCommandDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EndCommand subscription. When the list is null, nothing is advised and the
        /// call has no effect.
        /// </summary>
        public void remove_EndCommand(IVSSEvents_EndCommandEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_EndCommandDelegate != null) 
                                    && tmpEntry.m_EndCommandDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // The connection point is released only when no helper of any event
                            // type remains.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds a BeforeEvent handler through a new helper, using the same shared connection point
        /// and lock as the other add_ methods.
        /// </summary>
        public void add_BeforeEvent(IVSSEvents_BeforeEventEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // The BeforeEvent field marks this helper for remove_BeforeEvent.
                tmpSinkHelper.m_BeforeEventDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper whose BeforeEvent delegate equals the handler, and tears down
        /// the connection point if the list then becomes empty.
        /// </summary>
        public void remove_BeforeEvent(IVSSEvents_BeforeEventEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_BeforeEventDelegate != null) 
                                    && tmpEntry.m_BeforeEventDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // Same final teardown as in every remove_ method: release, then null
                            // both fields so the provider can be initialized again.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Adds an AfterEvent handler through its own helper; as with every add_ method, adding it
        /// twice creates two independent connections.
        /// </summary>
        public void add_AfterEvent(IVSSEvents_AfterEventEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                IVSSEvents_SinkHelper tmpSinkHelper = new IVSSEvents_SinkHelper();
                int tmpCookie = 0;
                m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                // Only the AfterEvent field is set, so this helper matches only in
                // remove_AfterEvent.
                tmpSinkHelper.m_AfterEventDelegate = handler;
                m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one AfterEvent subscription; the scan stops at the first match, whether or not
        /// it was the last helper.
        /// </summary>
        public void remove_AfterEvent(IVSSEvents_AfterEventEventHandler handler) {
            try {
                Monitor.Enter(this);
                if ((m_aEventSinkHelpers != null)) {
                    int tmpCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < tmpCount); index = (index + 1)) {
                        IVSSEvents_SinkHelper tmpEntry = ((IVSSEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((tmpEntry.m_AfterEventDelegate != null) 
                                    && tmpEntry.m_AfterEventDelegate.Equals(handler))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(tmpEntry.m_dwCookie);
                            if ((tmpCount > 1)) {
                                break;
                            }
                            // Reached only when tmpCount was 1, so after this the provider holds
                            // no COM references from Init until the next add_.
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// The cast runs at once, so a source that does not implement IConnectionPointContainer
        /// throws InvalidCastException here rather than at the first subscription. No connection
        /// point is looked up until an add_ method runs Init.
        /// </summary>
        public IVSSEvents_EventProvider(object pUnkSource) {
            // trackResurrection is false, so Target turns null once the container is collected,
            // without waiting for finalization.
            m_wkConnectionPointContainer = new WeakReference(((IConnectionPointContainer)(pUnkSource)), false);
        }
        
        /// <summary>
        /// Runs the finalizer through reflection, as C# calls no finalizer directly, then
        /// suppresses it so that cleanup does not run a second time from the finalizer thread.
        /// </summary>
        public void Dispose() {
            // Finalize is protected, so the lookup needs the NonPublic and Instance flags to find
            // it, and Invoke passes no arguments.
            typeof(IVSSEvents_EventProvider).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            // Runs only after the invoked cleanup returns. If Invoke throws, this line is skipped
            // and the object stays registered for finalization.
            GC.SuppressFinalize(this);
        }
    }
}
