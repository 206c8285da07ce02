/*
 * Gives typed access to the native chord arc behind a WorldArea.
 */
namespace SolviZa
{
    unsafe public class WorldChordArc : WorldArea
    {
        unsafe public NorraRia.WorldChordArc* getNativeObject()
        {
            return (NorraRia.WorldChordArc*)((DisplayObject)this).getNativeObject();
        }
    }

}
