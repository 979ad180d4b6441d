/*
 * Importer plugin contract: ImportData returns a whole LogFileDetails, and DataTypes declares
 * which DataType kinds the importer can produce.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace EVADE.Plugins
{
    public interface IDataImporter
    {
        LogFileDetails ImportData();
        FrameworkElement View { get; }
        String ImporterName { get; }
        IEnumerable<DataType> DataTypes { get; }
    }
}
