/*
 * Imports a longitudinal series, in dB, from the first sheet of the Excel workbook whose path the
 * user chose in Edge4UI. The constructor builds the view and passes itself to it, so the view
 * holds a reference back to this importer. ImportData reads the path from the view and skips rows
 * until one starts with a timestamp header. It turns each later row into a point: seconds since
 * the first data row against the second cell's value. A missing file or a sheet with no data rows
 * raises ImportException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.ComponentModel.Composition;
using System.Windows;

namespace EVADE.Plugins.Importer.Edge4
{
    [Export(typeof(IDataImporter))]
    public class Edge4Importer : IDataImporter
	{
        List<DataType> _dataTypes;
        Edge4UI _view;
        public Edge4Importer()
        {
            _view = new Edge4UI(this);
            _dataTypes = new List<DataType>();
            _dataTypes.Add(DataType.Longitudinal);
        }
        public IEnumerable<DataType> DataTypes
        {
            get { return _dataTypes; }
        }

        public string ImporterName
        {
            get { return "3M Edge 4"; }
        }

        public FrameworkElement View
        {
            get { return this._view; }
        }

        public LogFileDetails ImportData()
        {
            LogFileDetails details = new LogFileDetails();
            details.Data = new List<DataPoint>();
            string filename = "";
            // Dispatcher.Invoke runs the read on the UI thread that owns the text box and blocks
            // until it returns, so filename is set before the next line.
            Application.Current.Dispatcher.Invoke(() => { filename = _view.fileName.Text; });
            details.Name = Path.GetFileName(filename);
            details.Units = "dB";
            if (!File.Exists(filename))
            {
                throw new ImportException("Could not find file " + filename);
            }
            using (var file = File.OpenRead(filename))
            {


                IWorkbook workbook;
                // The factory reads both formats the file dialog offers, .xls and .xlsx.
                workbook = WorkbookFactory.Create(file);

                ISheet sheet = workbook.GetSheetAt(0);

                // -1 marks that no header has been seen yet; every row before the header is
                // ignored.
                int headerRow = -1;
                DateTime startTime = DateTime.MinValue;
                for(int i=0; i<=sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                        continue;
                    if(headerRow == -1)
                    {
                        ICell firstCell = row.Cells.FirstOrDefault();
                        // The match ignores case, so "TimeStamp" also counts; the header row
                        // itself yields no point.
                        if(firstCell != null && firstCell.StringCellValue.ToLower() == "timestamp")
                        {
                            headerRow = i;
                            continue;
                        }
                    }

                    if (headerRow != -1)
                    {
                        DataPoint dp = new DataPoint();
                        DateTime time = row.Cells[0].DateCellValue;
                        // The first data row sets the zero time: rows stamped 10:00:00 and
                        // 10:00:02.5 give X = 0 and X = 2.5.
                        if (startTime == DateTime.MinValue)
                            startTime = time;
                        dp.X = (time - startTime).TotalSeconds;
                        dp.Y = row.Cells[1].NumericCellValue;
                        details.Data.Add(dp);
                    }
                }
                if (!details.Data.Any())
                    throw new ImportException("The file does not contain any data.");
                // Duration is the largest X.
                details.Duration = TimeSpan.FromSeconds(details.Data.Max(m => m.X));
                return details;
            }
        }
    }
}
