/*
 * Gives typed access to the native sector arc object behind a ScreenArea.
 */
namespace SolviZa
{
     unsafe public class ScreenSectorArc : ScreenArea
    {
         unsafe public NorraRia.ScreenSectorArc* getNativeObject()
         {
             return (NorraRia.ScreenSectorArc*)((DisplayObject)this).getNativeObject();
         }
    }


}
