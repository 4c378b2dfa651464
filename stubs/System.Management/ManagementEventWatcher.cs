/*
 * Stand-in for System.Management's event watcher (WMI event subscriptions on Windows). Start
 * takes the "events" list of the JSON repository file that WMI_REPOSITORY names (see
 * WmiRepository.cs), keeps the events of the watcher's namespace that match its WQL event query,
 * and raises EventArrived for each of them once, in file order, on a background thread.
 */
using System.Collections.Generic;
using System.Threading;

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
        private volatile bool _stopped;

        public ManagementEventWatcher(string scope, string query)
        {
            _scope = scope;
            _query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            List<ManagementBaseObject> events = WmiRepository.Events(_scope, _query);
            _stopped = false;
            new Thread(() =>
            {
                foreach (var e in events)
                {
                    if (_stopped)
                    {
                        break;
                    }

                    EventArrived?.Invoke(this, new EventArrivedEventArgs(e));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _stopped = true;
        }
    }
}
