/*
 * Gives typed access to the native mesh object behind a GeoArea display object.
 */
namespace SolviZa
{
    unsafe public class GeoTriangleMesh : GeoArea
    {
        unsafe public NorraRia.GeoTriangleMesh* getNativeObject()
        {
            return (NorraRia.GeoTriangleMesh*)((DisplayObject)this).getNativeObject();
        }
    }

}
