/*
 * Offers the meter view to the host as an illuminance importer found through MEF. The host shows
 * View, reads the name and data types, then calls ImportData to collect what the view last
 * imported.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;

namespace EVADE.Plugins.T10.T10Importer
{
    [Export(typeof(IDataImporter))]
    public class T10Importer : IDataImporter
    {
        private T10View _view = new T10View();
        private List<DataType> _dataTypes = new List<DataType> { DataType.Illuminance };

        public LogFileDetails ImportData()
        {
            // Null until the view's import succeeds, and null again after an import that fails.
            return _view.lxFileDetails;
        }
        public FrameworkElement View
        {
            get
            {
                return _view;
            }
        }

        public string ImporterName
        {
            get
            {
                return "T10 Illuminance";
            }
        }


        public IEnumerable<DataType> DataTypes
        {
            get
            {
                return _dataTypes;
            }
        }

    }
}
