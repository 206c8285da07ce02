/*
 * Steps a camera property through its list of selectable values and can carry each step to other
 * cameras. Increment and Decrement move this stepper's own property by one index. When IsLinked,
 * they then walk Cameras and move each linked camera one index from its own position, with
 * FollowGroup deciding whether cameras in an already stepped group are skipped. AddCamera,
 * RemoveCamera and UpdateCamera maintain that list by camera name. ReverseStepping swaps what the
 * two buttons do and which one is disabled at the ends of the list.
 */
using Caliburn.Micro;
using System;
using CaptureEngine.Contract;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;
using P1Infrastructure.Logging;
using System.Linq;

namespace iXFlight.UiFlightManagement
{
	internal class LinkedStepperViewModel : PropertyChangedBase
	{
		private string _label = "";
		private string _value = "?";
		private bool _isIncrementEnabled = true;
		private bool _isDecrementEnabled = true;
		private Brush _color = Brushes.Blue;
		private ISelectableCameraProperty<double> _property;
		private bool _isEnabled = false;
		private int _group;
		private bool _isLinked = true;

        /// <summary>
        /// Cameras a step is carried to; list order matters, since within a following group only
        /// the first camera reached is stepped.
        /// </summary>
        public List<NewCamera> Cameras { get; set; } = new List<NewCamera>();

        public class NewCamera
        {
            public ISelectableCameraProperty<double> CameraProperty { get; set; }
            public int Group { get; set; }
            public string Name { get; set; }
            public bool FollowGroup { get; set; }
            public bool IsLinked { get; set; }
        }

        public LinkedStepperViewModel(string name, bool reverseStepping = false)
		{
			Label = name;
			ReverseStepping = reverseStepping;
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this._property != null)
			{
				Value = _property.Value.PresentationString;
				CheckLimits();
			}
		}

        /// <summary>
        /// Adds a camera unless one with the same name is already listed, in which case the
        /// existing entry is kept unchanged.
        /// </summary>
        public void AddCamera(ISelectableCameraProperty<double> property, int group, string name, bool followGroup, bool isLinked)
        {
            var newCamera = new NewCamera() { CameraProperty = property, Group = group, Name = name, FollowGroup = followGroup, IsLinked = isLinked };
            if (!Cameras.Any(c => c.Name == name))
                Cameras.Add(newCamera);
        }

        public void RemoveCamera(string name)
        {
            if (Cameras.Any(c => c.Name == name))
            {
                var removeCamera = Cameras.FirstOrDefault(c => c.Name == name);
                Cameras.Remove(removeCamera);
            }
        }

        /// <summary>
        /// Replaces the entry by name; the camera is re-added at the end of the list, which can
        /// change which camera of a group gets stepped.
        /// </summary>
        public void UpdateCamera(ISelectableCameraProperty<double> property, int group, string name, bool followGroup, bool isLinked)
        {
            RemoveCamera(name);
            AddCamera(property, group, name, followGroup, isLinked);
        }

        public void OnIncrement()
		{
            if (ReverseStepping)
                Decrement();
            else
                Increment();
        }

		public void OnDecrement()
		{
			if (ReverseStepping)
                Increment();
            else
                Decrement();
        }

		/// <summary>
		/// Selects the next index of this stepper's own property. Then, when IsLinked, it moves
		/// each eligible linked camera one index up from that camera's own current index, so
		/// cameras keep their offsets rather than being aligned. Button flags are not recomputed
		/// here; that happens in OnPropertyChanged.
		/// </summary>
		private void Increment()
		{
			if (_property != null)
			{
                var newIndex = _property.CurrentIndex + 1;
                if (newIndex > _property.Values.Count - 1)
                    return;
                _property.Select(newIndex);
                Value = _property.Values[newIndex].PresentationString;

                // Seeds the handled groups with this stepper's group, so linked cameras of that
                // group that follow it are skipped.
                List<int> groups = new List<int>(); // groups that were already updated
                groups.Add(Group);
                // if this stepper is not linked, only this camera is set
                if (!IsLinked)
                    return;

                // find other cameras
                foreach (var c in Cameras)
                {
                    // only update linked cameras
                    if (c.IsLinked)
                    {

                        // only update if either the group is different than the migrated camera
                        // or if the group should not follow the migrated group even if it has same group
                        if (!groups.Contains(c.Group) || !c.FollowGroup)
                        {
                            // Example with Group 1 and linked cameras A (group 1, follows), B
                            // (group 2, follows), C (group 2, follows) and D (group 2, not
                            // following): A is skipped, B is stepped and marks group 2, C is
                            // skipped, and D is stepped anyway.
                            if (!groups.Contains(c.Group))
                                groups.Add(c.Group);

                            var linkedProperty = c.CameraProperty;
                            var newIndexLinked = linkedProperty.CurrentIndex + 1;
                            // A linked camera already at its last value is left where it is; the
                            // others still move.
                            if (newIndexLinked <= linkedProperty.Values.Count - 1)
                                TrySelectIndexForCameraProperty(linkedProperty, newIndexLinked);
                        }
                    }
                }
            }
			else
			{
                Value = "??";
            }
            
		}

        /// <summary>
        /// Same propagation as Increment in the downward direction, stopping each camera at index
        /// 0.
        /// </summary>
        private void Decrement()
        {
            if (_property != null)
            {
                var newIndex = _property.CurrentIndex - 1;
                if (newIndex < 0)
                    return;
                _property.Select(newIndex);
                Value = _property.Values[newIndex].PresentationString;

                List<int> groups = new List<int>(); // groups that were already updated
                groups.Add(Group);
                // if this stepper is not linked, only this camera is set
                if (!IsLinked)
                    return;

                // find other cameras
                foreach (var c in Cameras)
                {
                    // only update linked cameras
                    if (c.IsLinked)
                    {

                        // only update if either the group is different than the migrated camera
                        // or if the group should not follow the migrated group even if it has same group
                        if (!groups.Contains(c.Group) || !c.FollowGroup)
                        {
                            if (!groups.Contains(c.Group))
                                groups.Add(c.Group);

                            var linkedProperty = c.CameraProperty;
                            var newIndexLinked = linkedProperty.CurrentIndex - 1;
                            if (newIndexLinked >= 0)
                                TrySelectIndexForCameraProperty(linkedProperty, newIndexLinked);
                        }
                    }
                }
            }
            else
            {
                Value = "??";
            }
        }

        /// <summary>
        /// Selection failures on a linked camera are logged at debug level and swallowed, so one
        /// camera cannot stop the loop over the rest.
        /// </summary>
        private void TrySelectIndexForCameraProperty<T>(ISelectableCameraProperty<T> property, int newIndex)
        {
            try
            {
                property.Select(newIndex);
            }
            catch (Exception e)
            {
                Logger.LogDebug(
                    $"LinkedStepperViewModel: failed selecting new index {newIndex} for {property.PropertyName}. current index {property.CurrentIndex}. {e.Message}");
            }
        }

        /// <summary>
        /// With ReverseStepping the flags swap: at index 0 of five values, canIncrement is true and
        /// canDecrement false, so the increment button is disabled because it would call Decrement.
        /// </summary>
        private void CheckLimits()
		{
			if (_property != null)
			{
				var currentIndex = _property.CurrentIndex;
				var canIncrement = currentIndex < _property.Values.Count - 1;
				var canDecrement = currentIndex > 0;
				IsIncrementEnabled = ReverseStepping ? canDecrement : canIncrement;
				IsDecrementEnabled = ReverseStepping ? canIncrement : canDecrement;
			}
		}

		public string Value
		{
			get { return _value; }
			set { Set(ref _value, value); }
		}

		public string Label
		{
			get { return _label; }
			set { Set(ref _label, value); }
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { Set(ref _isEnabled, value); }
		}

		public bool IsIncrementEnabled
		{
			get { return _isIncrementEnabled; }
			set { Set(ref _isIncrementEnabled, value); }
		}

		public bool IsDecrementEnabled
		{
			get { return _isDecrementEnabled; }
			set { Set(ref _isDecrementEnabled, value); }
		}

		public Brush Color
		{
			get { return _color; }
			set { Set(ref _color, value); }
		}

		/// <summary>
		/// Group of this stepper's own camera; it seeds the handled groups when a step is carried
		/// over.
		/// </summary>
		public int Group
		{
			get => _group;
			set => Set(ref _group, value);
		}

		/// <summary>
		/// When false, a step changes only this stepper's own property.
		/// </summary>
		public bool IsLinked
		{
			get => _isLinked;
			set => Set(ref _isLinked, value);
		}

		/// <summary>
		/// Write-only binding point. It detaches from the old property, then either shows
		/// placeholders with both buttons enabled and a transparent color, or attaches, shows the
		/// current presentation string and computes limits.
		/// </summary>
		public ISelectableCameraProperty<double> Property
		{
			set
			{
				if (this._property != null)
					this._property.PropertyChanged -= OnPropertyChanged;
				this._property = value;
				if (this._property == null)
				{
					Value = "??";
					IsEnabled = false;
					IsIncrementEnabled = true;
					IsDecrementEnabled = true;
					Color = Brushes.Transparent;
					return;
				}

				_property.PropertyChanged += OnPropertyChanged;
				Value = _property.Value.PresentationString;
				IsEnabled = true;
				CheckLimits();
			}
		}

		public bool ReverseStepping { get; set; }
	}
}
