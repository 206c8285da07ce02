/*
 * Checks that GPS timestamps in image file names are shifted from UTC to GPS time, and that a
 * playback folder listing keeps only the file names matching its pattern, with their captured
 * groups.
 */
using ImageEngine.Contract;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.ImageManagement;
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService;
using Xunit;

namespace iXFlight.Tests.Flight;

public class ImageFileNameTests
{
    /// <summary>
    /// A minimal image that carries only the metadata the name builder reads.
    /// </summary>
    private sealed class Image : IHaveAuxAndMetaDataOfImage
    {
        public string UniqueId => "1";
        public ImageMetadata Metadata { get; init; }
        public IBitmapImage Thumbnail => null;
        public bool IsSavedToDisk { get; set; }
        public object CarryOn { get; set; }
    }

    [Fact]
    public void GpsDateAndTimeBlocksGiveGpsTimeAndRefuseAnImageWithoutIt()
    {
        var stamped = new ImageHandler.FileNameParamsImpl(
            new Image { Metadata = new ImageMetadata { GpsTimeStampUTC = new DateTime(2024, 3, 1, 23, 59, 50) } },
            new FlightLineId(2), 34, "MyCam");
        // GPS time runs 18 leap seconds ahead of UTC, so the date rolls over.
        Assert.Equal("2024-03-02 00-00-08", FileNameBuildingService.FormatGpsTimeStamp(stamped, "yyyy-MM-dd HH-mm-ss"));

        var unstamped = new ImageHandler.FileNameParamsImpl(
            new Image { Metadata = new ImageMetadata { GpsTimeStampUTC = DateTime.MinValue } },
            new FlightLineId(2), 34, "MyCam");
        // DateTime.MinValue stands for an image without GPS time; the test accepts any exception
        // type.
        Assert.ThrowsAny<Exception>(() => FileNameBuildingService.FormatGpsTimeStamp(unstamped, "yyyy-MM-dd"));
    }

    [Fact]
    public void PlaybackFolderListsOnlyMatchingImagesWithTheirLineAndNumberInLine()
    {
        var folder = Directory.CreateTempSubdirectory("playback").FullName;
        var image = Path.Combine(folder, "C-1234_L-2-34_G-7_I-1.IIQ");
        File.WriteAllText(image, "");
        // The .txt file fails the pattern's IIQ/JPG extension and must not be listed.
        File.WriteAllText(Path.Combine(folder, "C-1234_L-2-35_G-8_I-2.txt"), "");

        // The pattern and group positions CapturePipelineSimulator.GetFilename uses.
        var list = new FilenameList(folder, "C-(\\d+)_L-(\\d+)-(\\d+)_G-(\\d+)_I-(\\d+)\\.(IIQ|JPG)");

        var entry = Assert.Single(list);
        Assert.Equal(image, entry.Key);
        // The second and third captured groups hold the line number "2" and the number in line
        // "34".
        Assert.Equal(("2", "34"), (entry.Value[1], entry.Value[2]));
        // A folder that does not exist is expected to give an empty list rather than throw.
        Assert.Empty(new FilenameList(Path.Combine(folder, "missing"), ".*"));
    }
}
