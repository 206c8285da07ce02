/*
 * Wraps one file-name segment for display as a tile in a five-column grid. It forwards the
 * segment's tooltip and reports a toggle by raising Toggled with the segment itself. Index fixes
 * the tile's grid position.
 */
namespace iXFlight.UiSettings.AllCamerasView.Settings.UiFileName
{
    using System;
    using Caliburn.Micro;
    using P1WindowsFoundation.FileNameBuilder.Segments;

    internal class FileNameBuildingBlockViewModel : Screen
    {
        private int index;

        public FileNameBuildingBlockViewModel(ISegment model)
        {
            this.Model = model;
        }

        public ISegment Model { get; }

        public string ToolTip => this.Model.ToolTip;

        public event Action<ISegment> Toggled;

        public void OnToggle()
        {
            Toggled?.Invoke(this.Model);
        }

        public int Index
        {
            get => this.index;
            set
            {
                // An equal value returns early, so no change notifications fire.
                if (value == this.index)
                {
                    return;
                }

                this.index = value;
                this.NotifyOfPropertyChange(nameof(Index));
                this.NotifyOfPropertyChange(nameof(GridRow));
                this.NotifyOfPropertyChange(nameof(GridColumn));
            }
        }

        /// <summary>
        /// Index 7 gives row 1 and column 2; both are notified together with Index because they
        /// derive from it.
        /// </summary>
        public int GridRow => this.Index / 5;

        public int GridColumn => this.Index % 5;
    }
}
