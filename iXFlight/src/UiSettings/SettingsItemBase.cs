/*
 * Keeps the view that Caliburn.Micro attaches to this settings item, so GetView can hand it back
 * and Height and Width can report its rendered size.
 */
using System;
using Caliburn.Micro;
using iXFlight.UiSettings;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings
{
    //
    // SettingsItemBase: ViewModel
    //
    // dTag: KBC-GUI-FR-SETTINGS-001
    //
    internal class SettingsItemBase<T> : Settings2Item, IViewAware where T : UserControl
    {
        protected FrameworkElement _view;

        public SettingsItemBase()
        {
        }

        public void AttachView(object view, object context = null)
        {
            // A view that is not a FrameworkElement makes this cast throw; a null view is stored
            // as is, and Height and Width then stay at 0.0.
            _view = (FrameworkElement) view;
            // The subclass hook runs before the ViewAttached event is raised, so subclasses
            // already see _view set when outside listeners react.
            OnViewAttached();
            ViewAttached?.Invoke(this, null);
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        protected virtual void OnViewAttached()
        {
        }

        public override double Height
        {
            get
            {
                // Before any view is attached the size is reported as 0.0 instead of reading a
                // missing view.
                if (_view == null)
                    return 0.0;
                return _view.ActualHeight;
            }
        }

        public override double Width
        {
            get
            {
                if (_view == null)
                    return 0.0;
                return _view.ActualWidth;
            }
        }
    }
}
