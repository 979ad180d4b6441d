/*
 * Carries a sync target time and the largest difference from it that is allowed.
 */
using System;

namespace EVADE.Messaging
{
    public class SyncParameters
    {
        public TimeSpan TargetTime { get; set; }
        public TimeSpan MaxAllowedDifference { get; set; }
    }
}
