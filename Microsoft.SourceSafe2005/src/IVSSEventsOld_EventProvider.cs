#pragma warning disable 1591

namespace Microsoft.SourceSafe2005
{
    internal sealed partial class IVSSEventsOld_EventProvider : IVSSEventsOld_Event, System.IDisposable
    {
        /// <summary>
        /// Held weakly with trackResurrection false, so this provider alone does not keep the
        /// container alive. Init reads Target each time it needs the container, and Target becomes
        /// null once the container has been collected.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per added handler across all fourteen events, in the order added.
        /// It is null before the first add and again after the last helper is removed. It is
        /// non-null exactly when m_ConnectionPoint is non-null, because Init sets both and the
        /// remove accessors clear both together.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Shared by every event: one connection point serves all of them, and each subscription is
        /// a separate Advise on it.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Finds the connection point for the outgoing event interface identified by iid and starts
        /// an empty helper list. It is called only under the lock and only when m_ConnectionPoint
        /// is null.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmpConnectionPoint = null;
            // The fixed 16-byte interface ID is built again on each Init call and passed by
            // reference to FindConnectionPoint.
            System.Guid iid = new System.Guid(new byte[] {0xe9, 0xd4, 0x3c, 0x78, 0x54, 0x9d, 0xcf, 0x11, 0xb8, 0xee, 0x00, 0x60, 0x8c, 0xc9, 0xa7, 0x1f});
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref iid, out tmpConnectionPoint);
            // Assigned only after the lookup returns, so a lookup that throws leaves
            // m_ConnectionPoint null and the next add tries Init again.
            this.m_ConnectionPoint = tmpConnectionPoint;
            // A fresh list is created each time the connection point is acquired, because the
            // previous list was set to null when its last helper was removed.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public event IVSSEventsOld_BeforeAddEventHandler BeforeAdd
        {
            add
            {
            // Serializes this accessor with every other add and remove on this instance, so the
            // null test, Init and the list update act as one step.
            lock (this)
            {
            // Only the first subscription after construction, or after the last handler of any
            // event was removed, reaches Init; later adds reuse the same connection point.
            if (this.m_ConnectionPoint == null) this.Init();
            // A new helper is made for every handler, even when the same delegate is added twice.
            // Its other delegate fields stay null, which is how the remove accessors tell which
            // event a helper serves.
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            // Advise registers the helper as a sink and returns a cookie for this one
            // registration. If Advise throws, the helper never reaches the list.
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            // The cookie is kept so the matching remove can unadvise exactly this sink and no
            // other.
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_BeforeAddDelegate = value;
            // Keeping the helper in the list keeps it reachable from the provider and lets remove
            // find it again.
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            // A null list means no event has any handler, so removing does nothing.
            if (this.m_aEventSinkHelpers == null) return;
            // Captured before the loop, this is the count before removal, so count <= 1 below
            // means the list is about to become empty. Example: with 1 helper, count is 1,
            // RemoveAt leaves 0 and the connection point is released; with 3 helpers, count is 3,
            // 2 remain and the connection stays.
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                // Helpers registered for other events have null here and are skipped.
                // Delegate.Equals compares target and method, and invocation lists for multicast
                // delegates, so a separately created delegate for the same method on the same
                // object still matches.
                if (eventSinkHelper.m_BeforeAddDelegate != null && eventSinkHelper.m_BeforeAddDelegate.Equals(value) == true)
                {
                // Removed before unadvising; because the loop breaks right after, shifting the
                // later entries does not disturb the iteration.
                this.m_aEventSinkHelpers.RemoveAt(i);
                // Stops COM delivery to this helper's sink only; every other helper keeps its own
                // registration.
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                // The count covers helpers of all events, so the connection point is released only
                // when no event has any handler left.
                if (count <= 1)
                {
                    // Releases the runtime wrapper's reference to the connection point. Setting
                    // both fields to null puts the provider back in its initial state, so the next
                    // add calls Init again.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                // Only the first matching helper is removed per call, so a delegate added twice
                // needs two removes. Example: add h, add h, remove h leaves one helper for h still
                // advised.
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_AfterAddEventHandler AfterAdd
        {
            add
            {
            lock (this)
            {
            // Subscribing to AfterAdd after BeforeAdd skips Init and adds a second Advise on the
            // same connection point; it does not do a second lookup.
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             // Only the AfterAdd field is set, so this helper serves this one event even though it
             // has a delegate field for each event in this class.
             eventSinkHelper.m_AfterAddDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                // The null test keeps a BeforeAdd helper from matching here, even when the same
                // delegate instance was also added to BeforeAdd.
                if (eventSinkHelper.m_AfterAddDelegate != null && eventSinkHelper.m_AfterAddDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                // Reaching this branch from an AfterAdd removal also ends the connection for every
                // other event, but only because no helper of any event remains.
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_BeforeCheckoutEventHandler BeforeCheckout
        {
            add
            {
            lock (this)
            {
            // Init runs here only if no handler of any event is currently subscribed.
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_BeforeCheckoutDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_BeforeCheckoutDelegate != null && eventSinkHelper.m_BeforeCheckoutDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    // Clearing the list here also makes any later remove, for any event, return at
                    // the null check until another add.
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_AfterCheckoutEventHandler AfterCheckout
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            // The cookie comes from the connection point and is stored unchanged; nothing in this
            // class checks or creates its value.
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_AfterCheckoutDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                // A handler never added to AfterCheckout finds no match, the loop ends and nothing
                // changes.
                if (eventSinkHelper.m_AfterCheckoutDelegate != null && eventSinkHelper.m_AfterCheckoutDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_BeforeCheckinEventHandler BeforeCheckin
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            // Each BeforeCheckin subscription gets its own cookie, so two handlers on this event
            // are unadvised independently.
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_BeforeCheckinDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_BeforeCheckinDelegate != null && eventSinkHelper.m_BeforeCheckinDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                // Example: with a BeforeCheckin helper and an AfterAdd helper subscribed, count is
                // 2, so removing the BeforeCheckin handler keeps the connection for AfterAdd.
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_AfterCheckinEventHandler AfterCheckin
        {
            add
            {
            lock (this)
            {
            // The lock is held across Init and Advise, so two threads adding handlers at once
            // cannot both run Init.
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_AfterCheckinDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                // Matching uses value equality on the delegate and not reference identity, as in
                // every remove accessor here.
                if (eventSinkHelper.m_AfterCheckinDelegate != null && eventSinkHelper.m_AfterCheckinDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_BeforeUndoCheckoutEventHandler BeforeUndoCheckout
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             // The delegate is attached after Advise has returned, but both steps happen under the
             // lock.
             eventSinkHelper.m_BeforeUndoCheckoutDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_BeforeUndoCheckoutDelegate != null && eventSinkHelper.m_BeforeUndoCheckoutDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                // The helper's cookie is the one saved at add time; after Unadvise it is not
                // reused, because the helper is no longer in the list.
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_AfterUndoCheckoutEventHandler AfterUndoCheckout
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            // If Advise fails here, a connection point found by Init in this same call stays held
            // with an empty list.
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_AfterUndoCheckoutDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_AfterUndoCheckoutDelegate != null && eventSinkHelper.m_AfterUndoCheckoutDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                // The count <= 1 test uses the value read before RemoveAt, not the list's current
                // Count.
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_BeforeRenameEventHandler BeforeRename
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             // Only the BeforeRename field is filled; the helper's remaining delegate fields keep
             // their default null.
             eventSinkHelper.m_BeforeRenameDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_BeforeRenameDelegate != null && eventSinkHelper.m_BeforeRenameDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    // After this, m_aEventSinkHelpers and m_ConnectionPoint are both null, which
                    // matches the state right after construction.
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_AfterRenameEventHandler AfterRename
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            // Advise passes the helper object itself as the sink, so the helper is the object the
            // connection point calls.
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_AfterRenameDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                // Helpers are searched in the order they were added, so the oldest matching
                // AfterRename registration is removed first.
                if (eventSinkHelper.m_AfterRenameDelegate != null && eventSinkHelper.m_AfterRenameDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_BeforeBranchEventHandler BeforeBranch
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             // The helper is appended at the end of the shared list, after helpers of every event
             // added earlier.
             eventSinkHelper.m_BeforeBranchDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_BeforeBranchDelegate != null && eventSinkHelper.m_BeforeBranchDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                // Releasing here drops the connection point for every event; the next add to any
                // event calls Init, which also gives the list a fresh start.
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_AfterBranchEventHandler AfterBranch
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            // The cookie's default of 0 is overwritten by Advise's out value before it is stored.
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_AfterBranchDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_AfterBranchDelegate != null && eventSinkHelper.m_AfterBranchDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                // Example: if AfterBranch has the only remaining handler, count is 1, so its
                // removal releases the connection point.
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_BeforeEventEventHandler BeforeEvent
        {
            add
            {
            lock (this)
            {
            // The same lazy start as the other events: BeforeEvent alone can cause the connection
            // point lookup when it is the first subscription.
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             eventSinkHelper.m_BeforeEventDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                // Only BeforeEvent helpers can match here, because helpers for the other events
                // leave this field null.
                if (eventSinkHelper.m_BeforeEventDelegate != null && eventSinkHelper.m_BeforeEventDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public event IVSSEventsOld_AfterEventEventHandler AfterEvent
        {
            add
            {
            lock (this)
            {
            if (this.m_ConnectionPoint == null) this.Init();
            IVSSEventsOld_SinkHelper eventSinkHelper = new IVSSEventsOld_SinkHelper();
            int cookie = 0;
            this.m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
            eventSinkHelper.m_dwCookie = cookie;
             // Setting the AfterEvent field after the cookie leaves the helper fully set up before
             // it enters the shared list.
             eventSinkHelper.m_AfterEventDelegate = value;
            this.m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            }
            remove
            {
            lock (this)
            {
            if (this.m_aEventSinkHelpers == null) return;
            int count = this.m_aEventSinkHelpers.Count;
            for (int i = 0; i < count; i++)
            {
                IVSSEventsOld_SinkHelper eventSinkHelper = (IVSSEventsOld_SinkHelper)this.m_aEventSinkHelpers[i];
                if (eventSinkHelper.m_AfterEventDelegate != null && eventSinkHelper.m_AfterEventDelegate.Equals(value) == true)
                {
                this.m_aEventSinkHelpers.RemoveAt(i);
                this.m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if (count <= 1)
                {
                    // Release happens inside the lock, so no concurrent add can use the connection
                    // point while it is being released.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
                break;
                }
            }
            }
            }
        }

        public IVSSEventsOld_EventProvider(object container)
        {
            // The cast needs the container to implement IConnectionPointContainer and throws
            // InvalidCastException otherwise. No connection point is looked up until the first
            // handler is added.
            this.m_wkConnectionPointContainer = new System.WeakReference((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container, false);
        }

        public void Dispose() 
        { 
            // Looks up the non-public instance method named Finalize by reflection and invokes it
            // on this instance. SuppressFinalize then keeps the garbage collector from running
            // finalization again later.
            typeof(IVSSEventsOld_EventProvider).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this); 
        }
    }
}
