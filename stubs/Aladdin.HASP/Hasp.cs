// Stand-in for the HASP licence key runtime (Aladdin.HASP), a device that is not here.
// Only the members that SeldeTra.LicenseManager calls. No key is ever present: every login,
// info, update and transfer call answers HaspNotFound, so no feature is granted.
namespace Aladdin.HASP;

public enum HaspStatus
{
    StatusOk = 0,
    HaspNotFound = 7,
    LMT_CMD_NOT_ALLOWED = 83
}

public class HaspFeature
{
    public HaspFeature(int feature)
    {
        Feature = feature;
    }

    public int Feature { get; }
}

public class Hasp
{
    public const string Recipient = "<haspformat format=\"host_fingerprint\"/>";

    public Hasp(HaspFeature feature)
    {
        Feature = feature;
    }

    public HaspFeature Feature { get; }

    public HaspStatus Login(string vendorCode) => HaspStatus.HaspNotFound;

    public HaspStatus Login(string vendorCode, string scope) => HaspStatus.HaspNotFound;

    public HaspStatus Logout() => HaspStatus.HaspNotFound;

    public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
    {
        info = null;
        return HaspStatus.HaspNotFound;
    }

    public static HaspStatus Update(string updateData, ref string acknowledge)
    {
        acknowledge = null;
        return HaspStatus.HaspNotFound;
    }

    public static HaspStatus Transfer(string action, string scope, string vendorCode, string recipient, ref string info)
    {
        info = null;
        return HaspStatus.HaspNotFound;
    }
}
