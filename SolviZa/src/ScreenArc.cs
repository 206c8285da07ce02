/*
 * Gives typed access to the native arc object behind a ScreenLine.
 */
namespace SolviZa
{
    unsafe public class ScreenArc: ScreenLine
    {
        unsafe public NorraRia.ScreenArc* getNativeObject()
        {
            return (NorraRia.ScreenArc*)((DisplayObject)this).getNativeObject();
        }
    }

}
