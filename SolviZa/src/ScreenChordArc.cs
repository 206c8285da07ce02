/*
 * Gives typed access to the native chord arc object behind a ScreenArea.
 */
namespace SolviZa
{
     unsafe public class ScreenChordArc : ScreenArea
    {
         unsafe public NorraRia.ScreenChordArc* getNativeObject()
         {
             return (NorraRia.ScreenChordArc*)((DisplayObject)this).getNativeObject();
         }
    }
}
