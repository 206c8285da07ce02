/*
 * Checks that a project folder counts as valid only when its plan files are all present, judged by
 * file names alone, since every file written is empty.
 */
using iXFlight.FlightManagement.Logics;
using Xunit;

namespace iXFlight.Tests.Flight;

public class FlightManagerTests
{
    [Fact]
    public void ProjectFolderIsValidOnlyWithOneCompleteSetOfPlanFiles()
    {
        var folder = Directory.CreateTempSubdirectory("project").FullName;
        Assert.False(FlightManager.IsProjectFolderValid(Path.Combine(folder, "missing")));

        // The shapefile set lacks one file, so it does not count.
        foreach (var name in new[] { "FlightLines", "ImageCenters" })
            foreach (var ext in new[] { ".dbf", ".prj", ".shp", ".shx" })
                File.WriteAllText(Path.Combine(folder, name + ext), "");
        // The ImageCenters set now lacks its .prj, and FlightLines.geojson alone is not enough.
        File.Delete(Path.Combine(folder, "ImageCenters.prj"));
        File.WriteAllText(Path.Combine(folder, "FlightLines.geojson"), "");
        Assert.False(FlightManager.IsProjectFolderValid(folder));

        File.WriteAllText(Path.Combine(folder, "ImagePosition.geojson"), "");
        // With the second geojson file the folder is valid, even though the shapefile set is still
        // incomplete.
        Assert.True(FlightManager.IsProjectFolderValid(folder));
    }
}
