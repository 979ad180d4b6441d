namespace EVADE.Model
{
    /// <summary>
    /// A channel of video files.
    /// </summary>
    public class VideoChannel : Channel
    {
        private bool _isAudioOn = true;

        public bool IsAudioOn
        {
            get => _isAudioOn;
            set => SetEdited(ref _isAudioOn, value);
        }
    }
}
