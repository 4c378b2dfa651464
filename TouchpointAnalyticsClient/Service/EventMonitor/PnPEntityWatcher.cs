/*
 * Watches WMI for Win32_PnPEntity arrivals ("detected") and removals ("missing") and hands each to
 * its subscribers; Tick hands on a "timetriggered" event, Stop completes them.
 */
using System;
using System.Collections.Generic;
using System.Management;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    public class PnPEntityWatcher : IObservable<PnPEntityModel>
    {
        /// <summary>
        /// WITHIN 2 has WMI poll every 2 seconds. __InstanceOperationEvent also delivers
        /// modification events, which the handler drops.
        /// </summary>
        private const string Query = "SELECT * FROM __InstanceOperationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'";

        private readonly List<IObserver<PnPEntityModel>> _observers = new List<IObserver<PnPEntityModel>>();
        private readonly ManagementEventWatcher _watcher = new ManagementEventWatcher(@"root\cimv2", Query);

        public PnPEntityWatcher()
        {
            _watcher.EventArrived += (sender, e) =>
            {
                // __CLASS names the subclass of the event: creation, deletion or modification.
                var eventClass = (string)e.NewEvent.GetPropertyValue("__CLASS");
                if (eventClass == "__InstanceCreationEvent" || eventClass == "__InstanceDeletionEvent")
                {
                    // TIME_CREATED is a FILETIME count of 100-ns ticks since 1601, and
                    // FromFileTime turns it into local time. Message carries the affected
                    // Win32_PnPEntity.
                    Publish(new PnPEntityModel
                    {
                        EventType = eventClass == "__InstanceCreationEvent" ? "detected" : "missing",
                        EventTime = DateTime.FromFileTime(Convert.ToInt64(e.NewEvent.GetPropertyValue("TIME_CREATED"))),
                        Message = (ManagementBaseObject)e.NewEvent.GetPropertyValue("TargetInstance")
                    });
                }
            };
        }

        /// <summary>
        /// Duplicates are not checked. An observer added twice gets each event twice, and one
        /// Dispose removes just one entry.
        /// </summary>
        public IDisposable Subscribe(IObserver<PnPEntityModel> observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }
            return new Unsubscriber(() => { lock (_observers) { _observers.Remove(observer); } });
        }

        public void Start() => _watcher.Start();

        /// <summary>
        /// A timed event has no Message, so observers see null there.
        /// </summary>
        public void Tick() => Publish(new PnPEntityModel { EventType = "timetriggered", EventTime = DateTime.Now });

        public void Stop()
        {
            _watcher.Stop();
            // Iterates over a copy because an observer may unsubscribe in OnCompleted, as
            // Subscriber does. That would change the list during the loop.
            foreach (var observer in _observers.ToArray())
            {
                observer.OnCompleted();
            }
        }

        private void Publish(PnPEntityModel model)
        {
            lock (_observers)
            {
                // OnNext runs under the lock, on WMI's callback thread for watcher events. An
                // observer that subscribes or unsubscribes from inside OnNext changes the list
                // mid-ForEach, which throws InvalidOperationException.
                _observers.ForEach(observer => observer.OnNext(model));
            }
        }

        /// <summary>
        /// Runs the removal it was given on each Dispose. A second Dispose tries the removal again.
        /// </summary>
        private class Unsubscriber : IDisposable
        {
            private readonly Action _dispose;

            public Unsubscriber(Action dispose) => _dispose = dispose;

            public void Dispose() => _dispose();
        }
    }
}
