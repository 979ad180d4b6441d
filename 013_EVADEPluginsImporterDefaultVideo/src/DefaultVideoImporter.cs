/*
 * Supplies a video importer, exported through MEF as IVideoImporter, whose WPF view lets the user
 * pick a file; GetVideoFilePath reads that view's text box and returns the path only once it
 * passes the checks below.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;

namespace EVADE.Plugins.Importer.DefaultVideo
{
    [Export(typeof(IVideoImporter))]
    public class DefaultVideoImporter : IVideoImporter
    {
        private DefaultVideoView _view;

        public FrameworkElement View
        {
            get
            {
                return _view;
            }
        }

        public string ImporterName
        {
            get { return "Default"; }
        }

        public DefaultVideoImporter()
        {
            _view = new DefaultVideoView(this);
        }

        public string GetVideoFilePath()
        {
            string filepath = _view.txtFileName.Text;
            // A null or empty path, or a path to a missing file, raises ImportException with a
            // message for the user instead of returning.
            if (string.IsNullOrEmpty(filepath))
            {
                throw new ImportException("Please select a video file to add");
            }

            if (!File.Exists(filepath))
            {
                throw new ImportException("The selected file does not exist");
            }

            return filepath;
        }
    }
}
