// Stand-in for SharpRaven, the Sentry error-reporting client (not served here): the event is
// written to the console, as App.Capture does, instead of being sent to the reporting service.
using System;

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public Exception Exception { get; }

        public SentryEvent(Exception exception) { Exception = exception; }
    }
}

namespace SharpRaven
{
    public class RavenClient
    {
        public RavenClient(string dsn) { }

        public string Capture(Data.SentryEvent @event)
        {
            Console.WriteLine("Sentry event: " + @event.Exception);
            return Guid.NewGuid().ToString("N");
        }
    }
}
