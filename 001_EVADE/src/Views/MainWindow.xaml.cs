/*
 * Hosts the main EVADE window and turns the app's messenger traffic into dialogs, file pickers,
 * message boxes and AvalonDock layout changes. The constructor first runs startup steps in order:
 * choose software rendering on multi-monitor setups, build the XAML, hook unhandled exceptions,
 * show first-run, metrics and media player prompts, then register one handler per message type.
 * Each HandleMessage overload acts on the Notification value and, for callback messages, returns
 * the user's choice or the computed value through Execute. Window closing is always cancelled and
 * routed through MainViewModel.Exit; the Exit message then ends the process.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Services;
using EVADE.ViewModel;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Name of the marker file in per-user isolated storage; when it is absent, FirstRunStuff
        /// shows the About dialog.
        /// </summary>
        public const string FIRST_RUN_FILE_NAME = "firstrun";

        public IMessenger Messenger => Ioc.Default.GetService<IMessenger>();
        public ILogger Logger => Ioc.Default.GetService<ILogger>();
        public IMetrics Metrics => Ioc.Default.GetService<IMetrics>();
        
        /// <summary>
        /// Set only when the Exit message arrives, so OnClosing does not call MainViewModel.Exit a
        /// second time during the resulting shutdown.
        /// </summary>
        private bool _properlyClosed;
        /// <summary>
        /// Startup order matters: the render mode is set before InitializeComponent so the choice
        /// applies before this window renders, and the modal prompts run before any message
        /// handlers are registered.
        /// </summary>
        public MainWindow()
        {
            // ProcessRenderMode applies to the whole process, so with two or more screens every
            // window renders in software.
            if (IsMultiMonitor())
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
            InitializeComponent();
            // Unhandled exceptions from any thread of the domain are only logged here; this does
            // not stop the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += UnHandledException;
            FirstRunStuff();
            InitializeMetrics();
            CheckForWindowsMediaPlayer();
            // The messenger picks the handler by the message's runtime type, so each overload
            // below receives only its own message class and then filters on Notification.
            Messenger.Register<MainWindow, NotificationMessageWithCallback>(this, (_, m) => HandleMessage(m));
            Messenger.Register<MainWindow, NotificationMessageWithCallback<string>>(this, (_, m) => HandleMessage(m));
            Messenger.Register<MainWindow, string>(this, (_, m) => HandleMessage(m));
            Messenger.Register<MainWindow, NotificationMessage<string>>(this, (_, m) => HandleMessage(m));
            Messenger.Register<MainWindow, NotificationMessage<TimeSpan>>(this, (_, m) => HandleMessage(m));
            Messenger.Register<MainWindow, NotificationMessage<Channel>>(this, (_, m) => HandleMessage(m));
            Messenger.Register<MainWindow, NotificationMessage<WarningMessage>>(this, (_,m ) => HandleMessage(m));
            Messenger.Register<MainWindow, NotificationMessageWithCallback<DialogParameters>>(this,(_, m) => HandleMessage(m));
        }

        /// <summary>
        /// Shows the install prompt when the media player registry entry is missing; startup
        /// continues either way.
        /// </summary>
        private void CheckForWindowsMediaPlayer()
        {
            bool wmp_installed = false;
            // The key is opened read-only, and OpenSubKey returns null when it does not exist,
            // which the check below treats as not installed.
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MediaPlayer\PlayerUpgrade", false);
            if (key != null && !string.IsNullOrEmpty((string)key.GetValue("PlayerVersion")))
            {
                wmp_installed = true;
            }

            if (!wmp_installed)
            {
                var dialog = new WMPInstall();
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// A null MetricsEnabled setting means the user has never made a choice, so the consent
        /// dialog is shown first.
        /// </summary>
        private void InitializeMetrics()
        {
            if (Properties.Settings.Default.MetricsEnabled == null)
            {
                var dialog = new Metrics();
                dialog.ShowDialog();
            }

            // If the setting is still null after the dialog, GetValueOrDefault turns it into
            // false, so metrics stay off.
            Metrics.MetricsEnabled = Properties.Settings.Default.MetricsEnabled.GetValueOrDefault();
            var mainViewModel = Ioc.Default.GetService<MainViewModel>();
            // The session is started even when metrics are disabled; the MainViewModel is resolved
            // from the container, so it must be registered before this window is built.
            Metrics.BeginSession(mainViewModel.UserId, mainViewModel.SessionId.ToString(), mainViewModel.getAcquisitionDate());
        }

        private void UnHandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Ioc.Default.GetService<ILogger>().Log(Severity.Error, "Unhandled Exception",e.ExceptionObject as Exception);
        }

        /// <summary>
        /// A warning whose dialog reports Ignored right after construction is not shown at all;
        /// otherwise it opens modally over this window.
        /// </summary>
        private void HandleMessage(NotificationMessage<WarningMessage> message)
        {
            if (message.Notification == Messages.Warning)
            {
                var dialog = new WarningDialog(message.Content.Message, message.Content.ID) {Owner = this};
                if (!dialog.Ignored)
                {
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Any failure in isolated storage, whether while checking or creating the marker, is
        /// logged and startup goes on.
        /// </summary>
        private void FirstRunStuff()
        {
            try
            {
                using var isoFile = IsolatedStorageFile.GetUserStoreForDomain();
                // The About dialog appears only when the marker is missing, for example on the
                // first launch for this user.
                if (!isoFile.FileExists(FIRST_RUN_FILE_NAME))
                {
                    var dialog = new About();
                    dialog.ShowDialog();
                }
                // The marker is recreated on every launch; the empty stream is disposed at once,
                // and the file's existence is what counts.
                using var stream = isoFile.CreateFile(FIRST_RUN_FILE_NAME);
            }
            catch (Exception)
            {
                Logger.Log(Severity.Error, "Unable to create first run file.");
            }
        }

        /// <summary>
        /// Counts the screens through Windows Forms; one screen returns false.
        /// </summary>
        public bool IsMultiMonitor()
        {
            return System.Windows.Forms.Screen.AllScreens.Count() > 1;
        }

        /// <summary>
        /// Only Error notifications are handled; other string notifications of this type are
        /// ignored.
        /// </summary>
        private void HandleMessage(NotificationMessage<string> message)
        {
                if (message.Notification == Messages.Error)
                {
                        MessageBox.Show(message.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
        }

        /// <summary>
        /// The TimeSpan content is not used; the bookmark window is opened modally with this window
        /// as owner.
        /// </summary>
        private void HandleMessage(NotificationMessage<TimeSpan> message)
                {
            if (message.Notification == Messages.OpenAddBookmark)
            {
                var dialog = new AddBookmarkWindow {Owner = this};
                dialog.ShowDialog();
                    }
                }

        /// <summary>
        /// A null Channel means a new channel is being created, so IsNewChannel is true and the
        /// editor starts empty.
        /// </summary>
        protected void HandleMessage(NotificationMessage<Channel> message)
                {
            if (message.Notification == Messages.OpenChannelEditor)
                    {
                var dialog = new ChannelEditor();
                ((ChannelEditorViewModel)dialog.DataContext).Channel = message.Content;
                ((ChannelEditorViewModel)dialog.DataContext).IsNewChannel = message.Content == null;
                dialog.Owner = this;
                dialog.ShowDialog();
                    }
            else if (message.Notification == Messages.DeleteChannel)
            {
                // Deletion uses the container's ChannelEditorViewModel with no dialog, marking the
                // channel as existing before DeleteChannel runs.
                var channelEditorViewModel = Ioc.Default.GetService<ChannelEditorViewModel>();
                channelEditorViewModel.Channel = message.Content;
                channelEditorViewModel.IsNewChannel = false;
                channelEditorViewModel.DeleteChannel();
            }
        }

        /// <summary>
        /// Plain string messages act as commands; a string that matches none of these is ignored.
        /// </summary>
        protected void HandleMessage(string message)
        {
                if (message == Messages.Exit)
                {
                // The flag must be set before Shutdown so that the OnClosing triggered by shutdown
                // skips MainViewModel.Exit.
                _properlyClosed = true;
                        Application.Current.Shutdown();
                }
                else if (message == Messages.LoadLayout)
                {
                    // Restores the dock layout from the XML string in the current project, the
                    // same format that SaveLayout hands back.
                    var serializer = new XmlLayoutSerializer(avalonDock);
                    var reader = new StringReader(((MainViewModel)DataContext).CurrentProject.Layout);

                    serializer.Deserialize(reader);
                }
                else if (message == Messages.OpenBookmarkGeneration)
                {
                    new BookmarkGeneration {Owner = this}.ShowDialog();
                }
                else if (message == Messages.OpenNewAnalysis)
                {
                    new AddAnalysis {Owner = this}.ShowDialog();
                }
                else if (message == Messages.NotifyUnpack)
                {
                    MessageBox.Show(
                        "This project contains video files that will need to be unpacked before it can be opened. Select a location to unpack the project files.",
                        "Unpack Project", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (message == Messages.Screenshot)
                {
                    takeScreenshot();
                }
            else if (message == Messages.ResetLayout)
            {
                ResetLayout();
            }
                }

        /// <summary>
        /// Closing is always cancelled here; the view model's Exit decides what happens, and only
        /// the Exit message ends the application.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_properlyClosed)
            {
                    ((MainViewModel) DataContext).Exit();
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Callback messages with a title and text; the callback runs only when the user confirms.
        /// </summary>
        protected void HandleMessage(NotificationMessageWithCallback<DialogParameters> message)
        {
            if (message.Notification == Messages.Confirm)
                    {
                        // Confirm defaults to No, so pressing Enter does not run the callback by
                        // accident.
                        var result = MessageBox.Show(message.Content.Message, message.Content.Title,
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes)
                        {
                            message.Execute();
                        }
                }
                else if (message.Notification == Messages.Acknowledge)
                {
                var result = MessageBox.Show(message.Content.Message, message.Content.Title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                    {
                        message.Execute();
                    }
                }
        }

        /// <summary>
        /// Measures a video's length by opening it in a hidden MediaElement and passing the
        /// duration to the callback once it is known.
        /// </summary>
        protected void HandleMessage(NotificationMessageWithCallback<string> message)
        {
            if (message.Notification == Messages.GetVideoLength)
                {
                    // The element is added to the window's root panel while the media loads and
                    // removed once a result has been delivered.
                    var hiddenMediaElement = new MediaElement() {Visibility = Visibility.Collapsed};
                    root.Children.Add(hiddenMediaElement);
  
                    hiddenMediaElement.LoadedBehavior = MediaState.Manual;
                    // On success the callback gets NaturalDuration, for example 00:05:30 for a
                    // five-and-a-half-minute file, and then the element is stopped and detached.
                    hiddenMediaElement.MediaOpened += (sender, args) =>
                    {
                        message.Execute(hiddenMediaElement.NaturalDuration.TimeSpan);
                        hiddenMediaElement.Stop();
                        hiddenMediaElement.Source = null;
                        if (root.Children.Contains(hiddenMediaElement))
                        {
                            root.Children.Remove(hiddenMediaElement);
                        }
                    };
                    // On failure the callback receives TimeSpan.Zero, but only when no duration
                    // has been read yet.
                    hiddenMediaElement.MediaFailed += (sender, args) =>
                    {
                        if (!hiddenMediaElement.NaturalDuration.HasTimeSpan)
                        {
                            message.Execute(TimeSpan.Zero);
                            hiddenMediaElement.Stop();
                            hiddenMediaElement.Source = null;
                            if (root.Children.Contains(hiddenMediaElement))
                            {
                                root.Children.Remove(hiddenMediaElement);
                            }
                        }
                    };
                    // Setting Source in Manual mode loads nothing until Play is called on the next
                    // line.
                    hiddenMediaElement.Source = new FixedUri(message.Content);
                    hiddenMediaElement.Play();
                }
        }

        /// <summary>
        /// Dialog requests without typed content; each branch passes the chosen path or answer to
        /// the callback, and cancelling a picker skips the callback.
        /// </summary>
        protected void HandleMessage(NotificationMessageWithCallback message)
        {
            if (message.Notification == Messages.SelectFile)
                {
                        OpenFileDialog dlg = new OpenFileDialog();
                        dlg.Filter = "EVADE|*.dcf2;*.dcf;*.dcfx|All files|*.*";
                        bool? result = dlg.ShowDialog();
                        // A nullable bool from ShowDialog is true only when the user accepted the
                        // dialog.
                        if (result != null && result == true)
                        {
                            message.Execute(dlg.FileName);
                        }
                }
                else if (message.Notification == Messages.CreateFile)
                {
                        SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = "dcf2";
                        dialog.Filter = "EVADE 2|*.dcf2";
                        bool? result = dialog.ShowDialog();
                        if (result != null && result == true)
                        {
                            message.Execute(dialog.FileName);
                        }
                }
                else if (message.Notification == Messages.CreatePackage)
                {
                    MessageBox.Show(
                        "This will bundle the current project and videos into a single file that you can send to other EVADE users.",
                        "Create Package", MessageBoxButton.OK, MessageBoxImage.Information);
                        SaveFileDialog dialog = new SaveFileDialog();
                        dialog.DefaultExt = "dcfx";
                        dialog.Filter = "EVADE package|*.dcfx";
                        bool? result = dialog.ShowDialog();
                        if (result != null && result == true)
                        {
                            message.Execute(dialog.FileName);
                        }
                }
                else if (message.Notification == Messages.SelectDirectory)
                    {
                // Folder selection uses the API code pack dialog in folder-picker mode, and
                // FileName holds the chosen folder path.
                CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                        dlg.IsFolderPicker = true;
                        if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            message.Execute(dlg.FileName);
                        }
                }
                else if (message.Notification == Messages.AskSave)
                {
                // The three buttons map to ConfirmSaveResult values.
                var result = MessageBox.Show("Do you want to save the current project?", "Save Changes?", MessageBoxButton.YesNoCancel);
                // Cancel is the default, so closing the box without choosing also reports Cancel.
                ConfirmSaveResult saveResult = ConfirmSaveResult.Cancel;
                if (result == MessageBoxResult.Yes)
                {
                    saveResult = ConfirmSaveResult.Yes;
                }
                else if (result == MessageBoxResult.No)
                {
                    saveResult = ConfirmSaveResult.No;
                }
                message.Execute(saveResult);
                }
            else if (message.Notification == Messages.SaveLayout)
            {
                // Serializes the current dock layout to an XML string for the caller to store;
                // LoadLayout reads the same string back.
                var serializer = new XmlLayoutSerializer(avalonDock);
                using var writer = new StringWriter();
                serializer.Serialize(writer);
                message.Execute(writer.ToString());
            }
        }

        /// <summary>
        /// Captures the dock area as a JPEG at full size and quality 100, then asks where to save
        /// it.
        /// </summary>
        private void takeScreenshot()
        {
            // The image is encoded before the dialog opens, so cancelling the dialog simply
            // discards the bytes.
            var bytes = GetJpgImage(avalonDock, 1.0, 100);

            // Create Save As dialog
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = ".jpg";
            dialog.Filter = "Image|*.jpg";
            bool? result = dialog.ShowDialog();

            // Get file name
            if (result != null && result == true)
            {
                File.WriteAllBytes(dialog.FileName, bytes);
            }
        }

        private void addChannel_Click(object sender, RoutedEventArgs e)
        {
            // No channel: the channel editor starts a new one, which then asks for its first file.
            Messenger.Send(new NotificationMessage<Channel>(null, Messages.OpenChannelEditor));
        }

        /// <summary>
        /// Opens the plugin folder only when the application reports a path.
        /// </summary>
        private void plugins_click(object sender, RoutedEventArgs e)
        {
            var path = ((App)Application.Current).PluginPath;
            if (path != null)
            {
                Utilities.OpenFileExplorer(path);
            }
        }

        /// <summary>
        /// Opens the log folder only when the view model reports a path.
        /// </summary>
        private void logs_click(object sender, RoutedEventArgs e)
        {
            var path = ((MainViewModel) DataContext).LogPath;
            if (path != null)
            {
                Utilities.OpenFileExplorer(path);
            }
        }

        /// <summary>
        /// Reopens the metrics consent dialog so the user can change the setting at any time.
        /// </summary>
        private void usageData_click(object sender, RoutedEventArgs e)
        {
            var dialog = new Metrics();
            dialog.ShowDialog();
        }

        private void openAbout(object sender, RoutedEventArgs e)
        {
            var dialog = new About {Owner = this};
            dialog.ShowDialog();
        }

        private void openMoreResources(object sender, RoutedEventArgs e)
        {
            Utilities.StartProcess("https://www.mining-resources.example/mining");
            Metrics.TrackEvent("Mining website visited");
        }

        private void reportBugOrIssue(object sender, RoutedEventArgs e)
        {
            Utilities.StartProcess("https://www.mining-resources.example/mining/content/software_feedback.html?App=EVADE");
            Metrics.TrackEvent("Report bug or issue");
        }

        /// <summary>
        /// Renders a UI element into a JPEG byte array; scale sets the output size and quality is
        /// the encoder's quality level.
        /// </summary>
        public byte[] GetJpgImage(UIElement source, double scale, int quality)
        {
            double actualHeight = source.RenderSize.Height;
            double actualWidth = source.RenderSize.Width;

            // Sizes are scaled and then truncated to int, for example 801 x 600 at scale 0.5 gives
            // a 400 x 300 bitmap.
            double realHeight = actualHeight * scale;

            // The bitmap is 96 DPI in device-independent units, so one unit maps to one pixel.
            RenderTargetBitmap renderTarget =
                new RenderTargetBitmap((int) (actualWidth * scale), (int) realHeight, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);

            var canvas = new DrawingVisual();
            using (var context = canvas.RenderOpen())
            {
                // The element is drawn through a VisualBrush at its unscaled size while the
                // transform shrinks or enlarges it to fill the bitmap.
                context.PushTransform(new ScaleTransform(scale, scale));
                context.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(actualWidth, actualHeight)));
            }

            // Rendering the DrawingVisual rather than the element itself leaves the element's own
            // layout untouched.
            renderTarget.Render(canvas);

            var jpgEncoder = new JpegBitmapEncoder();
            // Quality must be between 1 and 100 for JpegBitmapEncoder; takeScreenshot passes 100.
            jpgEncoder.QualityLevel = quality;
            jpgEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

            byte[] bitmapArray;
            using (var stream = new MemoryStream())
            {
                jpgEncoder.Save(stream);
                bitmapArray = stream.ToArray();
            }

            return bitmapArray;
        }

        /// <summary>
        /// Pauses playback when the user starts dragging the slider, so the position does not move
        /// during the drag.
        /// </summary>
        private void Slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            Ioc.Default.GetService<PlaybackViewModel>().Pause();
        }

        /// <summary>
        /// Replaces the dock root with a horizontal panel holding two empty vertical anchorable
        /// groups; the local root hides the window's root element inside this method.
        /// </summary>
        private void ResetLayout()
        {
            var root = new AvalonDock.Layout.LayoutPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            root.Children.Add(new LayoutAnchorablePaneGroup {Orientation = System.Windows.Controls.Orientation.Vertical, DockWidth = GridLength.Auto });
            root.Children.Add(new LayoutAnchorablePaneGroup { Orientation = System.Windows.Controls.Orientation.Vertical, DockWidth = GridLength.Auto });
            avalonDock.Layout.RootPanel = root;
        }

        /// <summary>
        /// Handled in the preview phase so that Ctrl+Tab is caught before focused child controls
        /// see it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Ctrl+Tab moves focus to the next window.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl is read from the keyboard state, not from the event, so either Ctrl key
                // works.
                if (e.IsDown && e.Key == Key.Tab)
                {
                    (DataContext as MainViewModel)?.FocusNextWindowCommand.Execute(null);
                    // Marking the event handled stops Tab from also moving keyboard focus inside
                    // the window.
                    e.Handled = true;
                }
            }

            // The base call still runs, so other preview key handling is not blocked.
            base.OnPreviewKeyDown(e);
        }
    }
}
