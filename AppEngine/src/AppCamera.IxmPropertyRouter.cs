/*
 * Supplies the parts of a property router that are specific to one camera family. It has a matcher
 * that picks cameras by testing bits of their model id. It also has the numeric codes this family
 * uses for exposure mode and network-settings status, and typed setter tables. Property ids are
 * wrapped in IxmPropertyId, so each one converted to PropertyId carries an equality rule that
 * compares only the numeric Id.
 */
using System;
using System.Collections.Generic;
using GARTARO.CameraSdk;
using EngineUtils;
using AppEngine.Contract;
using VoidFunc = System.Action;

namespace AppEngine
{
    internal partial class AppCamera : Disposable, IAppCamera
    {
        private static partial class PropertyRouterFactory
        {
            private sealed partial class IxmPropertyRouter : PropertyRouter
            {
                /// <summary>
                /// Picks a label for an unknown id. If the value is not a defined CamProps.Ixm
                /// member, the label is "#" plus the number, so 9999 gives "#9999"; otherwise it is
                /// the member name.
                /// </summary>
                public override void NotFound(int id)
                {
                    if (!Enum.IsDefined(typeof (CamProps.Ixm), id))
                        string.Format("#{0}", id);
                    else
                        ((CamProps.Ixm) id).ToString();
                }

                /// <summary>
                /// The setter tables are get-only auto properties, so only a constructor can assign
                /// them.
                /// </summary>
                protected override PropertySetters<bool> SettersBool { get; }

                protected override PropertySetters<int> SettersInt { get; }

                protected override PropertySetters<uint> SettersUint { get; }

                protected override PropertySetters<long> SettersLong { get; }

                protected override PropertySetters<ulong> SettersUlong { get; }

                protected override PropertySetters<double> SettersDouble { get; }

                protected override PropertySetters<string> SettersString { get; }

                protected override PropertySetters<Enum> SettersEnum { get; }

                protected override PropertySetters<ValueColorFloat> SettersValueColorFloat { get; }

                protected override PropertySetters<ValueArea> SettersValueArea { get; }

                protected override PropertySetters<ValueAreaFloat> SettersValueAreaFloat { get; }

                protected override PropertySetters<ValueRange> SettersValueRange { get; }

                protected override PropertySetters<ValueRangeFloat> SettersValueRangeFloat { get; }

                protected override PropertySetters<ValuePoint> SettersValuePoint { get; }

                protected override PropertySetters<ValueRect> SettersValueRect { get; }

                public override long AEOnValue
                {
                    // The code for auto-exposure on is this family's Auto exposure program; the
                    // off code below is Manual.
                    get { return (long)ExposureProgram.Ixm.Auto; }
                }

                public override long AEOffValue
                {
                    get { return (long)ExposureProgram.Ixm.Manual; }
                }

                public override long ActivateNowValue
                {
                    // Network-settings status codes are widened to long so that the base router
                    // handles every family's values through one type.
                    get { return (long)NetSettingsStatusAction.Imx.ActivateNow; }
                }

                public override long ForOnRestartValue
                {
                    get { return (long)NetSettingsStatusAction.Imx.ForOnRestart; }
                }

                public override long RevertValue
                {
                    get { return (long)NetSettingsStatusAction.Imx.Revert; }
                }

                public override long Applied
                {
                    get { return (long)NetSettingsStatusAction.Imx.Applied; }
                }

                public override long AppliedOnRestart
                {
                    get { return (long)NetSettingsStatusAction.Imx.OnRestart; }
                }

                public override long Changed
                {
                    get { return (long)NetSettingsStatusAction.Imx.Changed; }
                }

                public override long Failed
                {
                    get { return (long)NetSettingsStatusAction.Imx.Failed; }
                }

                /// <summary>
                /// Returning p.Key runs the implicit conversion to PropertyId, which carries the
                /// Id-only equality.
                /// </summary>
                private static PropertyId KeyOf<T>(
                    KeyValuePair<IxmPropertyId, Action<AppCamera, T>> p)
                {
                    return p.Key;
                }

                private static T ValueOf<T>(
                    KeyValuePair<IxmPropertyId, T> p)
                {
                    return p.Value;
                }

                /// <summary>
                /// Selects the cameras this router serves, based on the value of the ModelId
                /// property.
                /// </summary>
                public class Matcher : CameraMatcherByModelId
                {
                    /// <summary>
                    /// The base class is given the numeric ModelId property id, which tells it
                    /// which property to read.
                    /// </summary>
                    public Matcher()
                        : base((int)CamProps.Ixm.ModelId) { }

                    protected override bool IsModelMatches(uint modelId)
                    {
                        // Both bits 0x10 and 0x100 must be set. For example, 0x310 & 0x110 is
                        // 0x110, so it matches, while 0x210 & 0x110 is 0x010, so it does not.
                        return (modelId & 0x110) == 0x110;
                    }
                }

                private class IxmPropertyId
                {
                    private readonly PropertyId _propertyId;

                    /// <summary>
                    /// The constructor is private, so instances come only from the implicit
                    /// conversion from CamProps.Ixm.
                    /// </summary>
                    private IxmPropertyId(CamProps.Ixm id)
                    {
                        // Each wrapper builds its own PropertyId and passes it IsSame as the
                        // comparison.
                        _propertyId = new PropertyId((int)id, IsSame);
                    }

                    public static implicit operator PropertyId(IxmPropertyId @this)
                    {
                        return @this._propertyId;
                    }

                    public static implicit operator IxmPropertyId(CamProps.Ixm id)
                    {
                        return new IxmPropertyId(id);
                    }

                    /// <summary>
                    /// Two ids are equal when their numeric Ids match; anything else a PropertyId
                    /// holds is ignored.
                    /// </summary>
                    private static bool IsSame(PropertyId left, PropertyId right) { return left.Id == right.Id; }
                }
            }
        }
    }
}
