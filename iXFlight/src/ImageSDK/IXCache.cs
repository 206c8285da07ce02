using System.Linq;

namespace iXFlight.ImageSDK;

// class that maintains a cache of images to ensure the least
// recently used are freed
internal class IXCache
{

    // add an image to the cache
    public void AddImage(IXImage image)
    {
    }

    // remove reference to the image
    public void RemoveImage(IXImage image)
    {

    }

    // get an image from the cache
    public IXImage Get(string filename)
    {
        return null;
    }
}
