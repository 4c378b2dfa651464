/*
 * A monitor module that receives the events of a watcher: AfterSubscribe runs once subscribed,
 * ProcessMessage for each event, OnCompleted when the watcher ends.
 */
using System;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    public abstract class Subscriber<T> : IObserver<T>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Subscriber<T>));

        private IDisposable _subscription;

        public abstract string Name { get; }

        public void Subscribe(IObservable<T> watcher)
        {
            _subscription = watcher.Subscribe(this);
            AfterSubscribe();
        }

        public virtual void AfterSubscribe()
        {
        }

        public abstract void ProcessMessage(T message);

        public void OnNext(T value) => ProcessMessage(value);

        public void OnError(Exception error) => LOG.Warn(Name + " watcher error: " + error.Message);

        public virtual void OnCompleted() => _subscription?.Dispose();
    }
}
