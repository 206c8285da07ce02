/*
 * Common base for model event data, adding nothing to EventArgs.
 */
using System;
namespace SolviZa
{
	public class ModelEvent : EventArgs
	{
		public ModelEvent()
		{
		}
	}
}
