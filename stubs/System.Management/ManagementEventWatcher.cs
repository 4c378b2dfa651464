/*
 * Stand-in for System.Management's event watcher (WMI event subscriptions on Windows). Start
 * takes the "events" list of the JSON repository file that WMI_REPOSITORY names (see
 * WmiRepository.cs), keeps the events of the watcher's namespace that match its WQL event query,
 * and raises EventArrived for each of them once, in file order, before it returns: they stand for
 * the events already pending when the watcher subscribes, so Stop has nothing left to end.
 */
namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public class ManagementEventWatcher
    {
        private readonly string _scope;
        private readonly string _query;

        public ManagementEventWatcher(string scope, string query)
        {
            _scope = scope;
            _query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            foreach (var e in WmiRepository.Events(_scope, _query))
            {
                EventArrived?.Invoke(this, new EventArrivedEventArgs(e));
            }
        }

        public void Stop()
        {
        }
    }
}
