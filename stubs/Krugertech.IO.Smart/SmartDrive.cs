// Stand-in for Krugertech.IO.Smart.SmartDrive (a S.M.A.R.T. query of the physical disks), a device
// query that is not here. Only the members HardDriveInfoItem calls. It reports the fixed drives
// the system lists, each as a disk without S.M.A.R.T. support and with no attributes.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Krugertech.IO.Smart;

public class SmartDrive
{
    public List<string> DriveLetters { get; } = new();
    public bool IsSupported { get; private set; }
    public bool IsOK { get; private set; } = true;
    public string Serial { get; private set; } = string.Empty;
    public string Model { get; private set; } = string.Empty;
    public string Type { get; private set; } = string.Empty;
    public List<SmartAttribute> SmartAttributes { get; } = new();

    /// <summary>One entry a fixed drive; the letters are the first two characters of its root ("C:").</summary>
    public static List<SmartDrive> GetDrives()
    {
        return DriveInfo.GetDrives()
            .Where(d => d.DriveType == DriveType.Fixed)
            .Select(d =>
            {
                var drive = new SmartDrive { Type = d.DriveType.ToString(), Model = string.Empty };
                drive.DriveLetters.Add(d.Name.Length >= 2 ? d.Name[..2] : d.Name);
                return drive;
            })
            .ToList();
    }
}

public class SmartAttribute
{
    public string Name { get; set; } = string.Empty;
    public int Current { get; set; }
    public int Worst { get; set; }
    public int Threshold { get; set; }
    public long Data { get; set; }
    public bool HasData { get; set; }
    public bool IsOK { get; set; } = true;
}
