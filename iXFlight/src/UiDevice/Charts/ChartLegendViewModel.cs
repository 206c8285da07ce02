using Caliburn.Micro;
using System.Windows;
using System.Windows.Media;

namespace iXFlight.UiDevice.Charts
{
    /// <summary>View model for a chart legend.</summary>
    /// <remarks>Last Updated: 07/12/2019.</remarks>
    class ChartLegendViewModel : PropertyChangedBase
    {
        /// <summary>Initializes a new instance of the <see cref="ChartLegendViewModel"/>.</summary>
        /// <param name="title">Title of the data point.</param>
        /// <param name="legendColor">Resource name of the brush for the color. Defined in TemperatureChartViewModel constructor.</param>
        /// <remarks>UPDATED: 07/12/2019</remarks>
        public ChartLegendViewModel(string title, string legendColor)
        {
            Title = title;
            Text = "";
            // A missing resource leaves LegendColor null, and the marker square is then drawn
            // without a fill.
            var brush = Application.Current?.TryFindResource(legendColor) as Brush;
            // LegendColor is set here once and later changes do not raise notifications, so a skin
            // change does not recolour the legend.
            LegendColor = brush;
        }

        /// <summary>Gets or sets the color of the legend marker for this temperature data point.</summary>
        public Brush? LegendColor { get; set; }

        /// <summary>Gets or sets the title of the legend.</summary>
        public string Title { get; set; }

        #region BEGIN Regulated Properties
#pragma warning disable IDE1006 // Naming Styles
        /// <summary>Storage for the Text property.</summary>
        private string _text;
#pragma warning restore IDE1006 // Naming Styles
        #endregion
        /// <summary>Gets or sets the text displayed.</summary>
        public string Text
        {
            // The text starts as an empty string until the first temperature reading arrives.
            get => _text;
            // Set raises PropertyChanged so that the bound TextBlock shows each new reading.
            set => Set(ref _text, value);
        }
    }
}
