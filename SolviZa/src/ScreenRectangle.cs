/*
 * Gives typed access to the native rectangle object behind a ScreenArea.
 */
namespace SolviZa
{
     unsafe public class ScreenRectangle : ScreenArea
    {
         unsafe public NorraRia.ScreenRectangle* getNativeObject()
         {
             return (NorraRia.ScreenRectangle*)((DisplayObject)this).getNativeObject();
         }
    }

}
