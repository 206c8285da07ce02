using System;

namespace SolviZa
{
    /// <summary>A layer of 2D presentations in a viewport.</summary>
    public class PresentationLayer2D : Container
    {
        public unsafe void add(Presentation2D presentation)
        {
            addDisplayObject(presentation);
            NorraRia.Native.List(getNativeObject()).Add((nint)presentation.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe new NorraRia.Presentation2D* getNativeObject()
        {
            return (NorraRia.Presentation2D*)base.getNativeObject();
        }
    }

    /// <summary>A layer of 3D presentations in a viewport.</summary>
    public class PresentationLayer3D : Container
    {
        public unsafe void add(Presentation3D presentation)
        {
            addDisplayObject(presentation);
            NorraRia.Native.List(getNativeObject()).Add((nint)presentation.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe new NorraRia.Presentation3D* getNativeObject()
        {
            return (NorraRia.Presentation3D*)base.getNativeObject();
        }
    }

    /// <summary>A group of world primitives in a 3D presentation.</summary>
    public class WorldGroup3D : PrimitiveGroup3D
    {
        public unsafe new NorraRia.WorldGroup* getNativeObject()
        {
            return (NorraRia.WorldGroup*)base.getNativeObject();
        }
    }

    /// <summary>A 3D camera that follows a target's position and orientation.</summary>
    public class TrackingCamera3D : Camera3D
    {
        public GeoPoint3D FixedTargetPosition
        {
            get { return ViewPosition; }
            set { ViewPosition = value; }
        }

        public Orientation3D FixedTargetOrientation
        {
            get { return Orientation; }
            set { Orientation = value; }
        }
    }

    /// <summary>A 3D camera that keeps looking at a target point.</summary>
    public class PanningCamera3D : Camera3D
    {
        public PanningCamera3D(GeoPoint3D target)
        {
            FixedTarget = target;
        }

        public GeoPoint3D FixedTarget { get; set; }
    }

    /// <summary>Where an auto-positioned group may go relative to its anchor.</summary>
    public enum PositionConstraint
    {
        None,
        Above,
        Below,
        Left,
        Right
    }

    /// <summary>
    /// A screen group that the engine may move to avoid overlap; onAutoPositionNotify tells it
    /// where it was put.
    /// </summary>
    public class AutoPositionedScreenGroup : ScreenGroup
    {
        public unsafe bool AutoPositioningEnabled
        {
            get { return NorraRia.Native.Get<bool>(getNativeObject(), "AutoPositioned.Enabled"); }
            set { NorraRia.Native.Set(getNativeObject(), "AutoPositioned.Enabled", value); }
        }

        public unsafe PositionConstraint GroupConstraint
        {
            get { return NorraRia.Native.Get<PositionConstraint>(getNativeObject(), "AutoPositioned.Constraint"); }
            set { NorraRia.Native.Set(getNativeObject(), "AutoPositioned.Constraint", value); }
        }

        public unsafe ScreenExtent Extent
        {
            get { return NorraRia.Native.Get(getNativeObject(), "AutoPositioned.Extent", new ScreenExtent()); }
            set { NorraRia.Native.Set(getNativeObject(), "AutoPositioned.Extent", value); }
        }

        public override ScreenPoint Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
                onAutoPositionNotify(value);
            }
        }

        public virtual void onAutoPositionNotify(ScreenPoint position)
        {
        }
    }

    /// <summary>The OpenGL renderer and its drawing settings.</summary>
    public class OpenGLRenderer : Renderer
    {
        public enum AntiAliasing
        {
            NONE,
            x4,
            SCENE_2x2_MSAA,
            SCENE_4x4_MSAA,
            SCENE_9x9_MSAA
        }

        public enum Filtering
        {
            FILTERING_NONE,
            Linear,
            FILTERING_4x,
            FILTERING_8x,
            FILTERING_16x
        }

        public enum Origin
        {
            UPPER_LEFT,
            LOWER_LEFT,
            Center
        }

        public unsafe void setAntiAliasing(AntiAliasing value) { NorraRia.Native.Set(getNativeObject(), "Renderer.AntiAliasing", value); }
        public unsafe void setFiltering(Filtering value) { NorraRia.Native.Set(getNativeObject(), "Renderer.Filtering", value); }
        public unsafe void setOrigin(Origin value) { NorraRia.Native.Set(getNativeObject(), "Renderer.Origin", value); }
    }

    /// <summary>The OpenGL renderer that hands its frames to WPF.</summary>
    public class OpenGLWPFRenderer : OpenGLRenderer
    {
        /// <summary>Shares frames with WPF directly where the system allows it; the stand-in engine does not.</summary>
        public unsafe bool tryEnableInterop()
        {
            NorraRia.Native.Set(getNativeObject(), "Renderer.Interop", false);
            return false;
        }

        public unsafe void disableInterop() { NorraRia.Native.Set(getNativeObject(), "Renderer.Interop", false); }
    }

    /// <summary>The OpenGL renderer that draws off screen.</summary>
    public class OpenGLOffscreenRenderer : OpenGLRenderer
    {
    }
}
