/*
 * Code-behind for the history preview viewer control; the constructor only loads its XAML layout
 * through InitializeComponent and adds no further logic.
 */
using iXFlight.ImageSDK;
using iXFlight.ImageSDK.Viewer;
using iXFlight.Preview;
using iXFlight.Utils;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.Preview
{
    /// <summary>
    /// Interaction logic for HistoryPreviewViewerView.xaml
    /// </summary>
    public partial class HistoryPreviewViewerView : UserControl
    {
        public HistoryPreviewViewerView()
        {
            InitializeComponent();
        }
    }
}
