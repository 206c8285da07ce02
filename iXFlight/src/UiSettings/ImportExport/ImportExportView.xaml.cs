/*
 * Code-behind for the import/export settings view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.ImportExport;

public partial class ImportExportView : UserControl
{
    public ImportExportView()
    {
        InitializeComponent();
    }
}
