/*
 * Decides where AvalonDock places newly shown tool windows in the main window. Analysis and
 * derived channel views without a ContentId are added as tabs in the pane of the log channel view
 * they belong to. Every other anchorable gets a new pane of its own inside a vertical pane group.
 * Project editor and playback views go to the first group, and all other views go to the last. A
 * new group is created only while fewer than two exist. Returning true tells AvalonDock the
 * insertion is done, and returning false leaves placement to AvalonDock, which always happens for
 * documents.
 */
using AvalonDock.Layout;
using EVADE.ViewModel;

using System.Linq;
using System.Windows.Controls;

namespace EVADE.Views
{
    public class MainWindowLayoutUpdateStrategy : AvalonDock.Layout.ILayoutUpdateStrategy
    {
        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        {
        }

        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        {
        }

        /// <summary>
        /// Analysis or derived views with a non-empty ContentId match neither inner branch, so they
        /// fall through to the final return false and AvalonDock places them itself.
        /// </summary>
        public bool BeforeInsertAnchorable(LayoutRoot layout , LayoutAnchorable anchorableToShow , ILayoutContainer destinationContainer)
        {
            var content = anchorableToShow.Content;
            if (content is LogChannelAnalysisViewModel || content is DerivedChannelViewModel)
            {
                if (content is LogChannelAnalysisViewModel && string.IsNullOrEmpty(anchorableToShow.ContentId))//take care of analysis channels in log channel
                {

                    var existingLogChannelVMs = layout.Descendents().OfType<LayoutAnchorable>().Where(q => 
                        q.Content is LogChannelViewModel);
                    var parentVm = ((LogChannelAnalysisViewModel)content).LogChannelViewModel;
                    // The parent is matched by reference to the view model. If that log channel
                    // view is not in the layout right now, the method returns false and AvalonDock
                    // places the analysis view itself.
                    var parentAnchorable = existingLogChannelVMs.FirstOrDefault(q => q.Content == parentVm);
                    if (parentAnchorable is null)
                    {
                        return false;
                    }
                    var parentPane = parentAnchorable.FindParent<LayoutAnchorablePane>();
                    // An auto-hidden parent sits in an anchor group, not a pane, so AvalonDock
                    // places the new view itself.
                    if (parentPane is null)
                    {
                        return false;
                    }
                    // Adding the view to the parent's pane makes it a tab next to its log channel.
                    parentPane.Children.Add(anchorableToShow);
                    return true;
                }
                else if (content is DerivedChannelViewModel && string.IsNullOrEmpty(anchorableToShow.ContentId))//take care of derivedchannels
                {
                    var existingChannelVMs = layout.Descendents().OfType<LayoutAnchorable>().Where(q => q.Content
                    is LogChannelViewModel);
                    // The "as" cast yields null for a parent that is not a LogChannelViewModel, so
                    // no anchorable matches and the method returns false.
                    var parentVm = ((DerivedChannelViewModel)content).ParentViewModel as LogChannelViewModel;
                    // Only log channel views are searched, so a derived channel whose parent is
                    // shown some other way is left to AvalonDock.
                    var parentAnchorable = existingChannelVMs.FirstOrDefault(q => q.Content == parentVm);
                    if (parentAnchorable is null)
                    {
                        return false;
                    }
                    var parentPane = parentAnchorable.FindParent<LayoutAnchorablePane>();
                    if (parentPane is null)
                    {
                        return false;
                    }
                    parentPane.Children.Add(anchorableToShow);
                    return true;
                }

            }
            else
            {
                LayoutAnchorablePaneGroup targetGroup = null;

                var anchorablePaneGroups = layout.Descendents().OfType<LayoutAnchorablePaneGroup>();

                // The query is lazy, so each Count() walks the layout again. Both calls run before
                // the new group is added, so they see the same count.
                if (anchorablePaneGroups.Count() < 2)//only create a second group and add it if the pane count is less than 2.
                {
                    var existingChannelVMs = layout.Descendents().OfType<LayoutAnchorable>().Where(q => q.Content
                    is ChannelViewModel);
                    var paneGroup = new LayoutAnchorablePaneGroup()
                    { Orientation = System.Windows.Controls.Orientation.Vertical };
                    // If there is exactly one group and it already holds a channel view, the new
                    // group goes in at index 0 of the root panel, ahead of it. Otherwise,
                    // including when the layout has no group, the new group is appended.
                    if (anchorablePaneGroups.Count() == 1)//only insert the new pane at top left if there is already at least one
                    {
                        if (anchorablePaneGroups.FirstOrDefault().Descendents().OfType<LayoutAnchorable>().Any(q
                        => q.Content is ChannelViewModel))
                        {
                            layout.RootPanel.Children.Insert(0, paneGroup);
                        }
                        else
                        {
                            layout.RootPanel.Children.Add(paneGroup);
                        }
                    }
                    else
                    {
                        layout.RootPanel.Children.Add(paneGroup);
                    }
                }
                // A group just added to an empty layout is both the first and the last group, so
                // every view lands in it.
                if (content is ProjectEditorViewModel || content is PlaybackViewModel)
                {
                    targetGroup =  layout.Descendents().OfType<LayoutAnchorablePaneGroup>().FirstOrDefault();
                }
                else
                {
                    targetGroup = layout.Descendents().OfType<LayoutAnchorablePaneGroup>().LastOrDefault();
                }
                if (targetGroup is not null)
                {
                    // The view gets a fresh pane rather than joining an existing pane in the
                    // target group.
                    var pane = new LayoutAnchorablePane();
                    pane.Children.Add(anchorableToShow);
                    targetGroup.Children.Add(pane);
                    return true;
                }
            }
            return false;
        }

        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
        {
            return false;
        }
    }
}
