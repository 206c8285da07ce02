using System.Windows;

namespace iXFlight.Commands
{
    /// <summary>
    /// The data event recorder view
    /// </summary>
    public partial class DataEventRecorderView : Window
    {        
        public DataEventRecorderView()
        {
            // Registration uses the key "RecorderWindow" to place this window.
            InitializeComponent();

            ((App)Application.Current).RegisterWindowPlace(this, "RecorderWindow");
        }
    }
}
