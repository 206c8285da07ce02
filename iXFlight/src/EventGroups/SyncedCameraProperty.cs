/*
 * Pairs a camera property id with an untyped value. Copy makes a new wrapper that shares the same
 * Value object. IsEqual always returns false, so any comparison treats two instances as different.
 */
namespace iXFlight.EventGroups;

public class SyncedCameraProperty
{
    public string PropertyId { get;  }
    public object Value { get; }

    public SyncedCameraProperty(string propertyId, object value)
    {
        PropertyId = propertyId;
        Value = value;
    }

    public static SyncedCameraProperty Copy(SyncedCameraProperty other)
    {
        return new SyncedCameraProperty(other.PropertyId, other.Value);
    }
    
    public static bool IsEqual(SyncedCameraProperty lhs, SyncedCameraProperty rhs)
    {
        return false;
    }
}
