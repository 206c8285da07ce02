using P1WindowsFoundation.FileNameBuilder.Segments;
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService;

namespace iXFlight.UiSettings.AllCamerasView.FileNameBuilder.Segments
{
    /// <summary>
    /// Mutable text segment from the building list.
    /// All transient added text segments will be merged into one of this type.
    /// </summary>
    internal class FreeTextSegment : MutableSegmentBase<IFileNameParams>
    {
        public FreeTextSegment()
        {
            MutableContent = string.Empty;
        }

        public override string DisplayName => MutableContent;
    }
}
