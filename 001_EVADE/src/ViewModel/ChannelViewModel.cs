/*
 * Base for channel windows: assigning Channel copies its Id and keeps the window's Id and Title
 * following later changes on that channel. GetSegmentForTime finds the segment that covers a given
 * time.
 */
using System;
using System.Linq;
using EVADE.Model;

namespace EVADE.ViewModel;

public abstract class ChannelViewModel : WindowViewModel
{
    private Channel _channel;

    public Channel Channel
    {
        get => _channel;
        set
        {
            _channel = value;
            OnPropertyChanged();

            if (_channel != null)
            {
                Id = _channel.Id;
                // The handler reads the _channel field when the event fires; Title is only set by
                // a later ChannelName change, not here.
                _channel.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "ChannelName")
                    {
                        Title = _channel.ChannelName;
                    }

                    if (args.PropertyName == "Id")
                    {
                        Id = _channel.Id;
                    }
                };
            }
        }
    }

    public Segment GetSegmentForTime(TimeSpan time)
    {
        if (Channel == null || Channel.Segments == null)
        {
            return null;
        }

        // Bounds are inclusive and, among matches, the greatest offset wins. With segments at 0 s
        // lasting 10 s and at 10 s lasting 5 s, time 10 s returns the second. No match gives null.
        return Channel.Segments.OrderBy(o => o.Offset).LastOrDefault(q => q.Offset <= time && q.Offset + q.Duration >= time);
    }
}
