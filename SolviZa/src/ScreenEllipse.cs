/*
 * Gives typed access to the native ellipse object behind a ScreenArea.
 */
namespace SolviZa
{
    unsafe public class ScreenEllipse : ScreenArea
    {
        unsafe public NorraRia.ScreenEllipse* getNativeObject()
        {
            return (NorraRia.ScreenEllipse*)((DisplayObject)this).getNativeObject();
        }
    }

}
