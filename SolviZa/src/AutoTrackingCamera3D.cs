using System;
using System.Linq;

namespace SolviZa {
/// Represents a 3D camera that tracks a given target.
/// <summary>Represents a 3D camera that tracks a given target.
/// This camera overrides those methods in <see cref="TrackingCamera3D"/> that
/// return the fixed target position and orientation.  These methods
/// return the target position and orientation instead.
/// <note type="note">
/// The role of the tracking target in this class is much the same as
/// in the <see cref="TrackingCamera3D"/> class.
/// Unlike the simpler base class, however, we can dynamically change which
/// object serves as the camera's tracking target.
/// <para>
/// The target can be set via the <see cref="Target"/>
/// property.
/// </para>
/// </note>
/// </summary>
/// <seealso cref="TrackingCamera3D"/>
///

public class AutoTrackingCamera3D : TrackingCamera3D, IModelListener
{
    PositionedModel trackingTarget;

    /// The object being tracked.
    /// <summary>The object being tracked.
    /// The target's <see cref="PositionedModel.Position">position</see>
    /// and <see cref="PositionedModel.Orientation">orientation</see>
    /// define the camera's <see cref="TrackingCamera3D.TargetPosition">position</see>
    /// and orientation.
    /// This property can be read and written.
    /// </summary>
    /// <note type="note">
    /// Changing the target camera automatically subscribes to updates
    /// from the new target and releases the old one.
    /// <para>
    /// If the tracking target is changed, the camera's position and
    /// orientation are updated immediately from the new target.
    /// </para>
    /// </note>
    public PositionedModel Target {
        set {
            // The listener must come off the old target before the field is overwritten; otherwise
            // the old target keeps calling onUpdate on this camera.
            trackingTarget.removeModelListener((IModelListener) this,  onUpdate, onDestruction);
            trackingTarget = value;
            trackingTarget.addModelListener((IModelListener) this,  onUpdate, onDestruction);
            // Pulls the new target's position and orientation at once instead of waiting for its
            // next update. The event argument is null here, so overrides of onUpdate must accept a
            // null event.
            onUpdate(trackingTarget, null);
        }
        get {
            return trackingTarget;
        }
    }

    /// This routine is called when the tracking target is destroyed.
    /// <summary>This routine is called when the tracking target is destroyed.
    /// Subclasses may redefine its behavior if necessary.
    /// </summary>
    public virtual void onDestruction(System.Object subject, DestroyModelEvent e)
    {
      
	}

    /// This method is called when the tracking target is updated.
    /// <summary>This method is called when the tracking target is updated.
    /// It copies the target's position and orientation to the camera's
    /// fixed target position and fixed target orientation, and then invokes
    /// the parent class's update method.
    /// </summary>
    /// <note type="note">
    /// Subclasses should not override this routine,
    /// since the entire point of this class is to update the camera position
    /// and orientation automatically.
    /// </note>
    public virtual void onUpdate(System.Object subject, UpdateModelEvent e)
    {
        // The pose is copied before update() so that the base camera recomputes from the target's
        // current pose, not the previous one.
        FixedTargetPosition = trackingTarget.Position3D;
       FixedTargetOrientation = trackingTarget.Orientation;
       update();
    }

}
}
