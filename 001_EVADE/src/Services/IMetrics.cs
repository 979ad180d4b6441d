/*
 * Defines usage tracking: sessions begin and end by session id, and counters record exceptions,
 * packages, projects, importers, analyses, bookmarks and named events.
 */
using System;

namespace EVADE.Services
{
    public interface IMetrics
    {
        /// <summary>
        /// The acquisition date is nullable, so a session can begin without one.
        /// </summary>
        void BeginSession(string userId, string sessionId, DateTime? acquisitionDate);
        void EndSession(string sessionId);
        void TrackException(Exception ex);
        void TrackPackageCreated();
        void TrackPackageOpened();
        void TrackProjectOpened();
        void TrackProjectCreated();
        void TrackImporterUsed(string importerName);
        void TrackAnalysisRun(string analyzerName);
        void TrackBookmarkAdded();
        void TrackBookmarksGenerated();
        void TrackEvent(string eventName);
        /// <summary>
        /// This settable flag is not tied to the other members by the interface itself.
        /// </summary>
        bool MetricsEnabled { get; set; }
    }
}
