/*
 * Video importer plugin contract, which supplies a WPF view, a display name and a video file path.
 */
using System;
using System.Windows;

namespace EVADE.Plugins
{
    public interface IVideoImporter
    {
        FrameworkElement View { get; }
        String ImporterName { get; }
        String GetVideoFilePath(); 
    }
}
