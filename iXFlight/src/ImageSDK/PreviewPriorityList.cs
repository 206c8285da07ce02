namespace iXFlight.ImageSDK;

// maintains the image load priority
// currently selected image is closest to the front
internal class PreviewPriorityList
{
    // set the priority of an image (0 = highest)
    public void SetPriority(IXImage image, int priority)
    {

    }

    // clear the list
    public void Clear()
    {

    }
}
