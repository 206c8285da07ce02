/*
 * Fixed file name segment whose display name, conversion delegates, constant-length event and
 * fallback value are only ever set here in the constructor. The two conversion delegates, the
 * constant-length event and the fallback go into the base class properties. The example text is
 * worked out again on every read rather than stored once.
 */
using P1WindowsFoundation.FileNameBuilder.Segments;
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService;
using P1Infrastructure.DataEvents;
using System;

namespace iXFlight.UiSettings.AllCamerasView.FileNameBuilder.Segments
{
    /// <summary>
    /// immutable segment model
    /// </summary>
    internal class BindableSegment : SegmentBase<IFileNameParams>
    {
        private string _displayName;
        private DataEvent<string> _exampleDataEvent;
        private string _valueExample;

        public BindableSegment(
            string displayName,
            Func<IFileNameParams, string> convertFunction,
            string valueExample,
            string fallbackValue,
            Func<IFileNameParams, string> constantLengthConvertFunction = null,
            DataEvent<bool> constantLength = null,
            DataEvent<string> valueExampleDataEvent = null)
        {
            _displayName = displayName;
            ConvertFunc = convertFunction;
            ConstantLengthConvertFunc = constantLengthConvertFunction;
            ConstantLengthContentEvent = constantLength;
            _valueExample = valueExample;
            FallBackValue = fallbackValue;
            _exampleDataEvent = valueExampleDataEvent;
        }

        #region properties
        public override string DisplayName => _displayName;

        /// <summary>
        /// When an example data event was passed in, its current Data is read on each access, so
        /// the shown example follows that event. Without one, the fixed valueExample string given
        /// to the constructor is returned.
        /// </summary>
        public override string Example
        {
            get
            {
                if (_exampleDataEvent != null)
                {
                    return _exampleDataEvent.Data;
                }

                return _valueExample;
            }
        }
        #endregion
    }
}
