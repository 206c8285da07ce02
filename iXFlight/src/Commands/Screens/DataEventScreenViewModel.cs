/*
 * Builds a row view model for every registered data event and decides which rows are visible. The
 * constructor picks the row type from the event's generic argument: int, uint, double, bool, any
 * enum, or else an unsupported row. The buttons then set each row's ShowAll or Show flag, and
 * setting Filter sets each row's ShowByFilter from a regular expression. Each row combines these
 * flags in its own IsVisible.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;
using System.Windows.Data;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;


namespace iXFlight.Commands.Screens
{
	class DataEventScreenViewModel : Screen
	{
		bool _showAll = true;
		string _filter = "*";

		public DataEventScreenViewModel()
		{
			DataEventGroup = new BindableCollection<DataEventViewModel>(); ;

			// The pattern cases are tested before the reflection fallback, and each match uses
			// continue, so a matched event never reaches the enum test or the final unsupported
			// add.
			foreach (KeyValuePair<string, DataEventBase> item in DataEventBase.DataEventList)
			{
				switch (item.Value)
				{
					case DataEvent<int> dataEvent:
						DataEventGroup.Add(new DataEventIntViewModel(dataEvent));
						continue;
					case DataEvent<uint> dataEvent:
						DataEventGroup.Add(new DataEventUintViewModel(dataEvent));
						continue;
					case DataEvent<double> dataEvent:
						DataEventGroup.Add(new DataEventDoubleViewModel(dataEvent));
						continue;
					case DataEvent<bool> dataEvent:
						DataEventGroup.Add(new DataEventBoolViewModel(dataEvent));
						continue;
				}

				Type type = item.Value.GetType();
				if (type.GenericTypeArguments.Length == 1)
				{
					if (type.GenericTypeArguments[0].IsEnum)
					{
						DataEventGroup.Add(new DataEventEnumViewModel(item.Value));
						continue;
					}
				}

				DataEventGroup.Add(new DataEventUnsupportedViewModel(item.Value));
			}

			// Rows start with Show false and ShowAll true, so every row that passes the filter is
			// visible until hidden rows are turned off.
			foreach (DataEventViewModel item in DataEventGroup)
			{
				item.ShowAll = _showAll;
				item.Show = false;
			}
		}

		public void ShowHiddenButton()
		{
			_showAll = !_showAll;
			foreach (DataEventViewModel item in DataEventGroup)
			{
				item.ShowAll = _showAll;
			}
			NotifyOfPropertyChange("ShowHiddenText");
		}

		public void ShowAllButton()
		{
			// Only rows that are currently visible change, so rows hidden by the filter keep their
			// Show flag.
			foreach (DataEventViewModel item in DataEventGroup)
			{
				if (item.IsVisible == System.Windows.Visibility.Visible)
				{
					item.Show = true;
				}
			}
		}

		public void HideAllButton()
		{
			foreach (DataEventViewModel item in DataEventGroup)
			{
				if (item.IsVisible == System.Windows.Visibility.Visible)
				{
					item.Show = false;
				}
			}
		}

		private void ApplyFilter()
		{
			Regex regex = null;
			
			try
			{
				regex = new Regex(_filter);
			}
			catch (Exception)
			{
				regex = new Regex("[.]+");
				Logger.LogInformation("Invalid regular expression");
			}
			finally
			{
				// The "*" and "" checks run before any match, so those filters show every row
				// whatever regex was built. Other patterns are unanchored, so "Exp" also shows a
				// row named "MaxExposure".
				foreach (DataEventViewModel item in DataEventGroup)
				{
					if (_filter == "*" || _filter == "")
					{
						item.ShowByFilter = true;
						continue;
					}

					if (regex.IsMatch(item.DataEventName))
					{
						item.ShowByFilter = true;
					}
					else
					{
						item.ShowByFilter = false;
					}
				}
			}
		}

		public void TextBoxEnterUpdate(ActionExecutionContext context)
		{
			KeyEventArgs? e = context.EventArgs as KeyEventArgs;
			TextBox? box = context.Source as TextBox;
			if (box is null) return;

			if (e.Key == Key.Enter)
			{
				DependencyProperty prop = TextBox.TextProperty;
				BindingExpression? binding = BindingOperations.GetBindingExpression(box, prop);
				binding?.UpdateSource();
			}

		}

		public IObservableCollection<DataEventViewModel> DataEventGroup
		{
			get;
			set;
		}

		public string ShowHiddenText
		{
			get
			{
				return _showAll ? "Do not show hidden" : "Show hidden";
			}
		}

		public string Filter
		{
			get
			{
				return _filter;
			}
			set
			{
				_filter = value;
				ApplyFilter();
			}
		}
	}
}
