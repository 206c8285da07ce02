/*
 * Identity, metadata, thumbnail and saved-to-disk flag of an image, plus a settable object-typed
 * slot.
 */
namespace ImageEngine.Contract
{
    public interface IHaveAuxAndMetaDataOfImage
    {
        string UniqueId { get; }
        ImageMetadata Metadata { get; }
        IBitmapImage Thumbnail { get; }
        bool IsSavedToDisk { get; set; }
        object CarryOn { get; set; }
    }
}
