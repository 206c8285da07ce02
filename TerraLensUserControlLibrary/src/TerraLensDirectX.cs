using System.Windows;
using System.Windows.Media;

namespace TerraLensUserControlLibrary {
    public partial class TerraLensBlackboard {
        /// <summary>
        /// In DirectX mode the frame is the D3DImage the renderer shares; a snapshot marks its
        /// whole area changed so WPF shows the renderer's latest frame.
        /// </summary>
        private ImageSource SnapshotDirectX() {
            if(_dxImage.IsFrontBufferAvailable && _dxImage.PixelWidth > 0 && _dxImage.PixelHeight > 0) {
                _dxImage.Lock();
                _dxImage.AddDirtyRect(new Int32Rect(0, 0, _dxImage.PixelWidth, _dxImage.PixelHeight));
                _dxImage.Unlock();
            }
            _updateDirectXSource = false;
            return _dxImage;
        }
    }

    public partial class TerraLensUserControl {
        /// <summary>
        /// Shows the shared D3DImage and marks its whole area changed; the DirectX path has no
        /// bitmap of its own.
        /// </summary>
        private void UpdateImageOnUiThread() {
            if(TerralensImage.Source != _dxImage) {
                TerralensImage.Source = _dxImage;
            }
            if(_dxImage.IsFrontBufferAvailable && _dxImage.PixelWidth > 0 && _dxImage.PixelHeight > 0) {
                _dxImage.Lock();
                _dxImage.AddDirtyRect(new Int32Rect(0, 0, _dxImage.PixelWidth, _dxImage.PixelHeight));
                _dxImage.Unlock();
            }
            UpdateImageSourceOnUiThread(_dxImage);
        }
    }
}
