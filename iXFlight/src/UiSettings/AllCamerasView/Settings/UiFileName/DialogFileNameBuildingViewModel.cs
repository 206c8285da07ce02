/*
 * Backs the file-name building dialog as a Caliburn.Micro conductor that keeps all its block view
 * models active together. Activate marks the owning FileNameBuildingViewModel as driven from the
 * dialog and runs ResetAction, and Deactivate clears that mark. GenerateTextAction runs both when
 * assigned and when the view attaches, so text is produced whichever of the two happens last.
 */
using iXFlight.Resources;

namespace iXFlight.UiSettings.AllCamerasView.Settings.UiFileName
{
    using System;
    using Caliburn.Micro;
    using P1Infrastructure.DataEvents;
    using P1WindowsFoundation.FileNameBuilder.Segments;

    internal class DialogFileNameBuildingViewModel : Conductor<FileNameBuildingBlockViewModel>.Collection.AllActive
    {
        private Action _generateTextAction;
        /// <summary>
        /// The checkbox writes this shared event's Data directly, so each toggle takes effect at
        /// once.
        /// </summary>
        private readonly DataEvent<bool> _constantFileNameLength;

        public DialogFileNameBuildingViewModel(FileNameBuildingViewModel owner, DataEvent<bool> constantFileNameLength)
        {
            this.Owner = owner;
            _constantFileNameLength = constantFileNameLength;
        }

        public Action ResetAction { get; set; }

        public FileNameBuildingViewModel Owner { get; set; }

        public Action GenerateTextAction
        {
            get
            {
                return this._generateTextAction;
            }

            set
            {
                // Set raises change notification before the new action runs; assigning null only
                // stores it.
                this.Set(ref this._generateTextAction, value);
                this._generateTextAction?.Invoke();
            }
        }

        public bool IsConstantLengthChecked
        {
            get => this._constantFileNameLength.Data;
            set => this._constantFileNameLength.Data = value;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // Covers an action that was assigned before any view existed.
            this.GenerateTextAction?.Invoke();
        }

        public void Activate()
        {
            this.Owner.CalledFromDialog = true;
            this.ResetAction?.Invoke();
        }

        public void Deactivate()
        {
            this.Owner.CalledFromDialog = false;
        }
    }
}
