/*
 * Drives a serial illuminance meter and turns its readings into data the host can import. Connect
 * opens the selected port and sends its opening requests. Start then polls the meter on a
 * background task about every half second, checks each reply's checksum and decodes it. Each
 * reading goes to the on-screen box, the grid, the chart and a '#'-headed CSV in savePath. Import
 * reads such a CSV back into lxFileDetails, which the importer class hands to the host.
 * ButtonVisibility gates the controls so these steps run in that order, and every control update
 * from the worker goes through the Dispatcher.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;

namespace EVADE.Plugins.T10.T10Importer
{
    public partial class T10View : UserControl
    {
        /// <summary>
        /// Line settings are fixed here; only the port name is chosen at run time, in the Connect
        /// handler.
        /// </summary>
        public System.IO.Ports.SerialPort tTenPort = new System.IO.Ports.SerialPort { BaudRate = 9600, DataBits = 7, Parity = System.IO.Ports.Parity.Even, StopBits = System.IO.Ports.StopBits.One };
        /// <summary>
        /// Set by Start and cleared by Stop or by a short reply. The polling loop checks it once
        /// per pass, so it stops after the current pass ends.
        /// </summary>
        public bool isLogging;
        /// <summary>
        /// Folder for both the CSV logs and the saved plot images. It starts as My Documents and is
        /// changed only through the folder dialog.
        /// </summary>
        public string savePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        public System.Windows.Forms.DataVisualization.Charting.Chart lxChart;
        /// <summary>
        /// Filled only by ImportButton_Click; the importer returns this field as it stands.
        /// </summary>
        public LogFileDetails lxFileDetails;

        public T10View()
        {
            InitializeComponent();
            lxChart = LxChart;
            // The chart area and the single series are created once here, and the logging and
            // plot-export code look them up by these names.
            lxChart.ChartAreas.Add("chartAreaLx");
            lxChart.Series.Add("seriesLx");
            ButtonVisibility(1);
        }

        /// <summary>
        /// Opens the port named in the combo box and sends the opening requests, 500 ms apart, on
        /// the UI thread. On success it moves the buttons to the connected-idle state. On any
        /// exception it closes the port and leaves the buttons where they were, so the user can
        /// pick another port and try again.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the combo box's text, so a port typed in by hand works as well as one
                // picked from the list.
                tTenPort.PortName = COMPortsBox.Text;
                tTenPort.Open();
                tTenPort.DiscardInBuffer();
                tTenPort.DiscardOutBuffer();
                string sendString;
                // The request strings are sent exactly as written; the last two are the same
                // request the logging loop sends on each pass.
                sendString = "\x0002" + "0" + "0" + "5" + "4" + "1" + "   " + "\x0003" + "1" + "3" + "\r" + "\n";
                tTenPort.Write(sendString);
                System.Threading.Thread.Sleep(500);
                sendString = "\x0002" + "0" + "0" + "1" + "0" + "0" + "2" + "0" + "0" + "\x0003" + "0" + "0" + "\r" + "\n";
                tTenPort.Write(sendString);
                System.Threading.Thread.Sleep(500);
                sendString = "\x0002" + "0" + "0" + "1" + "0" + "0" + "2" + "0" + "0" + "\x0003" + "0" + "0" + "\r" + "\n";
                tTenPort.Write(sendString);
                System.Threading.Thread.Sleep(500);
                // Replies to the opening requests are dropped here, so the first logging read
                // doesn't start with them.
                tTenPort.DiscardInBuffer();
                tTenPort.DiscardOutBuffer();
                ButtonVisibility(2);
                Dispatcher.Invoke(() =>
                {
                    StatusText.Text = "T10 Connected.";
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
            catch
            {
                tTenPort.Close();
                Dispatcher.Invoke(() =>
                {
                    StatusText.Text = "Can't Connect. Check if proper port is selected.";
                }, System.Windows.Threading.DispatcherPriority.Background);
            }

        }


        /// <summary>
        /// Replaces the combo box list with the ports the system reports now. It is only usable
        /// before connecting.
        /// </summary>
        private void Rescan_Button_Click(object sender, RoutedEventArgs e)
        {
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            COMPortsBox.Items.Clear();
            for (int i = 0; i < ports.Length; i++)
            {
                COMPortsBox.Items.Add(ports[i]);
            }
        }


        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            isLogging = false;
            // Gives the worker time to see the cleared flag; the loop itself ends only after its
            // current Sleep and read.
            System.Threading.Thread.Sleep(500);
            ButtonVisibility(2);

        }

        /// <summary>
        /// Creates the log file, writes its header and then polls the meter until isLogging goes
        /// false. The await hands control back to the UI thread while the loop runs on the thread
        /// pool. The using block keeps the writer alive until the task completes.
        /// </summary>
        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // The file name carries the start time, e.g. T10_2024-3-05_14-07-09.csv. The month has
            // no leading zero; the day and the time fields do.
            using (var lxFile = System.IO.File.CreateText(Path.Combine(savePath, "T10_" + DateTime.Now.ToString("yyyy-M-dd_HH-mm-ss") + ".csv")))
            {

                // With AutoFlush on, each row reaches disk as it is written, so a log cut short
                // still keeps every row written before the stop.
                lxFile.AutoFlush = true;

                // Every header line starts with '#', which ImportButton_Click skips before reading
                // data rows.
                lxFile.WriteLine("#OVERVIEW");
                lxFile.WriteLine("#Illuminance data recorded with a Konica Minolta T10MA");
                lxFile.WriteLine("#Formatted to be compatible with Evade 2.0: https://toolkit.example/coversheet.html");
                lxFile.WriteLine("#Logged on: " + DateTime.Now);
                lxFile.WriteLine("#Time Format: hh:mm:ss.fff (hours:minutes:seconds.milliseconds)");
                lxFile.WriteLine("#Data Format: lx (lumens/m^2)");
                lxFile.WriteLine("#");
                lxFile.WriteLine("#Time (hh:mm:ss.fff), lx");

                // The buttons switch to the logging state before the flag is set, so Start can't
                // be pressed twice for one run.
                System.Threading.Thread.Sleep(500);
                ButtonVisibility(3);
                tTenPort.DiscardInBuffer();
                tTenPort.DiscardOutBuffer();
                TimeSpan timeReadSpan;
                TimeSpan.TryParse((DateTime.Now).ToString("HH:mm:ss") + "." + DateTime.Now.ToString("fff"), out timeReadSpan);
                // Start time in whole milliseconds. Each pass subtracts it to get the elapsed time
                // shown in the grid and used on the chart.
                double timeRelInit = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                isLogging = true;
                DataGridViewLx.Items.Clear();
                lxChart.Series["seriesLx"].Points.Clear();
                await Task.Run(() =>
                {
                    while (true == isLogging)
                    {

                        //Ask for data:
                        string sendString;
                        sendString = "\x0002" + "0" + "0" + "1" + "0" + "0" + "2" + "0" + "0" + "\x0003" + "0" + "0" + "\r" + "\n";

                        // The wall-clock time is taken before the request goes out. The CSV row
                        // carries this time of day, while the screen shows the relative time.
                        string timeRead = (DateTime.Now).ToString("HH:mm:ss") + "." + DateTime.Now.ToString("fff");
                        TimeSpan.TryParse(timeRead, out timeReadSpan);
                        // Both operands are long, so the division truncates to whole milliseconds.
                        // For example, 1500 ms after start this gives 1500, and the chart x value
                        // becomes 1.5.
                        double timeRel = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - timeRelInit;

                        tTenPort.Write(sendString);
                        // The reply is whatever has arrived after a fixed 500 ms wait, with no
                        // framing read, so the length test below decides whether it is usable.
                        System.Threading.Thread.Sleep(500);
                        string result = tTenPort.ReadExisting();
                        // A slow or partial reply, shorter than the 30 characters read below, ends
                        // logging as Stop does.
                        if (result.Length < 30)
                        {
                            isLogging = false;
                            Dispatcher.Invoke(() =>
                            {
                                StatusText.Text = "Incomplete reply from T10. Logging stopped.";
                                ButtonVisibility(2);
                            }, System.Windows.Threading.DispatcherPriority.Background);
                            break;
                        }


                        // Fixed offsets into the reply: 18 characters of data start at index 9,
                        // and the two-character checksum sits at index 28.
                        string data = result.Substring(9, 18);
                        string checkSum = result.Substring(28, 2);
                        // The checksum is recomputed over the same reply and compared as two
                        // uppercase hex characters.
                        string checkBCC = FindBCC(result);
                        string lxData;
                        double numData;
                        if (checkSum == checkBCC)
                        {
                            // Data characters 1 to 4 give the mantissa and character 5 gives the
                            // exponent, offset by 4. For example, "1234" with "3" gives 1234 ×
                            // 10^(3−4) = 123.4 lx.
                            numData = double.Parse(data.Substring(1, 4)) * Math.Pow(10, (double.Parse(data.Substring(5, 1)) - 4));
                            lxData = numData.ToString();
                            StatusCheck(result);
                        }
                        else
                        {
                            // A failed checksum is still logged, as -1 in the box, grid, file and
                            // chart, so there is no gap in time.
                            lxData = "-1";
                            numData = -1;
                            Dispatcher.Invoke(() =>
                            {
                                StatusText.Text = "BCC check failed. Bad data received from T10.";
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                        // Invoke is synchronous, so the worker waits until this row is shown and
                        // written before it sends the next request.
                        Dispatcher.Invoke(() =>
                        {
                            LxBox.Text = lxData + " lx";
                            TimeBox.Text = timeRead + ", " + timeRel.ToString() + "ms elapsed";
                            // Inserting at index 0 keeps the newest reading at the top of the
                            // grid.
                            DataGridViewLx.Items.Insert(0, new LxRow(timeRel.ToString(), lxData));
                            // The invariant culture writes a '.' decimal point, which is the
                            // format ImportButton_Click parses back. The screen and grid use the
                            // current culture.
                            lxFile.WriteLine(timeRead + "," + numData.ToString(CultureInfo.InvariantCulture));
                            try
                            {
                                // The chart x axis is in seconds. Any exception from the chart is
                                // swallowed, so a plotting failure still keeps the file row and
                                // the grid row.
                                lxChart.Series["seriesLx"].Points.AddXY((timeRel / 1000), numData);
                            }
                            catch
                            {
                            }
                        }, System.Windows.Threading.DispatcherPriority.Background);

                    }
                    // The loop exits when Stop clears isLogging or a reply is too short; the file is
                    // closed here and disposed again by the enclosing using, which is harmless for a
                    // StreamWriter.
                    lxFile.Close();
                });
            }
        }

        /// <summary>
        /// One grid row, holding the elapsed milliseconds and the reading as text.
        /// </summary>
        public class LxRow
        {
            public string time { get; set; }
            public string lx { get; set; }
            public LxRow(string timeIn, string lxIn)
            {
                time = timeIn;
                lx = lxIn;
            }
        }

        private void COMPortsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Sets one of three control layouts: 1 before connecting, 2 when connected and idle, and
        /// any other value for logging. Only the layout for 1 enables Rescan, the port list and
        /// Connect. Once connected, the code shown never returns to that layout.
        /// </summary>
        private void ButtonVisibility(int btnStatus)
        {
            //(1) launch config
            if (1 == btnStatus)
            {
                StartButton.IsEnabled = false;
                StartButton.Opacity = 0.3;
                StopButton.IsEnabled = false;
                StopButton.Opacity = 0.3;
                ConnectButton.IsEnabled = true;
                ConnectButton.Opacity = 1;
                RescanButton.IsEnabled = true;
                RescanButton.Opacity = 1;
                COMPortsBox.IsEnabled = true;
                COMPortsBox.Opacity = 1;

            }

            //(2) idle; port open
            else if (2 == btnStatus)
            {
                StartButton.IsEnabled = true;
                StartButton.Opacity = 1;
                StopButton.IsEnabled = false;
                StopButton.Opacity = 0.3;
                ConnectButton.IsEnabled = false;
                ConnectButton.Opacity = 0.3;
                RescanButton.IsEnabled = false;
                RescanButton.Opacity = 0.3;
                COMPortsBox.IsEnabled = false;
                COMPortsBox.Opacity = 0.3;
            }

            //(3) logging
            else
            {
                StartButton.IsEnabled = false;
                StartButton.Opacity = 0.3;
                StopButton.IsEnabled = true;
                StopButton.Opacity = 1;
                ConnectButton.IsEnabled = false;
                ConnectButton.Opacity = 0.3;
                RescanButton.IsEnabled = false;
                RescanButton.Opacity = 0.3;
                COMPortsBox.IsEnabled = false;
                COMPortsBox.Opacity = 0.3;
            }

        }

        /// <summary>
        /// Computes the checksum as the XOR of reply characters 3 to 27, which stops just before
        /// the checksum at index 28. The result is formatted as two uppercase hex digits.
        /// </summary>
        private string FindBCC(string inData)
        {
            // This needs at least 28 characters, which the 30-character check in the loop ensures.
            string bccString = inData.Substring(3, 25);
            byte byteBCC = 0x00;
            char[] chars = bccString.ToCharArray();
            byte[] bytes = new byte[chars.Length];
            for (int i = 0; i < chars.Length; i++)
            {
                bytes[i] = Convert.ToByte(chars[i]);
            }
            foreach (byte element in bytes)
            {
                byteBCC ^= element;
            }
            string checkBCC;
            checkBCC = String.Format("{0:X}", byteBCC);
            // A single-digit result is padded, e.g. XOR 0x0A formats as "A" and becomes "0A", to
            // match the two-character field.
            if (checkBCC.Length == 1)
            {
                checkBCC = "0" + checkBCC;
            }
            return checkBCC;
        }


        /// <summary>
        /// Whatever folder is picked applies to logs started afterwards and to plot images; a log
        /// already open keeps its path.
        /// </summary>
        private void ChangeSavePath_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.FolderBrowserDialog pathToSaveDialog = new System.Windows.Forms.FolderBrowserDialog();
            pathToSaveDialog.ShowDialog();

            // If the selection isn't an existing directory, the path falls back to My Documents
            // rather than keeping the previous choice.
            if (Directory.Exists(pathToSaveDialog.SelectedPath))
            {
                savePath = pathToSaveDialog.SelectedPath;
                Dispatcher.Invoke(() =>
                {
                    StatusText.Text = "Path changed to " + savePath;
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                savePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                Dispatcher.Invoke(() =>
                {
                    StatusText.Text = "Failed to set path. Reverting to default of " + savePath;
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void ExportPlot_Click(object sender, RoutedEventArgs e)
        {
            PlotPop.IsOpen = true;
        }

        /// <summary>
        /// Renders the chart at the width and height typed in the popup, saves it as a PNG in
        /// savePath and then puts back the 580×300 on-screen size. Non-numeric input throws in
        /// Convert, which shows the message box instead.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lxChart.Width = Convert.ToInt32(HBox.Text);
                lxChart.Height = Convert.ToInt32(VBox.Text);
                lxChart.SaveImage(savePath + "/t10_plot_" + DateTime.Now.ToString("yyyyMdd_HH_mm_ss") + ".png", System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
                lxChart.Width = 580;
                lxChart.Height = 300;
                PlotPop.IsOpen = false;
            }
            catch
            {
                System.Windows.MessageBox.Show("Failed to save plot. Please make certain numeric values are entered for horizonal and vertical resolutions.");
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            PlotPop.IsOpen = false;
        }

        /// <summary>
        /// Builds a status line from three single characters of the reply. This runs only when the
        /// checksum matched. It is called from the logging worker, so the text is set through the
        /// Dispatcher.
        /// </summary>
        private void StatusCheck(string inDataStatus)
        {
            string statusCheck;
            string[] inDataArr = new string[3];
            try
            {
                inDataArr[0] = inDataStatus.Substring(5, 1);
                inDataArr[1] = inDataStatus.Substring(6, 1);
                inDataArr[2] = inDataStatus.Substring(8, 1);
                // Character 5 decides the hold state: 0, 2, 4 or 6 mean off, and any other
                // character means on.
                if (inDataArr[0] == "0" || inDataArr[0] == "2" || inDataArr[0] == "4" || inDataArr[0] == "6")
                {
                    statusCheck = "Hold Off";
                }
                else
                {
                    statusCheck = "Hold On";
                }

                // Character 6 adds an operating state. A character with no case adds nothing,
                // leaving only the hold and battery parts.
                switch (inDataArr[1])
                {
                    case " ":
                        statusCheck = statusCheck + ", Running Normally";
                        break;
                    case "1":
                        statusCheck = statusCheck + ", No Receptor Head Power";
                        break;
                    case "2":
                        statusCheck = statusCheck + ", EEPROM Error 1";
                        break;
                    case "3":
                        statusCheck = statusCheck + ", EEPROM Error 2";
                        break;
                    case "5":
                        statusCheck = statusCheck + ", Measurement Outside Range";
                        break;
                    case "7":
                        statusCheck = statusCheck + ", Running Normally";
                        break;
                }
                // Character 8 gives the battery state: 0 or 2 mean normal, and any other character
                // means low.
                if (inDataArr[2] == "0" || inDataArr[2] == "2")
                {
                    statusCheck = statusCheck + ", Normal Battery";
                }
                else
                {
                    statusCheck = statusCheck + ", Low Battery";
                }
            }
            catch (Exception)
            {
                statusCheck = "Unable to check T10 status. Try restarting T10 and reconnecting in software.";
            }

            Dispatcher.Invoke(() =>
            {
                StatusText.Text = statusCheck;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }



        /// <summary>
        /// Lets the user pick a CSV log and reads it on a background task into a new
        /// LogFileDetails. Times become seconds relative to the first data row, and the progress
        /// popup shows the read position. On any failure lxFileDetails ends up null.
        /// </summary>
        public async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog importFile = new System.Windows.Forms.OpenFileDialog();
            importFile.DefaultExt = ".csv";
            importFile.Filter = "Comma-Separated Values (.csv)|*.csv";

            importFile.ShowDialog();

            if (File.Exists(importFile.FileName) == true)
            {
                await Task.Run(() =>
                {
                    // A new object is assigned before reading, so a failed import leaves no data
                    // from an earlier one.
                    lxFileDetails = new LogFileDetails();
                    lxFileDetails.Name = importFile.FileName;
                    lxFileDetails.Data = new System.Collections.Generic.List<DataPoint>();
                    lxFileDetails.Units = "lx";
                    lxFileDetails.StartTime = new TimeSpan(0, 0, 0);
                    try
                    {
                        // The file stays open only inside this using block, and any exception in
                        // it reaches the catch below.
                        using (StreamReader readFile = new StreamReader(lxFileDetails.Name))
                        {
                            var streamT10 = readFile.BaseStream;
                            Dispatcher.Invoke(() =>
                            {
                                // The progress bar runs in bytes, from 0 up to the file length.
                                ProgBar.Maximum = streamT10.Length;
                                ImportProgress.IsOpen = true;
                            }, System.Windows.Threading.DispatcherPriority.Background);
                            // Header lines starting with '#' are skipped; an empty file or one
                            // that is all header throws here and ends in the catch.
                            string readLine = readFile.ReadLine();
                            while (readLine.StartsWith("#"))
                                readLine = readFile.ReadLine();

                            string[] columns = readLine.Split(',');
                            string timeString = columns[0];
                            TimeSpan firstTime = TimeSpan.Parse(timeString);
                            // The first row's hh:mm:ss.fff becomes seconds of the day, e.g.
                            // 01:02:03.456 gives 3600 + 120 + 3 + 0.456 = 3723.456. This value is
                            // the zero for every later row.
                            double timeRelInit = (Convert.ToDouble(timeString.Substring(0, 2)) * 60 * 60) + (Convert.ToDouble(timeString.Substring(3, 2)) * 60) + (Convert.ToDouble(timeString.Substring(6, 2))) + Convert.ToDouble("0." + timeString.Substring(9, 3), CultureInfo.InvariantCulture);

                            // The first row is always plotted at x = 0.
                            lxFileDetails.Data.Add(new DataPoint(0, Convert.ToDouble(columns[1], CultureInfo.InvariantCulture)));
                            double newX = 0;
                            double newY = 0;
                            while (!readFile.EndOfStream)
                            {
                                columns = readFile.ReadLine().Split(',');
                                // Each later row goes through the same conversion minus the first
                                // row's value. For example, 23:59:59.000 followed by 00:00:01.000
                                // gives 1 − 86399 = −86398, and the step below turns that into 2
                                // seconds.
                                newX = (Convert.ToDouble(columns[0].Substring(0, 2)) * 60 * 60) + (Convert.ToDouble(columns[0].Substring(3, 2)) * 60) + (Convert.ToDouble(columns[0].Substring(6, 2))) + Convert.ToDouble("0." + columns[0].Substring(9, 3), CultureInfo.InvariantCulture) - timeRelInit;
                                // A row past midnight belongs to the next day.
                                if (newX < 0)
                                    newX += 86400;
                                newY = Convert.ToDouble(columns[1], CultureInfo.InvariantCulture);
                                // Invoke waits for the UI thread, so this row's newX and newY are
                                // added before the next pass overwrites them.
                                Dispatcher.Invoke(() =>
                                {
                                    lxFileDetails.Data.Add(new DataPoint(newX, newY));
                                    ProgBar.Value = streamT10.Position;
                                }, System.Windows.Threading.DispatcherPriority.Background);
                            }

                            // After the loop, columns holds the last row read, or still the first
                            // row when the file has only one data row, which gives a zero
                            // duration.
                            timeString = columns[0];
                            TimeSpan lastTime = TimeSpan.Parse(timeString);
                            // Duration is last row minus first row as time-of-day values, plus a day
                            // for a log that crosses midnight.
                            lxFileDetails.Duration = lastTime.Subtract(firstTime);
                            if (lxFileDetails.Duration < TimeSpan.Zero)
                                lxFileDetails.Duration += TimeSpan.FromDays(1);

                            Dispatcher.Invoke(() =>
                            {
                                StatusText.Text = "Data is ready. Click OK to add to Project.";
                                ImportProgress.IsOpen = false;
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                    catch
                    {
                        // A failed read leaves nothing for the import window to add.
                        lxFileDetails = null;
                        Dispatcher.Invoke(() =>
                        {
                            StatusText.Text = "Unable to import .csv. Check data format";
                            ImportProgress.IsOpen = false;
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                });
            }
        }
    }
}
