/*
 * Gives typed access to the native arc object behind a WorldLine.
 */
namespace SolviZa
{
    unsafe public partial class WorldArc : WorldLine
    {
        unsafe public NorraRia.WorldArc* getNativeObject()
        {
            return (NorraRia.WorldArc*)((DisplayObject)this).getNativeObject();
        }
    }

 }
