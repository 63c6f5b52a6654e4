/*
 * Holds calibration settings read from JSON: a root object wraps a Calibration with a file name, a
 * version and a list of GUI groups, and each group is a titled list of Rows that can be shown or
 * hidden. Rows raises PropertyChanged through its lowercase wrapper properties so that bound views
 * refresh, while the capitalised auto-properties beside them store the values without notifying.
 * The converter maps a bool to a Visibility for binding.
 */
using MFTSoftware.Formating;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace MFTSoftware.Json
{
    public class JsonCalibration
    {
        public JsonCalibration() { }
        public Calibration pat_calibration { get; set; }
    }
    public class Calibration
    {
        public Calibration() { }
        public string file_name { get; set; }
        public string file_version { get; set; }
        public ObservableCollection<Gui> gui { get; set; }
        
    }
    /// <summary>
    /// Each value lives in a capitalised auto-property. The matching lowercase property reads and
    /// writes it and raises PropertyChanged with its own lowercase name, so bindings must target
    /// the lowercase names to see updates.
    /// </summary>
    public class Rows: INotifyPropertyChanged
    {
        public string label { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Integer form of the address. It is refreshed only by the lowercase address setter, so
        /// assigning Address directly leaves it unchanged.
        /// </summary>
        public int addrInt;
        public Packet.DataType type { get; set; }
        public string @default{ get; set; }
        public string min { get; set; }
        public string max { get; set; }
        public bool writable { get; set; }
        public bool Send { get; set; }
        public string WriteTb { get; set; }
        public string ReadTb { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public bool send
        {
            get { return this.Send; }
            set { this.Send= value;
                 OnPropertyChanged("send");
            }
        }
        public string readTb {
            get { return this.ReadTb; }
            set{this.ReadTb = value;
                OnPropertyChanged("readTb");
            }
        }
        public string writeTb
        {
            get { return this.WriteTb; }
            set
            {
                this.WriteTb = value;
                OnPropertyChanged("writeTb");
            }
        }
        public string address
        {
            get { return this.Address; }
            set
            {
                this.Address = value;
               
                // Colons are stripped and the rest is parsed as hexadecimal: "00:1A" becomes
                // "001A" and then 26. A null value throws on Replace, and text that is not hex
                // throws FormatException.
                this.addrInt = Convert.ToInt32(value.Replace(":", ""), 16);
            }
        }
    }
    public class GroupPat
    {
        public GroupPat() { }
        public bool visible { get; set; }
        public bool in_report { get; set; }
        public string text { get; set; }
        public ObservableCollection<Rows> rows { get; set; }

    }
    public class Gui
    {
        public Gui() { }
        public GroupPat group { get; set; }
    }
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // Collapsed rather than Hidden, so an element bound to false takes no layout space. A
            // value that is not a bool throws InvalidCastException.
            return ((bool)value) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return (((System.Windows.Visibility)value) == System.Windows.Visibility.Visible);
        }
    }
}
