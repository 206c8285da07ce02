/*
 * Code-behind for the credits view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiCredits;

public partial class UiCreditsView : UserControl
{
    public UiCreditsView()
    {
        InitializeComponent();
    }
}
