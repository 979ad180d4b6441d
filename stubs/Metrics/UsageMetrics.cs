// Stand-in for the usage-analytics service behind EVADE's IMetrics, which cannot be had here. It
// keeps the user's choice in MetricsEnabled and, only while it is on, writes each tracked event to
// the program's log instead of sending it anywhere. Compiled into 001_EVADE, where IMetrics lives.
using System;

namespace EVADE.Services
{
    public class UsageMetrics : IMetrics
    {
        private readonly ILogger _logger;

        public UsageMetrics(ILogger logger)
        {
            _logger = logger;
        }

        public bool MetricsEnabled { get; set; }

        public void BeginSession(string userId, string sessionId, DateTime? acquisitionDate)
        {
            Track("Session " + sessionId + " began for user " + userId + (acquisitionDate.HasValue ? ", acquired " + acquisitionDate.Value.ToShortDateString() : ""));
        }

        public void EndSession(string sessionId)
        {
            Track("Session " + sessionId + " ended");
        }

        public void TrackException(Exception ex)
        {
            if (MetricsEnabled)
            {
                _logger.Log(Severity.Information, "Usage: exception", ex);
            }
        }

        public void TrackPackageCreated()
        {
            Track("Package created");
        }

        public void TrackPackageOpened()
        {
            Track("Package opened");
        }

        public void TrackProjectOpened()
        {
            Track("Project opened");
        }

        public void TrackProjectCreated()
        {
            Track("Project created");
        }

        public void TrackImporterUsed(string importerName)
        {
            Track("Importer used: " + importerName);
        }

        public void TrackAnalysisRun(string analyzerName)
        {
            Track("Analysis run: " + analyzerName);
        }

        public void TrackBookmarkAdded()
        {
            Track("Bookmark added");
        }

        public void TrackBookmarksGenerated()
        {
            Track("Bookmarks generated");
        }

        public void TrackEvent(string eventName)
        {
            Track(eventName);
        }

        private void Track(string eventName)
        {
            if (MetricsEnabled)
            {
                _logger.Log(Severity.Information, "Usage: " + eventName);
            }
        }
    }
}
