/*
 * Backs the end-of-flight dialog. Its four checkbox properties read and write flags held directly
 * on the post-flight event group, so the choices live there and not in this view model. On
 * activation it lists the machine's drive names and selects the one matching the drive name
 * already stored in the event group, falling back to the first drive. Setting the selected index
 * writes the chosen drive name back to the event group. Start runs the supplied end-of-flight
 * callback and then closes the dialog; Cancel only closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.UiReplan
{
    class EndOfFlightDialogViewModel : Screen
    {
        private readonly PostFlightEventGroup _postFlightEventGroup;
        private readonly Action _onEndOfFlightProcedure;
        /// <summary>
        /// Starts at 0, so the first listed drive is the default when no drive name has been stored
        /// yet.
        /// </summary>
        private int _driveSelectedIndex = 0;

        public EndOfFlightDialogViewModel(PostFlightEventGroup postFlightEventGroup, Action onEndOfFlightProcedure)
        {
            _postFlightEventGroup = postFlightEventGroup;            
            _onEndOfFlightProcedure = onEndOfFlightProcedure;
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            try
            {
                var driveInfo = System.IO.DriveInfo.GetDrives();
                DrivesItems = driveInfo.Select(d => d.Name).ToList();

                // When no drive name is stored, assigning the current index to itself still runs
                // the setter, which stores that drive's name, for example the first drive at index
                // 0.
                if (_postFlightEventGroup.EndOfFlightCopyDataToDriveName.Data == "")
                {
                    DriveSelectedIndex = DriveSelectedIndex;
                }
                else
                {
                    var driveIndex = DrivesItems.IndexOf(_postFlightEventGroup.EndOfFlightCopyDataToDriveName.Data);
                    // IndexOf returns -1 for a stored name that is not among the current drives,
                    // and the selection then falls back to the first drive.
                    DriveSelectedIndex = driveIndex > -1 ? driveIndex : 0;
                }
            }
            catch (Exception e)
            {
                // If listing the drives fails, DrivesItems keeps its previous value (null on the
                // first activation) and the index is left unchanged.
                Logger.LogWarning($"Failed getting available drives. {e.Message}");
            }

            return base.OnActivateAsync(cancellationToken);
        }

        public void OnStart()
        {
            // The callback runs while the dialog is still open; the close is requested afterwards
            // and its task is not awaited.
            _onEndOfFlightProcedure.Invoke();
            TryCloseAsync();
        }

        public void OnCancel()
        {
            TryCloseAsync();
        }

        // --------------------- Properties ---------------------

        public bool EndOfFlightGenerateReportIsChecked
        {
            get => _postFlightEventGroup.EndOfFlightGenerateReport.Data;
            set => _postFlightEventGroup.EndOfFlightGenerateReport.Data = value;
        }

        public bool EndOfFlightDistributeZipsIsChecked
        {
            get => _postFlightEventGroup.EndOfFlightCopyDataToDrive.Data;
            set => _postFlightEventGroup.EndOfFlightCopyDataToDrive.Data = value;
        }

        public bool EndOfFlightArchiveMissionsIsChecked
        {
            get => _postFlightEventGroup.EndOfFlightArchiveMissions.Data;
            set => _postFlightEventGroup.EndOfFlightArchiveMissions.Data = value;
        }

        public bool EndOfFlightApplicationShutdownIsChecked
        { 
            get => _postFlightEventGroup.EndOfFlightApplicationShutdown.Data;
            set => _postFlightEventGroup.EndOfFlightApplicationShutdown.Data = value;
        }

        public List<string> DrivesItems { get; private set; }
        public int DriveSelectedIndex 
        {
            get => _driveSelectedIndex;
            set
            {
                // Set raises the change notification before the drive name is written to the event
                // group.
                Set(ref _driveSelectedIndex, value);

                try
                {
                    // An index outside the list, or a DrivesItems that is still null, throws here;
                    // the catch then stores an empty drive name and logs a warning.
                    _postFlightEventGroup.EndOfFlightCopyDataToDriveName.Data = DrivesItems[value];
                }
                catch (Exception e)
                {
                    _postFlightEventGroup.EndOfFlightCopyDataToDriveName.Data = "";
                    Logger.LogWarning($"Failed setting drive name drives. {e.Message}");
                }
            }
        }        
    }
}
