/*
 * Event data sent when a model announces its destruction; it adds no fields.
 */
namespace SolviZa
{
	public class DestroyModelEvent : ModelEvent
	{
		public DestroyModelEvent()
		{
		}
	}
}
