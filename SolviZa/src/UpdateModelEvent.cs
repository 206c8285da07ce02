/*
 * Event data for a model update notification; it carries no fields.
 */
namespace SolviZa
{
	public class UpdateModelEvent : ModelEvent
	{
		public UpdateModelEvent()
		{
		}
	}
}
