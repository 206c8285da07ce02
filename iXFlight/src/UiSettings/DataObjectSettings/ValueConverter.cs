/*
 * Groups four optional conversion delegates: from underlying TU to presentation TP and back, and
 * TP to and from string. Each starts null, so callers assign only the ones they need.
 */
namespace iXFlight.UiSettings.DataObjectSettings
{
    internal class ValueConverter<TP, TU>
    {
        public delegate TP ToPresentationDelegate(TU from);
        public delegate TU    ToUnderlyingDelegate(TP from);
        public delegate TP ToPresentationFromStringDelegate(string value);
        public delegate string ToPresentationStringDelegate(TP value);
        //------------------------------------------------------------
        public ToPresentationDelegate? ToPresentation = null;
        public ToUnderlyingDelegate?   ToUnderlying = null;
        public ToPresentationFromStringDelegate? ToPresentationFromString = null;
        public ToPresentationStringDelegate? ToPresentationString = null;

    }
}
