/*
 * Supplies an inert camera property that reports itself disabled and read-only, offers no values,
 * and throws on every set or select attempt. A sealed subclass gives one shared instance per type
 * argument, using the unknown property id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CaptureEngine.Contract;

namespace AppEngine {

    public class DisabledCameraProperty<T> : ICameraProperty<T>, ISelectableCameraProperty<T> {

        public DisabledCameraProperty(int propertyId, string propertyName = "") {
            PropertyId = propertyId;
            PropertyName = propertyName;
            Values = new List<NamedValue<T>>();
        }

        public DisabledCameraProperty(ICameraProperty prototype)
          : this(prototype.PropertyId, prototype.PropertyName) {
        }

        /// <summary>
        /// Handlers are discarded, so subscribers are never notified.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public int PropertyId { get; }
        public bool IsEnabled => false;
        public bool IsReadOnly => true;
        public string PropertyName { get; }
        public PropertyRange<T> Range => default(PropertyRange<T>);
        public NamedValue<T> Value => default(NamedValue<T>);
        public void SetValue(T value) => throw new NotImplementedException("Dummy property can't be set.");
        public IReadOnlyList<NamedValue<T>> Values { get; }
        /// <summary>
        /// -1 means nothing is selected, consistent with the always-empty Values list.
        /// </summary>
        public int CurrentIndex => -1;
        public void Select(int index) => throw new NotImplementedException("Dummy property can't be set.");
        public void SelectValue(T value) => throw new NotImplementedException("Dummy property can't be set.");
    }

    public sealed class UnavailableCameraProperty<T> : DisabledCameraProperty<T> {

        private UnavailableCameraProperty() : base(propertyId: Constants.UnknownPropertyId) {
        }

        /// <summary>
        /// Static per closed generic type, so each T gets its own single instance.
        /// </summary>
        public static UnavailableCameraProperty<T> Shared { get; } = new UnavailableCameraProperty<T>();
    }
}
