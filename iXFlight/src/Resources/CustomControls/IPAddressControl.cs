/*
 * Lets a user edit an IPv4 address as four text boxes taken from the control template, kept in
 * step with the Value dependency property in both directions. A new Value is written into the
 * boxes as decimal numbers. Edits are parsed back into an IPAddress on every keystroke when the
 * Value binding uses UpdateSourceTrigger.PropertyChanged, and otherwise only when focus leaves the
 * group of boxes. A suppress flag stops that write-back from re-filling the boxes being typed
 * into, and any box that is not a valid byte makes Value null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using CaptureEngine;
using iXFlight.Resources.Converters;

namespace iXFlight.Resources.CustomControls
{
    [TemplatePart(Name = "PART_Octet1", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Octet2", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Octet3", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Octet4", Type = typeof(TextBox))]
    public sealed class IPAddressControl : Control
    {
        /// <summary>
        /// Set while the control writes Value from the boxes, so IP_Changed leaves the text being
        /// typed untouched.
        /// </summary>
        private bool _suppressNotifications;

        static IPAddressControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IPAddressControl), new FrameworkPropertyMetadata(typeof(IPAddressControl)));
        }


        /// <summary>
        /// Binds two-way by default; every change is routed to IP_Changed to refresh the boxes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof (IPAddress),
            typeof (IPAddressControl),
            new FrameworkPropertyMetadata(default(IPAddress), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IPAddressControl)d).IP_Changed((IPAddress)e.NewValue)));

        [TypeConverter(typeof(IPAddressTypeConverter))]
        [ValueSerializer(typeof(IPAddressValueSerializer))]
        public IPAddress Value
        {
            get => (IPAddress)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Takes TextBoxBase.IsReadOnlyProperty as an added owner, so it shares that property's
        /// identity and its default of false.
        /// </summary>
        public static readonly DependencyProperty IsReadonlyProperty = TextBoxBase.IsReadOnlyProperty.AddOwner(typeof(IPAddressControl));

        public bool IsReadonly
        {
            get => (bool)GetValue(IsReadonlyProperty);
            set => SetValue(IsReadonlyProperty, value);
        }

        public static readonly DependencyProperty InnerTextBoxStyleProperty = DependencyProperty.Register(
            "InnerTextBoxStyle",
            typeof (Style),
            typeof (IPAddressControl),
            new PropertyMetadata(null));

        public Style InnerTextBoxStyle
        {
            get => (Style)GetValue(InnerTextBoxStyleProperty);
            set => SetValue(InnerTextBoxStyleProperty, value);
        }

        public static readonly DependencyProperty IsShowZerosOnNullProperty = DependencyProperty.Register(
            "IsShowZerosOnNull",
            typeof (bool), 
            typeof (IPAddressControl),
            new PropertyMetadata(false, IsShowZerosOnNullPropertyChanged));

        private static void IsShowZerosOnNullPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IPAddressControl)d).IsShowZerosOnNullChanged();
        }

        /// <summary>
        /// Only a null Value is redrawn; an address keeps showing its bytes whatever this flag
        /// says.
        /// </summary>
        private void IsShowZerosOnNullChanged()
        {
            if (Value == null)
            {
                FillEmptyValues();
            }
        }

        public bool IsShowZerosOnNull
        {
            get => (bool)GetValue(IsShowZerosOnNullProperty);
            set => SetValue(IsShowZerosOnNullProperty, value);
        }

        private void FillEmptyValues()
        {
            // _octets is empty before a template is applied, so this does nothing then.
            foreach (var octet in _octets)
            {
                octet.Text = IsShowZerosOnNull ? "0" : string.Empty;
            }
        }

        private void IP_Changed(IPAddress newValue)
        {
            // The change came from the boxes themselves, so writing it back would only disturb the
            // caret and the text being typed.
            if (_suppressNotifications)
                return;

            // Before OnApplyTemplate there are no boxes; OnApplyTemplate replays the current Value
            // once they exist.
            if (_octets.Count == 0)
                return;

            if (newValue == null)
            {
                FillEmptyValues();
                // If the user was in a box, focus restarts at the first octet after clearing.
                if (_octets.Any(x => x.IsFocused))
                {
                    _octets[0].Focus();
                }
                return;
            }

            var bytes = newValue.GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++)
            {
                _octets[i].Text = bytes[i].ToString(CultureInfo.InvariantCulture);
            }
        }

        private List<TextBox> _octets = new List<TextBox>();

        /// <summary>
        /// Reads NotifyOnValidationError from the Value binding, false when Value is not bound.
        /// </summary>
        private bool NotifyError()
        {
            var valueBinding = BindingOperations.GetBinding(this, ValueProperty);
            if (valueBinding == null) return false;
            return valueBinding.NotifyOnValidationError;
        }

        /// <summary>
        /// True only for a Value binding with the PropertyChanged trigger; an unbound Value or any
        /// other trigger gives false, which selects the lost-focus path.
        /// </summary>
        private bool NotifyOnPropertyChanged()
        {
            var valueBinding = BindingOperations.GetBinding(this, ValueProperty);
            if (valueBinding == null) return false;
            return valueBinding.UpdateSourceTrigger == UpdateSourceTrigger.PropertyChanged;
        }

        private IPAddress GetIpAddressFromTextOctets()
        {
            var bytes = new byte[_octets.Count];
            var bytesI = 0;
            foreach (var octet in _octets)
            {
                byte value;
                // An empty, non-numeric or out-of-range box such as "300" makes the whole address
                // null.
                var isByte = byte.TryParse(octet.Text, out value);
                if (!isByte)
                    return null;
                bytes[bytesI++] = value;
            }
            // Four parsed bytes form an IPv4 address, e.g. 10, 0, 0, 5 gives 10.0.0.5.
            return new IPAddress(bytes);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var tb1 = GetTemplateChild("PART_Octet1") as TextBox;
            var tb2 = GetTemplateChild("PART_Octet2") as TextBox;
            var tb3 = GetTemplateChild("PART_Octet3") as TextBox;
            var tb4 = GetTemplateChild("PART_Octet4") as TextBox;
            // Order matters: index 0 is the first octet and receives focus on entry.
            _octets = new List<TextBox>(new[] { tb1, tb2, tb3, tb4});

            // Every one of the four named parts must exist and be a TextBox, otherwise the
            // template is rejected with an exception.
            if (_octets.Any(a => a == null))
            {
                throw new Exception();
            }

            _octets.ForEach(a =>
            {
               // Keystroke path: used only when the binding asks for PropertyChanged updates.
               a.TextChanged += (s, e) =>
               {
                    if (!NotifyOnPropertyChanged())
                        return;

                    _suppressNotifications = true;
                    Value = GetIpAddressFromTextOctets();
                    _suppressNotifications = false;
                };

                a.LostKeyboardFocus += (s, e) =>
                {
                    if (NotifyOnPropertyChanged())
                        return;
                    var newSelectedTextBox = e.NewFocus as TextBox;
                    // Moving between the control's own boxes is not a commit; Value is written
                    // only when focus leaves the group.
                    if (newSelectedTextBox != null && _octets.Contains(newSelectedTextBox))
                        return;

                    _suppressNotifications = true;
                    Value = GetIpAddressFromTextOctets();
                    _suppressNotifications = false;
                };
            });
            // Shows the current Value in the new boxes, because changes made before the template
            // existed returned early.
            IP_Changed(Value);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Forwards focus only when the control itself was focused, not when GotFocus bubbles
            // up from an inner box.
            if (ReferenceEquals(e.OriginalSource, this))
                _octets[0].Focus();
        }
    }
}
