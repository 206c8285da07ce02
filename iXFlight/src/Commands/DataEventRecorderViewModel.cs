/*
 * Backs a recorder screen where the user picks data events by name, filters the list with a
 * regular expression, opens or closes an output file, and starts, stops or snapshots recording. A
 * single DataEventRecorder is created here and shared with every DataEventNameViewModel in
 * DataEventGroup, so ticking a row adds or removes that name on the same recorder. _fileOpen
 * mirrors whether a file is open. OpenClose and StartStop change the recorder and then raise
 * notifications for the properties derived from it. A closing deactivation or TryCloseAsync closes
 * the recorder.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using iXFlight.Commands.Screens;
using P1Infrastructure.DataEventRecorder;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.Commands
{
    internal class DataEventRecorderViewModel : Screen
    {
        public DataEventRecorderViewModel(string defaultDirectory)
        {
            _defaultDirectory = defaultDirectory;
            FileName = "wlog.txt";
            _recorder = new DataEventRecorder();
            _fileOpen = false;
            DataEventGroup = new BindableCollection<DataEventNameViewModel>();
            // Every name in DataEventBase.DataEventList gets a row sharing _recorder. The
            // initializer sets DataEventName before Recorded, so the Recorded setter runs with the
            // name already in place and passes it to RemoveDataEvent.
            foreach (KeyValuePair<string, DataEventBase> dataEvent in DataEventBase.DataEventList)
            {
                bool isVisible = false;
                DataEventGroup.Add(new DataEventNameViewModel(_recorder) { DataEventName = dataEvent.Key, Recorded = isVisible });
            }
        }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            _recorder.Close();
            return base.TryCloseAsync(dialogResult);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Only a deactivation that closes the screen releases the file; a plain deactivation
            // leaves the recorder and any open file alone.
            if (close)
            {
                _recorder.Close();
                _fileOpen = false;
            }
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Sets IsVisible on every row from _filter. "*" and "" show all rows; otherwise a row
        /// shows when the regex matches anywhere in its name, so "alt" shows both "altitude" and
        /// "salt". A pattern the Regex constructor rejects, such as "*" itself, is replaced by
        /// [.]+, which matches names containing a literal dot. The loop sits in finally, so rows
        /// update either way.
        /// </summary>
        private void ApplyFilter()
        {
            Regex? rx = null;
            try
            {
                rx = new Regex(_filter);
            }
            catch (System.Exception)
            {
                rx = new Regex("[.]+");
                Logger.LogInformation("Invalid regular expression");
            }
            finally
            {
                foreach (var dataEvent in DataEventGroup)
                {
                    if ((_filter == "*") || (_filter == ""))
                    {
                        dataEvent.IsVisible = true;
                    }
                    else if (rx.IsMatch(dataEvent.DataEventName))
                    {
                        dataEvent.IsVisible = true;
                    }
                    else
                    {
                        dataEvent.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the file. An empty FileName makes opening do nothing, and _fileOpen takes Open's
        /// result, so a failed open leaves the screen closed. The notifications run in every case.
        /// </summary>
        public void OpenClose()
        {
            if (_fileOpen)
            {
                _recorder.Close();
                _fileOpen = false;
            }
            else if (FileName != "")
            {
                var path = GetPath(FileName);
                _fileOpen = _recorder.Open(path);
            }
            NotifyOfPropertyChange("OpenText");
            NotifyOfPropertyChange("IsOpen");
            NotifyOfPropertyChange("IsClosed");
            NotifyOfPropertyChange("IsRunning");
        }

        public void StartStop()
        {
            Logger.LogInformation("Start/stop recording");
            if (_recorder.IsRunning)
            {
                _recorder.Stop();
            }
            else
            {
                _recorder.Start();
            }
            NotifyOfPropertyChange("StatusText");
            NotifyOfPropertyChange("IsRunning");
        }

        public void Snapshot()
        {
            Logger.LogInformation("Snapshot");
            _recorder.Snapshot();
            NotifyOfPropertyChange("StatusText");
        }

        /// <summary>
        /// A name containing a backslash is used unchanged; any other is joined to
        /// _defaultDirectory. For example, wlog.txt becomes &lt;defaultDirectory&gt;\wlog.txt,
        /// while logs\wlog.txt passes through as written.
        /// </summary>
        private string GetPath(string fileName)
        {
            if (fileName.Contains("\\"))
            {
                return fileName;
            }
            return Path.Combine(_defaultDirectory, fileName);
        }
        
        public string    StartStopColor
        {
            get
            {
                if (_recorder.IsRunning)
                {
                    return "#FFF12727";
                }
                return "#FFDDDDDD";
            }
        }

        public string    StatusText
        {
            get
            {
                if (_recorder.IsRunning)
                {
                    return "Stop";
                }
                return "Start";
            }
        }

        public  string OpenText
        {
            get
            {
                if (_fileOpen)
                {
                    return "Close File";
                }
                return "Open File";
                
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            // Raises only IsFileNameOk, so controls bound to it re-read whether the name is empty.
            set
            {
                _fileName = value;
                NotifyOfPropertyChange("IsFileNameOk");
            }
        }

        public string Filter
        {
            get
            {
                return _filter;
            }
            // Every assignment reapplies the filter, so the rows change as soon as the binding
            // pushes a value.
            set
            {
                _filter = value;
                ApplyFilter();
            }
        }

        public bool IsFileNameOk
        {
            get
            {
                return _fileName != "";
            }
        }

        public bool IsClosed
        {
            get
            {
                return !_fileOpen;
            }
        }

        public  bool IsOpen
        {
            get
            {
                return _fileOpen;
            }
        }

        public bool IsRunning
        {
            get
            {
                return _recorder.IsRunning;
            }
        }

        // UpdateSource for TextBox Key Enter
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            // Get the event args
            var args = context.EventArgs as KeyEventArgs;

            // Get the TextBox
            var textBox = context.Source as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Only for enter Key
            if (args.Key == Key.Enter)
            {
                // Set the binding source at the binding target of this operation
                DependencyProperty tBoxProperty = TextBox.TextProperty;
                // Pushes the TextBox's current Text into its bound source now; the expression is
                // null when Text has no binding.
                BindingExpression expression = BindingOperations.GetBindingExpression(textBox, tBoxProperty);
                expression?.UpdateSource();
            }
        }

        private string _defaultDirectory;
        /// <summary>
        /// One recorder, shared with every row in DataEventGroup.
        /// </summary>
        private DataEventRecorder _recorder;
        private bool _fileOpen;
        private string _fileName = "";
        /// <summary>
        /// Starts as "*", which ApplyFilter treats as show-all.
        /// </summary>
        private string _filter = "*";
        public  IObservableCollection<DataEventNameViewModel> DataEventGroup { get; set; }
    }
}
