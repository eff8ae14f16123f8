/*
 * Pairs an automatic jump-list destination with a timestamp in an immutable holder; both values
 * are set once in the constructor and only read afterward.
 */
using System;
using JumpList.Automatic;
namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
        {
            AutomaticDestination = automaticDestination;
            Timestamp = timestamp;
        }

        public AutomaticDestination AutomaticDestination { get; }

        public DateTime Timestamp { get; }
    }
}
