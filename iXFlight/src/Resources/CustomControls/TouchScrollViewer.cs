/*
 * ScrollViewer that pans in both directions and forwards mouse input to MouseTouchDevice so mouse
 * drags can act like touch. PreviewDirection chooses which stage forwards down, up and move. When
 * it is false the bubbling overrides forward, and when it is true the tunnelling preview overrides
 * forward, so only one stage passes them on. Mouse leave and lost capture are forwarded in both
 * modes, and boundary feedback is swallowed.
 */
using iXFlight.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iXFlight.Resources.CustomControls
{
    internal class TouchScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Defaults to false, so the bubbling handlers do the forwarding unless this is set.
        /// </summary>
        public static readonly DependencyProperty PreviewDirectionProperty = DependencyProperty.Register("PreviewDirection",
            typeof(bool), typeof(TouchScrollViewer), new PropertyMetadata(false));

        public bool PreviewDirection
        {
            get => (bool)GetValue(PreviewDirectionProperty);
            set => SetValue(PreviewDirectionProperty, value);
        }

        static TouchScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchScrollViewer),
                new FrameworkPropertyMetadata(typeof(TouchScrollViewer)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both lets panning follow horizontal and vertical movement at once.
            PanningMode = PanningMode.Both;
        }

        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops the window from being pushed when panning reaches
            // a scroll limit.
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Forwarded whatever PreviewDirection is set to.
            MouseTouchDevice.MouseLeave(this, e);

            base.OnMouseLeave(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            MouseTouchDevice.LostMouseCapture(this, e);
            base.OnLostMouseCapture(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // When PreviewDirection is true, the preview handler has already forwarded this press,
            // so it is skipped here.
            if (PreviewDirection == false)
            {
                MouseTouchDevice.MouseDown(this, e);
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (PreviewDirection == false)
            {
                MouseTouchDevice.MouseUp(this, e);
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (PreviewDirection == false)
            {
                MouseTouchDevice.MouseMove(this, e);
            }

            base.OnMouseMove(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Forwarding while the event tunnels reaches MouseTouchDevice before any child element
            // sees the press.
            if (PreviewDirection)
            {
                MouseTouchDevice.MouseDown(this, e);
            }

            base.OnMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (PreviewDirection)
            {
                // Forwarded only in preview mode, which matches the choice made for the press.
                MouseTouchDevice.MouseUp(this, e);
            }

            base.OnMouseUp(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (PreviewDirection)
            {
                // Moves go through the same stage as press and release, so a drag is fed from one
                // stage only.
                MouseTouchDevice.MouseMove(this, e);
            }

            base.OnMouseMove(e);
        }
    }
}
