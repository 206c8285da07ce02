namespace SolviZa
{
	/// <summary>Marks an object that listens to a model's update and destruction events.</summary>
	public interface IModelListener
	{
	}

	/// <summary>Marks an object that listens to a model manager's events.</summary>
	public interface IModelManagerListener
	{
	}

	/// <summary>A model was added to a manager.</summary>
	public class AddModelEvent : ModelEvent
	{
		public AddModelEvent(Model model)
		{
			Model = model;
		}

		public Model Model { get; }
	}

	/// <summary>A model was removed from a manager.</summary>
	public class RemoveModelEvent : ModelEvent
	{
		public RemoveModelEvent(Model model)
		{
			Model = model;
		}

		public Model Model { get; }
	}

	public class UpdateModelManagerEvent : ModelEvent
	{
	}

	public class DestroyModelManagerEvent : ModelEvent
	{
	}
}
