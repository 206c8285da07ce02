/*
 * Holds one camera's editable settings: name, mount position, color type, yaw/pitch/roll, image
 * orientation and the link to a hardware camera. It derives from Caliburn.Micro's
 * PropertyChangedBase, so each property setter that goes through Set raises PropertyChanged only
 * when the value actually changes. An optional parent CameraSystemConfiguration can be given at
 * construction or later through SetParentCameraSystem, and IsValidName uses it to check a proposed
 * name against the sibling cameras. Equality compares the settings field by field, and JSON
 * reading and writing go through CameraConfigurationJsonConverter.
 */
using Caliburn.Micro;
using System.Linq;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem
{
    [JsonConverter(typeof(CameraConfigurationJsonConverter))]
    public class CameraConfiguration : PropertyChangedBase
    {
        private string _name;
        private CameraPosition _position = CameraPosition.Center;

        private CameraColor _colorType;
        private double _yaw;
        private double _pitch;
        private double _roll;
        private CameraOrientation _orientation;
        private bool _isConnectedToHwCamera;
        private string _hwCameraSerial;

        /// <summary>
        /// Null until a parent is supplied; while it is null, IsValidName checks names only for
        /// length.
        /// </summary>
        private CameraSystemConfiguration _parent;

        public CameraConfiguration(CameraSystemConfiguration parent = null)
        {
            _parent = parent;
        }

        public void SetParentCameraSystem(CameraSystemConfiguration parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Returns false, with reason set, for a name longer than two characters (for example
        /// "ABC"). If a parent exists, it then returns false for a name already used by any camera
        /// in parent.Cameras. A camera that is already in that list counts its own current name as
        /// taken. Read reason only when the result is false, because it holds the duplicate message
        /// even when the check succeeds.
        /// </summary>
        public bool IsValidName(string name, out string reason)
        {
            reason = "";

            if (name.Length > 2)
            {
                reason = "Name length is more than 2 characters";
                return false;
            }

            if (_parent is null)
                return true;

            reason = "Cannot use the same name more than once";
            return _parent.Cameras.All(cam => cam.Name != name);
        }
        
        #region Object 

        /// <summary>
        /// Two configurations are equal only when their runtime types match and every listed
        /// setting matches, including Id and the inherited IsNotifying flag. HwCameraConfiguration
        /// and the parent are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var otherCamera = obj as CameraConfiguration;
            return otherCamera is not null &&
                   ColorType == otherCamera.ColorType &&
                   HwCameraSerial == otherCamera.HwCameraSerial &&
                   Id == otherCamera.Id &&
                   IsConnectedToHwCamera == otherCamera.IsConnectedToHwCamera &&
                   IsNotifying == otherCamera.IsNotifying &&
                   Name == otherCamera.Name &&
                   Orientation == otherCamera.Orientation &&
                   Pitch == otherCamera.Pitch &&
                   Position == otherCamera.Position &&
                   Roll == otherCamera.Roll &&
                   Yaw == otherCamera.Yaw;
        }

        /// <summary>
        /// Hashes only Name, ColorType, Orientation and Position, a subset of what Equals compares,
        /// so equal objects still get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ ColorType.GetHashCode() ^ Orientation.GetHashCode() ^ Position.GetHashCode();
        }
        #endregion Object

        /// <summary>
        /// Plain auto-property: changing Id raises no PropertyChanged, unlike the Set-backed
        /// properties below.
        /// </summary>
        public int Id { get; set; }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public CameraPosition Position
        {
            get => _position;
            set => Set(ref _position, value);
        }

        public CameraColor ColorType
        {
            get => _colorType;
            set => Set(ref _colorType, value);
        }

        public double Yaw
        {
            get => _yaw;
            set => Set(ref _yaw, value);
        }

        public double Pitch
        {
            get => _pitch;
            set => Set(ref _pitch, value);
        }

        public double Roll
        {
            get => _roll;
            set => Set(ref _roll, value);
        }

        public CameraOrientation Orientation
        {
            get => _orientation;
            set => Set(ref _orientation, value);
        }

        public bool IsConnectedToHwCamera
        {
            get => _isConnectedToHwCamera;
            set => Set(ref _isConnectedToHwCamera, value);
        }

        public string HwCameraSerial
        {
            get => _hwCameraSerial;
            set => Set(ref _hwCameraSerial, value);
        }

        /// <summary>
        /// Not backed by Set, so it raises no change notification, and it is not part of Equals or
        /// GetHashCode.
        /// </summary>
        public HwCameraConfiguration HwCameraConfiguration { get; set; }
    }
}
