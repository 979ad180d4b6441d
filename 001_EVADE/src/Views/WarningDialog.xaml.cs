/*
 * Shows a warning text with a "don't show again" checkbox. Suppression is remembered per message
 * id as an empty file, named by the Guid, in the user's domain isolated storage. The constructor
 * sets Ignored from whether that file exists, leaving the caller to decide whether to show the
 * dialog. Any storage error reads as not ignored or is silently dropped.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Views;

/// <summary>
///     Interaction logic for WarningDialog.xaml
/// </summary>
public partial class WarningDialog : Window
{
    public string Message { get; set; }

    public Guid MessageId { get; set; }

    public bool Ignored { get; set; }

    public WarningDialog(string message, Guid messageId)
    {
        InitializeComponent();
        Message = message;
        MessageId = messageId;
        text.Text = Message;
        Ignored = IsMessageIgnored();
    }

    private bool IsMessageIgnored()
    {
        try
        {
            using var appStore = IsolatedStorageFile.GetUserStoreForDomain();
            return appStore.FileExists(MessageId.ToString());
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void IgnoreMessage()
    {
        try
        {
            using var appStore = IsolatedStorageFile.GetUserStoreForDomain();
            // CreateFile returns an open stream; it is disposed at once because only the file's
            // existence matters.
            appStore.CreateFile(MessageId.ToString()).Dispose();
            // don't care if this was created, just need to create it
        }
        catch (Exception)
        {
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // A null IsChecked counts as unticked, so the message is recorded as ignored only when the
        // box is definitely ticked.
        if (checkbox.IsChecked.GetValueOrDefault()) IgnoreMessage();
        Close();
    }
}
