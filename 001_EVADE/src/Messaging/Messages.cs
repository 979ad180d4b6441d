/*
 * Holds the app's message keys. Every field is a string made from a new random GUID when the class
 * is first initialized. The keys are therefore distinct from one another and need no central
 * numbering. Their values change on every run, though, so they mean something only within one
 * process and must not be saved or sent elsewhere. Senders and receivers must both read the same
 * field rather than copy its text.
 */
using System;

namespace EVADE.Messaging
{
    /// <summary>
    /// The fields are static rather than const, so their values are known only at run time. That
    /// means they cannot serve as switch case labels, and incoming keys must be matched with
    /// equality checks.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Guid.ToString() uses the default D format. It gives 36 characters: 32 hexadecimal digits
        /// in five hyphen-separated groups of 8-4-4-4-12.
        /// </summary>
        public static string Acknowledge = Guid.NewGuid().ToString();
        public static string AddBookmark = Guid.NewGuid().ToString();
        public static string AddChannel = Guid.NewGuid().ToString();
        public static string AddLogFileToChannel = Guid.NewGuid().ToString();
        public static string AddThreshold = Guid.NewGuid().ToString();
        public static string AddVideoFileToChannel = Guid.NewGuid().ToString();
        public static string AddVideoFileToChannelWithPlugin = Guid.NewGuid().ToString();
        public static string AskSave = Guid.NewGuid().ToString();
        public static string AudioChanged = Guid.NewGuid().ToString();
        public static string BookmarkChanged = Guid.NewGuid().ToString();
        public static string CanProjectEditorScroll = Guid.NewGuid().ToString();
        public static string ChannelDeleted = Guid.NewGuid().ToString();
        public static string ClearSelectedSegment = Guid.NewGuid().ToString();
        public static string CloseAddThreshold = Guid.NewGuid().ToString();
        public static string CloseBookmarkGeneration = Guid.NewGuid().ToString();
        public static string CloseBookmarkWindow = Guid.NewGuid().ToString();
        public static string CloseChannelEditor = Guid.NewGuid().ToString();
        public static string CloseImportWindow = Guid.NewGuid().ToString();
        public static string CloseLogOptions = Guid.NewGuid().ToString();
        public static string CloseNewAnalysis = Guid.NewGuid().ToString();
        public static string CloseSettings = Guid.NewGuid().ToString();
        public static string CloseVideoOptions = Guid.NewGuid().ToString();
        public static string Confirm = Guid.NewGuid().ToString();
        public static string CreateFile = Guid.NewGuid().ToString();
        public static string CreatePackage = Guid.NewGuid().ToString();
        public static string CurrentProjectChanged = Guid.NewGuid().ToString();
        public static string DeleteChannel = Guid.NewGuid().ToString();
        public static string DerivedAnalysisAdded = Guid.NewGuid().ToString();
        public static string DerivedAnalysisRemoved = Guid.NewGuid().ToString();
        /// <summary>
        /// None of these fields is readonly. If code assigns one after a receiver has read it,
        /// sender and receiver hold different keys and stop matching. Any code that relies on keys
        /// matching must leave them unassigned.
        /// </summary>
        public static string Error = Guid.NewGuid().ToString();
        public static string Exit = Guid.NewGuid().ToString();
        public static string GetIsPlaying = Guid.NewGuid().ToString();
        public static string GetVideoLength = Guid.NewGuid().ToString();
        public static string GoBackwards = Guid.NewGuid().ToString();
        public static string GoForward = Guid.NewGuid().ToString();
        public static string GoToTime = Guid.NewGuid().ToString();
        public static string ImportData = Guid.NewGuid().ToString();
        public static string LoadLayout = Guid.NewGuid().ToString();
        public static string LocateMissingSegmentFile = Guid.NewGuid().ToString();
        public static string NotifyUnpack = Guid.NewGuid().ToString();
        public static string OpenAddBookmark = Guid.NewGuid().ToString();
        public static string OpenBookmarkGeneration = Guid.NewGuid().ToString();
        public static string OpenChannelEditor = Guid.NewGuid().ToString();
        public static string OpenLogOptions = Guid.NewGuid().ToString();
        public static string OpenNewAnalysis = Guid.NewGuid().ToString();
        public static string OpenVideoOptions = Guid.NewGuid().ToString();
        public static string Pause = Guid.NewGuid().ToString();
        public static string Play = Guid.NewGuid().ToString();
        public static string ProjectDurationChanged = Guid.NewGuid().ToString();
        public static string ProjectEditorCurrentPositionChanged = Guid.NewGuid().ToString();
        public static string ProjectIsDirty = Guid.NewGuid().ToString();
        public static string ResetLayout = Guid.NewGuid().ToString();
        public static string SaveChangesToChannel = Guid.NewGuid().ToString();
        public static string SaveLayout = Guid.NewGuid().ToString();
        public static string Screenshot = Guid.NewGuid().ToString();
        public static string SegmentOffsetChanged = Guid.NewGuid().ToString();
        public static string SegmentSelected = Guid.NewGuid().ToString();
        public static string SelectDirectory = Guid.NewGuid().ToString();
        public static string SelectFile = Guid.NewGuid().ToString();
        /// <summary>
        /// Sync requests carry a SyncParameters payload, with a target time and a tolerance.
        /// </summary>
        public static string SyncRequested = Guid.NewGuid().ToString();
        public static string ThresholdsChanged = Guid.NewGuid().ToString();
        public static string Warning = Guid.NewGuid().ToString();
        /// <summary>
        /// The fields are in alphabetical order, and the order carries no meaning. Each initializer
        /// stands alone, so a new key can go anywhere without changing the others.
        /// </summary>
        public static string ZoomFit = Guid.NewGuid().ToString();
        public static string ZoomIn = Guid.NewGuid().ToString();
        public static string ZoomOut = Guid.NewGuid().ToString();
    }
}
