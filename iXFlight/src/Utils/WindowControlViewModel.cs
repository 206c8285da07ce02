/*
 * A Caliburn Screen that wraps another screen with the title and size for hosting it in a window;
 * all values are fixed at construction, and the int sizes are exposed as doubles.
 */
namespace iXFlight.Utils
{
    using System.Windows;
    using System.Windows.Controls;
    using Caliburn.Micro;
    using iXFlight.UiCommon;

    internal class WindowControlViewModel : Screen
    {
        public WindowControlViewModel(IScreen viewModel, string title, int width, int height)
        {
            this.ViewModel = viewModel;
            this.Title = title;
            this.Width = width;
            this.Height = height;
        }

        public IScreen ViewModel { get; }

        public string Title { get; }

        public double Width { get; }

        public double Height { get; }
    }
}
