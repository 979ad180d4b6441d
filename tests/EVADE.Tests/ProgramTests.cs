/*
 * xUnit tests of the project model, its XML file format, the recent-projects store and the
 * bookmark-generation form. The model tests listen on the default WeakReferenceMessenger, gather
 * every notification into one list and check which ones an edit sends. Each test instance
 * registers in its constructor and unregisters in Dispose, because xUnit builds a new instance for
 * each test. The file test saves to a temporary file and loads it back, and the recent-projects
 * test puts the store's earlier entries back when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Plugins;
using EVADE.Services;
using EVADE.ViewModel;
using Xunit;

// The model and the view models talk through the one default messenger, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVADE.Tests
{
    public class ProjectModelTests : IDisposable
    {
        /// <summary>
        /// Notifications received while this instance is registered, in arrival order; tests clear
        /// it just before the step they check.
        /// </summary>
        private readonly List<object> sent = new List<object>();

        public ProjectModelTests()
        {
            // Each of the three registrations reduces its message kind to the notification it
            // carries, so one Contains check against a Messages value covers plain strings and
            // both NotificationMessage forms.
            WeakReferenceMessenger.Default.Register<ProjectModelTests, string>(this, (r, m) => r.sent.Add(m));
            WeakReferenceMessenger.Default.Register<ProjectModelTests, NotificationMessage>(this, (r, m) => r.sent.Add(m.Notification));
            WeakReferenceMessenger.Default.Register<ProjectModelTests, NotificationMessage<Segment>>(this, (r, m) => r.sent.Add(m.Notification));
        }

        public void Dispose()
        {
            // Without this, the default messenger would go on delivering to an earlier test's
            // instance until that instance is collected.
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        [Fact]
        public void Channels_and_segments_link_back_and_moving_a_segment_reports_offset_duration_and_edit()
        {
            var project = new Project();
            var channel = new LogChannel();
            project.Channels.Add(channel);
            var segment = new LogSegment { Duration = TimeSpan.FromSeconds(10) };
            channel.Segments.Add(segment);

            Assert.Same(project, channel.Project);
            Assert.Same(channel, segment.Channel);
            // The total here is the segment's end: offset 0 plus 10 s.
            Assert.Equal(TimeSpan.FromSeconds(10), project.TotalDuration);
            Assert.Contains(Messages.ProjectDurationChanged, sent);

            sent.Clear();
            // The segment now ends at 5 + 10 = 15 s, and the move is reported as an offset change,
            // a duration change and an edit.
            segment.Offset = TimeSpan.FromSeconds(5);
            Assert.Equal(TimeSpan.FromSeconds(15), project.TotalDuration);
            Assert.Contains(Messages.SegmentOffsetChanged, sent);
            Assert.Contains(Messages.ProjectDurationChanged, sent);
            Assert.Contains(Messages.ProjectIsDirty, sent);

            sent.Clear();
            // Setting the same offset again must send nothing, so notifications fire only on a
            // real change.
            segment.Offset = TimeSpan.FromSeconds(5);
            Assert.Empty(sent);
        }

        [Fact]
        public void Only_edits_of_saved_content_mark_the_project_dirty_and_bookmark_edits_redraw()
        {
            var project = new Project();
            var bookmark = new Bookmark();
            project.Bookmarks.Add(bookmark);
            // Adding the bookmark sends messages of its own; clearing keeps them out of the checks
            // below.
            sent.Clear();

            // Zoom, playback position and window layout send no message at all, not even
            // ProjectIsDirty.
            project.EditorZoom = 3;
            project.ElapsedTime = TimeSpan.FromSeconds(4);
            project.Layout = "<LayoutRoot/>";
            Assert.Empty(sent);

            bookmark.Name = "Peak";
            Assert.Contains(Messages.BookmarkChanged, sent);
            Assert.Contains(Messages.ProjectIsDirty, sent);
        }
    }

    public class ProjectFileTests
    {
        [Fact]
        public async Task A_saved_project_loads_back_with_its_channels_segments_analyses_and_bookmarks()
        {
            var project = new Project { Description = "Site A", ZeroTime = new TimeSpan(8, 30, 0) };
            var log = new LogChannel { ChannelName = "Dust", Units = "mg/m3", DataType = DataType.Concentration };
            project.Channels.Add(log);
            log.Segments.Add(new LogSegment { Duration = TimeSpan.FromSeconds(2), Data = { new DataPoint(0, 1.5), new DataPoint(1, 2.5) } });
            log.Analyses.Add(new Analysis { Name = "Derivative", Value = new List<DataPoint> { new DataPoint(1, 1) } });
            var video = new VideoChannel { ChannelName = "Camera" };
            project.Channels.Add(video);
            // This segment ends at 1 + 30 = 31 s, later than the 2 s log segment, which is why the
            // loaded TotalDuration is 31 s.
            video.Segments.Add(new VideoSegment { FileLocation = "site.mp4", Offset = TimeSpan.FromSeconds(1), Duration = TimeSpan.FromSeconds(30) });
            project.Bookmarks.Add(new Bookmark { Name = "Start", Time = TimeSpan.FromSeconds(3) });

            // GetTempFileName creates an empty file; the finally block deletes it even when the
            // save, the load or an assert fails.
            var file = Path.GetTempFileName();
            try
            {
                var manager = new XMLProjectManager();
                await manager.SaveAsync(file, project);
                // The derived segment type is written as an xsi:type attribute on a shared Segment
                // element, and the IsType checks below show it comes back.
                Assert.Contains("<Segment xsi:type=\"VideoSegment\">", File.ReadAllText(file));
                var loaded = await manager.LoadAsync(file);

                Assert.Equal("Site A", loaded.Description);
                Assert.Equal(new TimeSpan(8, 30, 0), loaded.ZeroTime);
                Assert.Equal(TimeSpan.FromSeconds(31), loaded.TotalDuration);
                var loadedLog = Assert.IsType<LogChannel>(loaded.Channels[0]);
                // Loading must rebuild the links from channel to project and from segment to
                // channel, not only the data.
                Assert.Same(loaded, loadedLog.Project);
                Assert.Equal(("Dust", "mg/m3", DataType.Concentration), (loadedLog.ChannelName, loadedLog.Units, loadedLog.DataType));
                var segment = Assert.IsType<LogSegment>(Assert.Single(loadedLog.Segments));
                Assert.Same(loadedLog, segment.Channel);
                Assert.Equal(new[] { 1.5, 2.5 }, segment.Data.Select(d => d.Y));
                var points = Assert.IsType<List<DataPoint>>(Assert.Single(loadedLog.Analyses).Value);
                Assert.Equal(1, Assert.Single(points).Y);
                var videoSegment = Assert.IsType<VideoSegment>(Assert.Single(loaded.Channels[1].Segments));
                Assert.Equal("site.mp4", videoSegment.FileLocation);
                Assert.Equal("Start", Assert.Single(loaded.Bookmarks).Name);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class TestProjectManagerTests
    {
        [Fact]
        public async Task Its_save_and_load_tasks_finish()
        {
            var manager = new TestProjectManager();
            var both = Task.WhenAll(manager.SaveAsync("unused", new Project()), manager.LoadAsync("unused"));
            // WhenAny returns whichever task ends first, so the assert fails rather than hangs if
            // save and load have not both finished within 5 seconds.
            Assert.Same(both, await Task.WhenAny(both, Task.Delay(5000)));
        }
    }

    public class RecentProjectsTests
    {
        [Fact]
        public void Recent_projects_are_newest_first_once_per_file_and_can_be_removed()
        {
            var store = new RecentProjectStore();
            // The store's existing entries are kept so the finally block can restore them.
            var before = store.GetRecentProjects().ToList();
            var first = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dcf2");
            var second = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dcf2");
            try
            {
                store.AddToRecentProjects(new RecentProject { Location = first });
                store.AddToRecentProjects(new RecentProject { Location = second });
                // Re-adding the first path in capitals must replace its old entry and move it to
                // the front, because paths match without regard to case; the newer spelling is
                // kept.
                store.AddToRecentProjects(new RecentProject { Location = first.ToUpperInvariant() });
                Assert.Equal(new[] { first.ToUpperInvariant(), second }, store.GetRecentProjects().Take(2).Select(p => p.Location));
                Assert.Single(store.GetRecentProjects(), p => string.Equals(p.Location, first, StringComparison.OrdinalIgnoreCase));

                store.RemoveFromRecentProjects(second);
                Assert.DoesNotContain(store.GetRecentProjects(), p => p.Location == second);
            }
            finally
            {
                store.RemoveFromRecentProjects(first);
                store.RemoveFromRecentProjects(second);
                // Re-adding the saved entries oldest first leaves the newest at the front again,
                // since each add puts its entry first.
                foreach (var project in Enumerable.Reverse(before))
                {
                    store.AddToRecentProjects(project);
                }
            }
        }
    }

    public class BookmarkGenerationTests
    {
        [Fact]
        public void The_number_of_bookmarks_to_generate_must_be_from_1_to_20()
        {
            var viewModel = new BookmarkGenerationViewModel();
            // 0 and 21 lie just outside 1 to 20, and null is an empty box; each must fail with the
            // same message.
            foreach (var wrong in new int?[] { 0, 21, null })
            {
                viewModel.NumberOfBookmarksToGenerate = wrong;
                Assert.False(viewModel.IsValid);
                Assert.Contains("Enter a number between 1 and 20", viewModel.ValidationErrorsString);
            }

            viewModel.NumberOfBookmarksToGenerate = 20;
            Assert.True(viewModel.IsValid);
        }
    }
}
