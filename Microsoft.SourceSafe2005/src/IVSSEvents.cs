namespace Microsoft.SourceSafe2005
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Every handler type takes no arguments and returns nothing, like the methods of IVSSEvents,
    /// so a handler learns only which event fired, not on what item.
    /// </summary>
    public delegate void IVSSEvents_BeforeAddEventHandler();
    public delegate void IVSSEvents_AfterAddEventHandler();
    public delegate void IVSSEvents_BeforeCheckoutEventHandler();
    public delegate void IVSSEvents_AfterCheckoutEventHandler();
    public delegate void IVSSEvents_BeforeCheckinEventHandler();
    public delegate void IVSSEvents_AfterCheckinEventHandler();
    public delegate void IVSSEvents_BeforeUndoCheckoutEventHandler();
    public delegate void IVSSEvents_AfterUndoCheckoutEventHandler();
    public delegate void IVSSEvents_BeforeRenameEventHandler();
    public delegate void IVSSEvents_AfterRenameEventHandler();
    public delegate void IVSSEvents_BeforeBranchEventHandler();
    public delegate void IVSSEvents_AfterBranchEventHandler();
    public delegate void IVSSEvents_BeginCommandEventHandler();
    public delegate void IVSSEvents_EndCommandEventHandler();
    public delegate void IVSSEvents_BeforeEventEventHandler();
    public delegate void IVSSEvents_AfterEventEventHandler();

    /// <summary>
    /// The source interface whose calls the server makes on each advised sink.
    /// </summary>
    [Guid("2A0DE0E8-2E9F-11D0-9236-00AA00A1EB95")]
    public interface IVSSEvents
    {
        /// <summary>
        /// The order of these methods fixes their slots as COM sees the interface, so moving one
        /// would make the server's call land on another method. The Guid above must stay the id
        /// under which the server calls this interface.
        /// </summary>
        void BeforeAdd();
        void AfterAdd();
        void BeforeCheckout();
        void AfterCheckout();
        void BeforeCheckin();
        void AfterCheckin();
        void BeforeUndoCheckout();
        void AfterUndoCheckout();
        void BeforeRename();
        void AfterRename();
        void BeforeBranch();
        void AfterBranch();
        void BeginCommand();
        void EndCommand();
        void BeforeEvent();
        void AfterEvent();
    }

    /// <summary>
    /// Subscription goes through explicit add_/remove_ method pairs, one pair per method of
    /// IVSSEvents, so callers call these methods directly. IVSSEventsOld_Event declares C# events
    /// instead.
    /// </summary>
    public interface IVSSEvents_Event
    {
        void add_BeforeAdd(IVSSEvents_BeforeAddEventHandler handler);
        void remove_BeforeAdd(IVSSEvents_BeforeAddEventHandler handler);
        void add_AfterAdd(IVSSEvents_AfterAddEventHandler handler);
        void remove_AfterAdd(IVSSEvents_AfterAddEventHandler handler);
        void add_BeforeCheckout(IVSSEvents_BeforeCheckoutEventHandler handler);
        void remove_BeforeCheckout(IVSSEvents_BeforeCheckoutEventHandler handler);
        void add_AfterCheckout(IVSSEvents_AfterCheckoutEventHandler handler);
        void remove_AfterCheckout(IVSSEvents_AfterCheckoutEventHandler handler);
        void add_BeforeCheckin(IVSSEvents_BeforeCheckinEventHandler handler);
        void remove_BeforeCheckin(IVSSEvents_BeforeCheckinEventHandler handler);
        void add_AfterCheckin(IVSSEvents_AfterCheckinEventHandler handler);
        void remove_AfterCheckin(IVSSEvents_AfterCheckinEventHandler handler);
        void add_BeforeUndoCheckout(IVSSEvents_BeforeUndoCheckoutEventHandler handler);
        void remove_BeforeUndoCheckout(IVSSEvents_BeforeUndoCheckoutEventHandler handler);
        void add_AfterUndoCheckout(IVSSEvents_AfterUndoCheckoutEventHandler handler);
        void remove_AfterUndoCheckout(IVSSEvents_AfterUndoCheckoutEventHandler handler);
        void add_BeforeRename(IVSSEvents_BeforeRenameEventHandler handler);
        void remove_BeforeRename(IVSSEvents_BeforeRenameEventHandler handler);
        void add_AfterRename(IVSSEvents_AfterRenameEventHandler handler);
        void remove_AfterRename(IVSSEvents_AfterRenameEventHandler handler);
        void add_BeforeBranch(IVSSEvents_BeforeBranchEventHandler handler);
        void remove_BeforeBranch(IVSSEvents_BeforeBranchEventHandler handler);
        void add_AfterBranch(IVSSEvents_AfterBranchEventHandler handler);
        void remove_AfterBranch(IVSSEvents_AfterBranchEventHandler handler);
        void add_BeginCommand(IVSSEvents_BeginCommandEventHandler handler);
        void remove_BeginCommand(IVSSEvents_BeginCommandEventHandler handler);
        void add_EndCommand(IVSSEvents_EndCommandEventHandler handler);
        void remove_EndCommand(IVSSEvents_EndCommandEventHandler handler);
        void add_BeforeEvent(IVSSEvents_BeforeEventEventHandler handler);
        void remove_BeforeEvent(IVSSEvents_BeforeEventEventHandler handler);
        void add_AfterEvent(IVSSEvents_AfterEventEventHandler handler);
        void remove_AfterEvent(IVSSEvents_AfterEventEventHandler handler);
    }

    /// <summary>
    /// One advised sink: it carries a single handler, which each call of IVSSEvents hands on to.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IVSSEvents_SinkHelper : IVSSEvents
    {
        /// <summary>
        /// With ClassInterfaceType.None, COM sees this class only through IVSSEvents and gets no
        /// generated class interface. The server therefore reaches these methods only as the source
        /// interface it calls.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// The fields are public and start null, and whoever builds the sink assigns the handler it
        /// carries. A field may hold a combined delegate, whose handlers then run in the order they
        /// were combined.
        /// </summary>
        public IVSSEvents_BeforeAddEventHandler m_BeforeAddDelegate;
        public IVSSEvents_AfterAddEventHandler m_AfterAddDelegate;
        public IVSSEvents_BeforeCheckoutEventHandler m_BeforeCheckoutDelegate;
        public IVSSEvents_AfterCheckoutEventHandler m_AfterCheckoutDelegate;
        public IVSSEvents_BeforeCheckinEventHandler m_BeforeCheckinDelegate;
        public IVSSEvents_AfterCheckinEventHandler m_AfterCheckinDelegate;
        public IVSSEvents_BeforeUndoCheckoutEventHandler m_BeforeUndoCheckoutDelegate;
        public IVSSEvents_AfterUndoCheckoutEventHandler m_AfterUndoCheckoutDelegate;
        public IVSSEvents_BeforeRenameEventHandler m_BeforeRenameDelegate;
        public IVSSEvents_AfterRenameEventHandler m_AfterRenameDelegate;
        public IVSSEvents_BeforeBranchEventHandler m_BeforeBranchDelegate;
        public IVSSEvents_AfterBranchEventHandler m_AfterBranchDelegate;
        public IVSSEvents_BeginCommandEventHandler m_BeginCommandDelegate;
        public IVSSEvents_EndCommandEventHandler m_EndCommandDelegate;
        public IVSSEvents_BeforeEventEventHandler m_BeforeEventDelegate;
        public IVSSEvents_AfterEventEventHandler m_AfterEventDelegate;

        /// <summary>
        /// Leaves every handler null, so each call below is a no-op until a field is assigned.
        /// </summary>
        public IVSSEvents_SinkHelper()
        {
        }

        /// <summary>
        /// A null field makes the call return without effect, so the server may call any method on
        /// a sink that handles only one event. An exception from the handler is not caught here and
        /// goes back through the COM call to the server as a failure. With a combined delegate, the
        /// handlers after the throwing one do not run.
        /// </summary>
        public void BeforeAdd()
        {
            if (m_BeforeAddDelegate != null)
                m_BeforeAddDelegate();
        }

        public void AfterAdd()
        {
            if (m_AfterAddDelegate != null)
                m_AfterAddDelegate();
        }

        public void BeforeCheckout()
        {
            if (m_BeforeCheckoutDelegate != null)
                m_BeforeCheckoutDelegate();
        }

        public void AfterCheckout()
        {
            if (m_AfterCheckoutDelegate != null)
                m_AfterCheckoutDelegate();
        }

        public void BeforeCheckin()
        {
            if (m_BeforeCheckinDelegate != null)
                m_BeforeCheckinDelegate();
        }

        public void AfterCheckin()
        {
            if (m_AfterCheckinDelegate != null)
                m_AfterCheckinDelegate();
        }

        public void BeforeUndoCheckout()
        {
            if (m_BeforeUndoCheckoutDelegate != null)
                m_BeforeUndoCheckoutDelegate();
        }

        public void AfterUndoCheckout()
        {
            if (m_AfterUndoCheckoutDelegate != null)
                m_AfterUndoCheckoutDelegate();
        }

        public void BeforeRename()
        {
            if (m_BeforeRenameDelegate != null)
                m_BeforeRenameDelegate();
        }

        public void AfterRename()
        {
            if (m_AfterRenameDelegate != null)
                m_AfterRenameDelegate();
        }

        public void BeforeBranch()
        {
            if (m_BeforeBranchDelegate != null)
                m_BeforeBranchDelegate();
        }

        public void AfterBranch()
        {
            if (m_AfterBranchDelegate != null)
                m_AfterBranchDelegate();
        }

        /// <summary>
        /// BeginCommand and EndCommand exist only on IVSSEvents, so IVSSEventsOld_SinkHelper never
        /// receives them.
        /// </summary>
        public void BeginCommand()
        {
            if (m_BeginCommandDelegate != null)
                m_BeginCommandDelegate();
        }

        public void EndCommand()
        {
            if (m_EndCommandDelegate != null)
                m_EndCommandDelegate();
        }

        public void BeforeEvent()
        {
            if (m_BeforeEventDelegate != null)
                m_BeforeEventDelegate();
        }

        public void AfterEvent()
        {
            if (m_AfterEventDelegate != null)
                m_AfterEventDelegate();
        }
    }

    /// <summary>
    /// There are fourteen handler types here, two fewer than for IVSSEvents, because nothing
    /// corresponds to BeginCommand or EndCommand.
    /// </summary>
    public delegate void IVSSEventsOld_BeforeAddEventHandler();
    public delegate void IVSSEventsOld_AfterAddEventHandler();
    public delegate void IVSSEventsOld_BeforeCheckoutEventHandler();
    public delegate void IVSSEventsOld_AfterCheckoutEventHandler();
    public delegate void IVSSEventsOld_BeforeCheckinEventHandler();
    public delegate void IVSSEventsOld_AfterCheckinEventHandler();
    public delegate void IVSSEventsOld_BeforeUndoCheckoutEventHandler();
    public delegate void IVSSEventsOld_AfterUndoCheckoutEventHandler();
    public delegate void IVSSEventsOld_BeforeRenameEventHandler();
    public delegate void IVSSEventsOld_AfterRenameEventHandler();
    public delegate void IVSSEventsOld_BeforeBranchEventHandler();
    public delegate void IVSSEventsOld_AfterBranchEventHandler();
    public delegate void IVSSEventsOld_BeforeEventEventHandler();
    public delegate void IVSSEventsOld_AfterEventEventHandler();

    /// <summary>
    /// The source interface whose calls the server makes on each advised sink.
    /// </summary>
    [Guid("783CD4E9-9D54-11CF-B8EE-00608CC9A71F")]
    public interface IVSSEventsOld
    {
        /// <summary>
        /// As with IVSSEvents, the method order fixes the COM slots. This interface has its own
        /// Guid and lacks BeginCommand and EndCommand, so a sink for one interface cannot stand in
        /// for the other.
        /// </summary>
        void BeforeAdd();
        void AfterAdd();
        void BeforeCheckout();
        void AfterCheckout();
        void BeforeCheckin();
        void AfterCheckin();
        void BeforeUndoCheckout();
        void AfterUndoCheckout();
        void BeforeRename();
        void AfterRename();
        void BeforeBranch();
        void AfterBranch();
        void BeforeEvent();
        void AfterEvent();
    }

    /// <summary>
    /// This offers the same subscriptions as IVSSEvents_Event, declared as C# events rather than
    /// add_/remove_ pairs.
    /// </summary>
    public interface IVSSEventsOld_Event
    {
        event IVSSEventsOld_BeforeAddEventHandler BeforeAdd;
        event IVSSEventsOld_AfterAddEventHandler AfterAdd;
        event IVSSEventsOld_BeforeCheckoutEventHandler BeforeCheckout;
        event IVSSEventsOld_AfterCheckoutEventHandler AfterCheckout;
        event IVSSEventsOld_BeforeCheckinEventHandler BeforeCheckin;
        event IVSSEventsOld_AfterCheckinEventHandler AfterCheckin;
        event IVSSEventsOld_BeforeUndoCheckoutEventHandler BeforeUndoCheckout;
        event IVSSEventsOld_AfterUndoCheckoutEventHandler AfterUndoCheckout;
        event IVSSEventsOld_BeforeRenameEventHandler BeforeRename;
        event IVSSEventsOld_AfterRenameEventHandler AfterRename;
        event IVSSEventsOld_BeforeBranchEventHandler BeforeBranch;
        event IVSSEventsOld_AfterBranchEventHandler AfterBranch;
        event IVSSEventsOld_BeforeEventEventHandler BeforeEvent;
        event IVSSEventsOld_AfterEventEventHandler AfterEvent;
    }

    /// <summary>
    /// One advised sink: it carries a single handler, which each call of IVSSEventsOld hands on to.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IVSSEventsOld_SinkHelper : IVSSEventsOld
    {
        /// <summary>
        /// With ClassInterfaceType.None, COM sees this class only through IVSSEventsOld, so the
        /// server reaches it only by that interface's id.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// These fields are public and start null. Each may hold a combined delegate, whose
        /// handlers run in the order they were combined.
        /// </summary>
        public IVSSEventsOld_BeforeAddEventHandler m_BeforeAddDelegate;
        public IVSSEventsOld_AfterAddEventHandler m_AfterAddDelegate;
        public IVSSEventsOld_BeforeCheckoutEventHandler m_BeforeCheckoutDelegate;
        public IVSSEventsOld_AfterCheckoutEventHandler m_AfterCheckoutDelegate;
        public IVSSEventsOld_BeforeCheckinEventHandler m_BeforeCheckinDelegate;
        public IVSSEventsOld_AfterCheckinEventHandler m_AfterCheckinDelegate;
        public IVSSEventsOld_BeforeUndoCheckoutEventHandler m_BeforeUndoCheckoutDelegate;
        public IVSSEventsOld_AfterUndoCheckoutEventHandler m_AfterUndoCheckoutDelegate;
        public IVSSEventsOld_BeforeRenameEventHandler m_BeforeRenameDelegate;
        public IVSSEventsOld_AfterRenameEventHandler m_AfterRenameDelegate;
        public IVSSEventsOld_BeforeBranchEventHandler m_BeforeBranchDelegate;
        public IVSSEventsOld_AfterBranchEventHandler m_AfterBranchDelegate;
        public IVSSEventsOld_BeforeEventEventHandler m_BeforeEventDelegate;
        public IVSSEventsOld_AfterEventEventHandler m_AfterEventDelegate;

        public IVSSEventsOld_SinkHelper()
        {
        }

        /// <summary>
        /// A null field makes the call do nothing. A handler's exception is not caught here and
        /// stops any handlers combined after it.
        /// </summary>
        public void BeforeAdd()
        {
            if (m_BeforeAddDelegate != null)
                m_BeforeAddDelegate();
        }

        public void AfterAdd()
        {
            if (m_AfterAddDelegate != null)
                m_AfterAddDelegate();
        }

        public void BeforeCheckout()
        {
            if (m_BeforeCheckoutDelegate != null)
                m_BeforeCheckoutDelegate();
        }

        public void AfterCheckout()
        {
            if (m_AfterCheckoutDelegate != null)
                m_AfterCheckoutDelegate();
        }

        public void BeforeCheckin()
        {
            if (m_BeforeCheckinDelegate != null)
                m_BeforeCheckinDelegate();
        }

        public void AfterCheckin()
        {
            if (m_AfterCheckinDelegate != null)
                m_AfterCheckinDelegate();
        }

        public void BeforeUndoCheckout()
        {
            if (m_BeforeUndoCheckoutDelegate != null)
                m_BeforeUndoCheckoutDelegate();
        }

        public void AfterUndoCheckout()
        {
            if (m_AfterUndoCheckoutDelegate != null)
                m_AfterUndoCheckoutDelegate();
        }

        public void BeforeRename()
        {
            if (m_BeforeRenameDelegate != null)
                m_BeforeRenameDelegate();
        }

        public void AfterRename()
        {
            if (m_AfterRenameDelegate != null)
                m_AfterRenameDelegate();
        }

        public void BeforeBranch()
        {
            if (m_BeforeBranchDelegate != null)
                m_BeforeBranchDelegate();
        }

        public void AfterBranch()
        {
            if (m_AfterBranchDelegate != null)
                m_AfterBranchDelegate();
        }

        public void BeforeEvent()
        {
            if (m_BeforeEventDelegate != null)
                m_BeforeEventDelegate();
        }

        public void AfterEvent()
        {
            if (m_AfterEventDelegate != null)
                m_AfterEventDelegate();
        }
    }
}
