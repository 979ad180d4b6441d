namespace EVADE.Messaging
{
    /// <summary>
    /// Caption and text of a message box that a view model asks the main window to show.
    /// </summary>
    public class DialogParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
