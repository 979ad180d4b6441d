/*
 * A plain data holder that pairs a video file name with its duration.
 */
using System;

namespace EVADE.Messaging
{
    public class VideoFileDetails
    {
        public string FileName { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
