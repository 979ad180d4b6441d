/*
 * Backs the add-bookmark dialog. It starts a new Bookmark at the current playback time. On confirm
 * it stores the time relative to ZeroTime, broadcasts the bookmark in an AddBookmark message and
 * closes through CloseBookmarkWindow. Cancel only closes.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Services;
using System;

namespace EVADE.ViewModel;

public class AddBookmarkViewModel : EvadeObservableRecipient
{
    public AddBookmarkViewModel()
    {
        Bookmark = new Bookmark();
        BookmarkTime = MainViewModel.PlaybackViewModel.CurrentTime;
        AddBookmarkCommand = new RelayCommand(AddBookmark);
        CancelCommand = new RelayCommand(CloseWindow);
    }

    public Bookmark Bookmark { get; set; }

    public TimeSpan BookmarkTime { get; set; }

    public RelayCommand AddBookmarkCommand { get; set; }

    public RelayCommand CancelCommand { get; set; }


    protected void AddBookmark()
    {
        Metrics.TrackBookmarkAdded();
        // Example: BookmarkTime 00:01:30 with ZeroTime 00:00:10 stores 00:01:20.
        Bookmark.Time = BookmarkTime - MainViewModel.PlaybackViewModel.ZeroTime;
        Messenger.Send(new NotificationMessage<Bookmark>(Bookmark, Messages.AddBookmark));
        CloseWindow();
    }

    protected void CloseWindow()
    {
        Messenger.Send(Messages.CloseBookmarkWindow);
    }
}
