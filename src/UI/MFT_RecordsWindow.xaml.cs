/*
 * Reads stored test records from a device over a serial port, then exports them as CSV lines and
 * an Excel workbook. At construction a JSON script is loaded; it gives the hex addresses of the
 * record count, model, firmware and language fields, plus the first record's address and the
 * record length. Opening the port reads the record count. Downloading then reads the header fields
 * and each record in turn through the shared PatCommunication instance, and the script object
 * decodes each record into a list for Excel and a CSV line. Every device read builds a ReadMsg
 * into snd and then calls SendAndReceive, after which the reply is read from rcv. Long operations
 * show a progress window on its own STA thread, which is launched before the work and closed after
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MFTSoftware.Json;
using Newtonsoft.Json;
using NLog;
using Microsoft.Win32;
using System.Threading;
using System.Windows;
using MFTSoftware.Communication;
using MFTSoftware.Documents;
using MFTSoftware.Formating;
using System.Text;
using System.Configuration;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Controls;
using MFTSoftware.Csv;

namespace MFTSoftware.UI
{
    /// <summary>
    /// Interaction logic for MFT_RecordsWindow.xaml
    /// </summary>
    public partial class MFT_RecordsWindow : Window
    {
        /// <summary>
        /// Ordinals run from 0 for LNGIDX_GB to 6 for LNGIDX_I, in declared order.
        /// </summary>
        public enum language
        {
            LNGIDX_GB,
            LNGIDX_D,
            LNGIDX_F,
            LNGIDX_E,
            LNGIDX_NL,
            LNGIDX_P,
            LNGIDX_I
        }
        private bool createJsonLogOfRecords = false;
        private string deviceSerial;
        private JsonCalibration jsonFileCal = new JsonCalibration();
        /// <summary>
        /// Deserialized script, reused as the decoder for every downloaded record.
        /// </summary>
        private MFT_JsonRecord jsonMFTFileRec;
        /// <summary>
        /// Address section of the script. Every read method dereferences it, so reads need a script
        /// that loaded.
        /// </summary>
        private MFT_JsonRecord.TestRecord mft_record;
        /// <summary>
        /// Rebuilt on each download and read by SaveExcel, so an export always holds the last
        /// download.
        /// </summary>
        private List<MFT_JsonRecord.MFT_RecordForExcel> listOfRecords;

        private ObservableCollection<Gui> guiList = new ObservableCollection<Gui>();
        /// <summary>
        /// AppSettings gives null for a missing key, so ToString throws here and the window cannot
        /// be constructed.
        /// </summary>
        private string template_Eng_Path = ConfigurationManager.AppSettings["Template_Eng_Path"].ToString();
        private string MFT_json_Record_script_Path = ConfigurationManager.AppSettings["MFT_Json_Record_script_Path"].ToString();
        private List<Structure> record_structure;
        private List<CsvOrder> csvorder;
        private List<ExcelOrder> excelorder;
        /// <summary>
        /// Read when the port opens; it sizes csvStrArray and bounds the download loop.
        /// </summary>
        private ushort numOfRecords;
        private static NLog.Logger loggerCsv = LogManager.GetLogger("Csv");
        private CsvLog log = new CsvLog();
        private string[] csvStrArray;
        private RecordForExcel[] recordsForExcel;
        private Measurement[] recordsForJson;
        private JsonRecordsLog jsonLog;
        private string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        private string[,] excelStrArray;
        private bool[,] excel_Red_Color_Flag;
        /// <summary>
        /// Created and shown on the progress thread; the UI thread reads it only after
        /// pbViewerShown is signaled.
        /// </summary>
        private ProgressBarWindow pbViewer;
        Thread newWindowThread;
        /// <summary>
        /// Auto-reset, so each WaitOne consumes one Set and each launch waits for its own window.
        /// </summary>
        private AutoResetEvent pbViewerShown = new AutoResetEvent(false);

        private uint model;
        private ushort fwVersion;
        private char fwSpecialVersion;
        private byte fwLanguage;
        /// <summary>
        /// Ports are listed before the script loads, so a failed load can turn Open back off after
        /// getPorts enabled it.
        /// </summary>
        public MFT_RecordsWindow()
        {
            InitializeComponent();
            getPorts();
            Load_MFT_Json(MFT_json_Record_script_Path);
        }
        /// <summary>
        /// An already open port is reused. On success the count is read at once, and a count of 0
        /// or above 1000 leaves Download off; for example, 1500 is shown as the count with Download
        /// disabled.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            bool result = PatCommunication.Instance.IsPortOpen();
            if (!result)
            {
                result = PatCommunication.Instance.openPort(cmbCom.Text);
            }
                
            if (result)
            {
                btnOpen.IsEnabled = false;
                btnRescan.IsEnabled = false;
                btnClose.IsEnabled = true;
                btnDownload.IsEnabled = true;
                // getNumOfRec returns 0 when the read fails, so a failed read is reported as no
                // records.
                numOfRecords = getNumOfRec();
                if (numOfRecords == 0 || numOfRecords > 1000)
                {
                    MessageBox.Show("No Records to read", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    tbJsonRes.Text = "Number of Records is: " + numOfRecords;
                    btnDownload.IsEnabled = false;
                    return;
                }
                tbJsonRes.Text = "Number of Records is: " + numOfRecords;
                tbJsonRes.Foreground = new SolidColorBrush(Colors.Green);
            }
            else
            {
                MessageBox.Show("Error opening serial port!");
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The buttons change only when closePort reports success.
            if (PatCommunication.Instance.closePort())
            {
                btnOpen.IsEnabled = true;
                btnRescan.IsEnabled = true;
                btnClose.IsEnabled = false;
                btnDownload.IsEnabled = false;
                btnExcel.IsEnabled = false;
                
            }
            else
            {
                MessageBox.Show("Error on closing serial port!");
            }
        }

        /// <summary>
        /// With no ports the list is empty and SelectedValue stays null, which keeps Open disabled.
        /// </summary>
        private void getPorts()
        {
            string[] arrayS = PatCommunication.scanPorts();
            cmbCom.Items.Clear();
            foreach (string item in arrayS) cmbCom.Items.Add(item);
            cmbCom.SelectedIndex = 0;
            if (cmbCom.SelectedValue!=null)
            {
                btnOpen.IsEnabled = true;
                return;
            }
            btnOpen.IsEnabled = false;
        }

        private void btnScan_Port_Click(object sender, RoutedEventArgs e)
        {
            getPorts();
        }

        /// <summary>
        /// A failed Check_Json only shows a red message. mft_record is still taken from the script,
        /// so reads can go on with it.
        /// </summary>
        private void initVar_Json()
        {
            //check json file
            if (!jsonMFTFileRec.Check_Json())
            {
                tbJsonRes.Text = "Error in Json file! Section is not correct length";
                tbJsonRes.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                tbJsonRes.Text = "";
            }
            mft_record = jsonMFTFileRec.mft_record.record;
        }

        /// <summary>
        /// Any exception from reading, deserializing or initVar_Json is caught and disables Open
        /// and Rescan.
        /// </summary>
        private void Load_MFT_Json(string jsonPath)
        {
            if (!File.Exists(jsonPath))
            {
                MessageBox.Show("File not found: " + jsonPath, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                // Without the script no read has an address, so the port cannot be opened.
                btnOpen.IsEnabled = false;
                btnRescan.IsEnabled = false;
                return;
            }
            try
            {
                string jsonString;
                using (StreamReader r = new StreamReader(jsonPath))
                    jsonString = r.ReadToEnd();
                jsonMFTFileRec = JsonConvert.DeserializeObject<MFT_JsonRecord>(jsonString);
                tbFileName.Text = "Json file name: " + jsonMFTFileRec.mft_record.file_name;
                tbFileVersion.Text = "Json file version: " + jsonMFTFileRec.mft_record.file_version;
                initVar_Json();
                
            }
            catch
            {
                MessageBox.Show("Error in Json file " + jsonPath, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                btnOpen.IsEnabled = false;
                btnRescan.IsEnabled = false;
            }
            
        }

        private ushort getNumOfRec()
        {
            
            ushort numOfRec = 0;
            PatCommunication.Instance.snd = new ReadMsg();
            // The request is built on snd, whose bytes SendAndReceive sends. The address is the
            // hex string parsed and packed by ConvAddress.
            PatCommunication.Instance.next_message = PatCommunication.Instance.snd.createRead(ConvAddress(mft_record.total_rec_num_address), Packet.DataType.TotalRecNum, 1);

            if (SendAndReceive())
            {
                // Convert.ToUInt16 throws on text that is not a number or is above 65535.
                numOfRec = Convert.ToUInt16(PatCommunication.Instance.rcv.GetRealDataToString());
            }
            return numOfRec;
        }

        /// <summary>
        /// Reads 4 raw bytes and decodes them with BitConverter in machine byte order; returns 0
        /// when the read fails.
        /// </summary>
        private uint getModel()
        {

            uint _model = 0;
            PatCommunication.Instance.snd = new ReadMsg();
            PatCommunication.Instance.next_message = PatCommunication.Instance.snd.createRead(ConvAddress(mft_record.model_address), Packet.DataType.RAW, 4);

            if (SendAndReceive())
            {
                _model = BitConverter.ToUInt32((byte[])PatCommunication.Instance.rcv.GetRealData(), 0);

            }

            return _model;
        }

        /// <summary>
        /// Same pattern as getModel with 2 bytes; 0 means the read failed or the device holds 0.
        /// </summary>
        private ushort getFWversion()
        {

            ushort _fwVersion = 0;
            PatCommunication.Instance.snd = new ReadMsg();
            PatCommunication.Instance.next_message = PatCommunication.Instance.snd.createRead(ConvAddress(mft_record.fw_version_address), Packet.DataType.RAW, 2);

            if (SendAndReceive())
            {
                _fwVersion = BitConverter.ToUInt16((byte[])PatCommunication.Instance.rcv.GetRealData(), 0);

            }

            return _fwVersion;
        }

        /// <summary>
        /// Keeps only the first reply byte; 0 when the read fails.
        /// </summary>
        private byte getLanguage()
        {

            byte _fwLanguage = 0;
            PatCommunication.Instance.snd = new ReadMsg();
            PatCommunication.Instance.next_message = PatCommunication.Instance.snd.createRead(ConvAddress(mft_record.language_address), Packet.DataType.RAW, 1);

            if (SendAndReceive())
            {
                _fwLanguage = ((byte[])PatCommunication.Instance.rcv.GetRealData())[0];

            }

            return _fwLanguage;
        }

        /// <summary>
        /// The byte becomes the char with the same code, so 0x41 gives 'A'; '\0' when the read
        /// fails.
        /// </summary>
        private char getFWspecialVersion()
        {

            char _fwSpecialVersion = '\0';
            PatCommunication.Instance.snd = new ReadMsg();
            PatCommunication.Instance.next_message = PatCommunication.Instance.snd.createRead(ConvAddress(mft_record.special_fw_version_address), Packet.DataType.RAW, 1);

            if (SendAndReceive())
            {
                _fwSpecialVersion = Convert.ToChar(((byte[])PatCommunication.Instance.rcv.GetRealData())[0]);

            }

            return _fwSpecialVersion;
        }

        private void getAllRecords()
        {
            listOfRecords = new List<MFT_JsonRecord.MFT_RecordForExcel>();
            launchPbViewerThread("Reading records");

            fwVersion = getFWversion();
            // 0 is also what a failed read returns. When this check fails, model, language and
            // special version keep their values from an earlier download.
            if (fwVersion != 0 && fwVersion != 65535)
            {
                model = getModel();
                fwLanguage = getLanguage();
                fwSpecialVersion = getFWspecialVersion();
            }
            tbRecords.Text = "";
            // Slots from a failed record onward stay null.
            csvStrArray = new string[numOfRecords];
            for (int i = 0; i < numOfRecords; i++)
            {
                PatCommunication.Instance.snd = new ReadMsg();
                // Each record sits at first_address + i * length. For example, "0x1000" with
                // length 64 puts record 2 at 0x1080.
                PatCommunication.Instance.next_message = PatCommunication.Instance.snd.createRead(getRecAddress(mft_record.first_address, i, mft_record.length), Packet.DataType.RAW, mft_record.length);
                if (SendAndReceive())
                {
                    // The shared script object holds the last record's values, so it is cleared
                    // before the new bytes are applied.
                    jsonMFTFileRec.Clear_Values();
                    jsonMFTFileRec.Set_Values((byte[])PatCommunication.Instance.rcv.GetRealData());
                    listOfRecords.Add(jsonMFTFileRec.Get_Results());
                    csvStrArray[i] = jsonMFTFileRec.getCsvString();
                    tbRecords.Text += csvStrArray[i] + Environment.NewLine;
                }
                else
                {
                    tbJsonRes.Text = "Error in communication";
                    tbJsonRes.Foreground = new SolidColorBrush(Colors.Red);
                    // Closing through the handler also resets the buttons, and the break keeps the
                    // records already read.
                    btnClose_Click(null, null);
                    break;
                }
            }
            closepbViewer(pbViewer);
        }

        private void ButtonLoadJson_Click(object sender, RoutedEventArgs e)
        {
            btnDownload.IsEnabled = false;
            getAllRecords();
            // The array is saved even after a failed read, with null entries from the failure on.
            log.SaveMft(csvStrArray);
            // A failed read has closed the port through the Close handler, which leaves both off.
            btnDownload.IsEnabled = PatCommunication.Instance.IsPortOpen();
            btnExcel.IsEnabled = btnDownload.IsEnabled;

        }

        private byte[] getRecAddress(string base_address, int multi, int rec_len)
        {
            // Strips "0x" and parses the rest as hex; Convert.ToInt32 throws on other text.
            int base_int = Convert.ToInt32(base_address.Replace("0x", ""), 16);
            return BitConverter.GetBytes(base_int + multi * rec_len);
        }

        private byte[] ConvAddress(string address)
        {
            int int_address = Convert.ToInt32(address.Replace("0x", ""), 16);
            return BitConverter.GetBytes(int_address);
        }

        private byte[] GetAddressFromRow(Rows selectedRow)
        {
            // Colons are removed before parsing, so "00:10:20" becomes 0x1020, packed as bytes 20
            // 10 00 00 on a little-endian machine.
            int int_address = Convert.ToInt32(selectedRow.address.Replace(":", ""), 16);
            return BitConverter.GetBytes(int_address);
        }

        /// <summary>
        /// Returns true only when the port is open, a reply arrives and DataReceived accepts it. A
        /// null reply returns false silently, while a closed port or a rejected packet shows a
        /// message.
        /// </summary>
        private bool SendAndReceive()
        {
            if (PatCommunication.Instance.IsPortOpen())
            {
                byte[] message = PatCommunication.Instance.snd.GetBytes();
                byte[] recMessage = PatCommunication.Instance.sndWithRcv(message);
                if (recMessage != null)
                {
                    if (PatCommunication.Instance.DataReceived(recMessage))
                    {
                        return true;
                    }
                    MessageBox.Show("RX Packet incorrect!", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;

                }
                return false;
            }
            MessageBox.Show("Port is not open!", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            return false;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The default name comes from CsvLog.Set_FileName and the folder from CsvLog.root
                // and CsvLog.path.
                SaveFileDialog sfd = new SaveFileDialog
                {
                    InitialDirectory = Path.Combine(CsvLog.root, CsvLog.path),
                    RestoreDirectory = true,
                    Title = "Save Excel File",
                    Filter = "Excel Files|*.xlsx",
                    FileName = CsvLog.Set_FileName(".xlsx")
                };
                if (sfd.ShowDialog() == true)
                {
                    SaveExcel(sfd.FileName);
                }
            }
            catch (Exception ex)
            {
                // Also shows exceptions from SaveExcel, which reach here after its finally has
                // closed the progress window.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports the last download; setColumnRow is called once, before any record is added.
        /// </summary>
        private void SaveExcel(string path)
        {
            launchPbViewerThread("Saving data to Excel");
            try
            {
                IDocument doc = new ExcelType_MFT();
                doc.Open();
                doc.setColumnRow('B', 46);
                foreach (MFT_JsonRecord.MFT_RecordForExcel record in listOfRecords)
                {
                    doc.CreateOneRecord(record);

                }
                doc.Save(path);
            }
            finally
            {
                // A failed save still closes the progress window before the caller shows the error.
                closepbViewer(pbViewer);
            }
            // Shown only when Save returns without throwing.
            MessageBox.Show("File " + path + " saved!", "Saved");
        }

        private void launchPbViewerThread(string title)
        {
            // The window lives on its own thread so it keeps drawing while the UI thread is busy
            // with serial reads.
            newWindowThread = new Thread(() =>
            {
                ThreadStartingPoint(title);
            });
            // WPF windows need an STA thread, and a background thread does not keep the process
            // alive.
            newWindowThread.SetApartmentState(ApartmentState.STA);
            newWindowThread.IsBackground = true;
            newWindowThread.Start();
            // Wait until the thread has shown its window, so pbViewer is that window when the
            // caller closes it.
            pbViewerShown.WaitOne();
        }

        private void ThreadStartingPoint(string title)
        {
            pbViewer = new ProgressBarWindow();
            pbViewer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            pbViewer.Title = title;
            // Shown before the signal, so the waiting caller resumes only once the window exists.
            pbViewer.Show();
            pbViewerShown.Set();
            // Pumps this thread's messages so the progress window stays responsive.
            Dispatcher.Run();
        }

        private void closepbViewer(Window w)
        {
            // Close must run on the window's own thread, so from the UI thread it is marshalled
            // through Invoke before the progress thread is aborted.
            if (w.Dispatcher.CheckAccess())
                w.Close();
            else
                w.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(w.Close));
            newWindowThread.Abort();
        }

        private void MenuItem_Template_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
