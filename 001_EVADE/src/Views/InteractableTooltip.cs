/*
 * A popup that works like a tooltip but which the mouse can enter: it opens after the pointer
 * rests on its placement target for 500 ms, stays open while the pointer is over the target or the
 * popup, and closes 250 ms after the pointer leaves both. Two one-shot timers carry the delays,
 * and the mouse handlers on the target and on the popup start and stop them. A mouse press on the
 * target closes the popup at once. The target's handlers move with it whenever PlacementTarget
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Timers;

namespace EVADE.Views;

public class InteractableTooltip : Popup
{
    static InteractableTooltip()
    {
        // Registers the change callback, so each time PlacementTarget is set the mouse handlers
        // are moved to the new target.
        PlacementTargetProperty.OverrideMetadata(typeof(InteractableTooltip), new FrameworkPropertyMetadata(PlacementTargetChanged));
    }

    private readonly System.Timers.Timer showTimer = new(500);
    private readonly System.Timers.Timer hideTimer = new(250);
    
    public InteractableTooltip()
    {
        MouseLeave += InteractableTooltip_MouseLeave;
        MouseEnter += InteractableTooltip_MouseEnter;

        showTimer.AutoReset = false;
        hideTimer.AutoReset = false;
        
        // The timers raise Elapsed on a thread-pool thread, so IsOpen is set through the
        // dispatcher on the UI thread.
        showTimer.Elapsed += (o, args) => { Dispatcher.BeginInvoke(() => { IsOpen = true; }); };
        hideTimer.Elapsed += (o, args) => { Dispatcher.BeginInvoke(() => { IsOpen = false; }); };
        Loaded += InteractableTooltip_Loaded;
    }

    private void InteractableTooltip_Loaded(object sender, RoutedEventArgs e)
    {
        // An empty tooltip makes ToolTipService raise its opening and closing events for the
        // target.
        ToolTipService.SetToolTip(PlacementTarget, "");
        
        ToolTipService.AddToolTipOpeningHandler(PlacementTarget, (sender, args) =>
        {
            IsOpen = true;
            ToolTipService.SetPlacement(PlacementTarget, PlacementMode.Custom);
        });
        
        ToolTipService.AddToolTipClosingHandler(PlacementTarget, (sender, args) =>
        {
            // Keeps the popup open when the tooltip closes while the pointer has moved onto the
            // popup.
            if (!IsMouseOver)
            {
                IsOpen = false;
            }
            showTimer.Stop();
            args.Handled = true;
        });
    }

    private void InteractableTooltip_MouseEnter(object sender, MouseEventArgs e)
    {
        // Moving from the target onto the popup within 250 ms cancels the hide that the target's
        // MouseLeave started.
        hideTimer.Stop();
        showTimer.Start();
    }
    
    private static void PlacementTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Remove the event handlers from the old PlacementTarget.
        if (e.OldValue is FrameworkElement oldPlacementTarget)
        {
            oldPlacementTarget.MouseEnter -= ((InteractableTooltip)d).PlacementTarget_MouseEnter;
            oldPlacementTarget.MouseLeave -= ((InteractableTooltip)d).PlacementTarget_MouseLeave;
            oldPlacementTarget.PreviewMouseDown -= ((InteractableTooltip)d).PlacementTarget_MouseDown;
        }

        // Add event handlers to the new PlacementTarget.
        if (e.NewValue is FrameworkElement newPlacementTarget)
        {
            newPlacementTarget.MouseEnter += ((InteractableTooltip)d).PlacementTarget_MouseEnter;
            newPlacementTarget.MouseLeave += ((InteractableTooltip)d).PlacementTarget_MouseLeave;
            newPlacementTarget.PreviewMouseDown += ((InteractableTooltip)d).PlacementTarget_MouseDown;
        }
    }
    
    private void PlacementTarget_MouseDown(object sender, MouseButtonEventArgs e)
    {
        IsOpen = false;
        showTimer.Stop();
        hideTimer.Stop();
    }

    private void InteractableTooltip_MouseLeave(object sender, MouseEventArgs e)
    {
        showTimer.Stop();
        hideTimer.Start();
    }

    private void PlacementTarget_MouseEnter(object sender, MouseEventArgs e)
    {
        // When the pointer comes back to the target from the popup, only the pending hide is
        // cancelled.
        if (IsOpen)
        {
            hideTimer.Stop();
            return;
        }
        showTimer.Start();
    }

    private void PlacementTarget_MouseLeave(object sender, MouseEventArgs e)
    {
        // Leaving before 500 ms have passed, say after 300 ms, stops the show timer, so the popup
        // never opens.
        if (!IsOpen && showTimer.Enabled)
        {
            showTimer.Stop();
        }
        
        hideTimer.Start();
    }
}
