/*
 * Defines the popup's view models. The window view model sizes to its content once a view is
 * attached and closes on OnExit. SpeedSettingViewModel fills the item list of PopupWindowBase with
 * a target-speed slider and a max-FPS slider, and it follows the speed unit DataEvent so the speed
 * slider converts in the current unit. PopupWindowBase holds the title and items, and its Dispose
 * calls Destruct on each item, so a subclass that adds its own subscriptions unsubscribes them and
 * then calls the base.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using SolviZa;
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1WindowsFoundation.KeyboardManager;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
	internal class PopupSettingsWindowViewModel : PopupSettingsBaseViewModel
	{
		SizeToContent _windowSizeToContent;
		public PopupSettingsWindowViewModel(PopupWindowBase popupWindowBase, string windowId, IPreviewKeyboardHandler keyboardHandler) : base(popupWindowBase, windowId, keyboardHandler)
		{ }

		protected override void OnViewAttached(object view, object context)
		{
			// Width and height follow the content.
			this.WindowSizeToContent = SizeToContent.WidthAndHeight;
			base.OnViewAttached(view, context);
		}
		public override void OnExit()
		{
			// The close request is not awaited, so the method returns before the window closes.
			TryCloseAsync(null);
		}
		public SizeToContent WindowSizeToContent
		{
			get => _windowSizeToContent;
			set => Set(ref _windowSizeToContent, value);
		}

	}


	internal class SpeedSettingViewModel : PopupWindowBase, IDataEventHandler
	{
		DataEventDispatcher _dataEventDispatcher;
		DataEvent<SpeedUnit> _unitDataEvent;
		int _unitDataEventKey;
		PopupSettingsSliderSpeed _targetSpeedSlider;
		public SpeedSettingViewModel(
			DataEvent<double> targetSpeed,
			DataEvent<double> maxAllowedFps,
			DataEvent<SpeedUnit> unitDataEvent) : base("Speed Settings")
		{
			// The speed bounds are given in knots and converted to meters per second; the unit is
			// read once here, and later changes arrive through HandleDataEvent.
			_targetSpeedSlider = new PopupSettingsSliderSpeed(
				"Target Speed",
				new Knots(300.0).MetersPerSecondValue,
				new Knots(50.0).MetersPerSecondValue,
				1.0,
				unitDataEvent.Data,
				targetSpeed,
				StandardToUiUnitConverter.GetSpeed,
				StandardToUiUnitConverter.GetSpeedInMeterPerSecond
				);
			var maxFpsSlider = new PopupSettingsSliderDouble("Max FPS", 4.0, 0.2, 0.1, maxAllowedFps) { NumberFormat = "F1" };
			Items.Add(_targetSpeedSlider);
			Items.Add(maxFpsSlider);
			// The subscription is made after the sliders exist, because the handler uses
			// _targetSpeedSlider.
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
			_unitDataEvent = unitDataEvent;
			_unitDataEventKey = (int)_unitDataEvent.Subscribe(_dataEventDispatcher, (int)ClientId.kUnitDataEvent);
		}

		public override void Dispose()
		{
			// The view model's own subscription is removed first; the base then destructs every
			// item.
			_unitDataEvent.Unsubscribe(_unitDataEventKey);
			base.Dispose();
		}
		private enum ClientId
		{
			kUnitDataEvent
		}

		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			switch ((ClientId)clientId)
			{
				case ClientId.kUnitDataEvent:
					// Passes the new unit to the speed slider.
					_targetSpeedSlider.Unit = _unitDataEvent.Data;
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Items is a public field; Dispose destructs only the items present in it at that time.
	/// </summary>
	internal abstract class PopupWindowBase : IDisposable
	{
		public PopupWindowBase(string title)
		{
			Title = title;
			Items = new BindableCollection<PopupSettingsItemBase>();
		}

		public BindableCollection<PopupSettingsItemBase> Items;

		public virtual void Dispose()
		{
			foreach (var item in Items)
			{
				item.Destruct();
			}
		}

		public string Title { get; }
	}

}
