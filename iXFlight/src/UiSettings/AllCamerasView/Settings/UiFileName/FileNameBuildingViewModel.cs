/*
 * Editor presenter for one camera's file name pattern. It wraps every available segment as a
 * toggleable block item and keeps the service's building list in the shape text, block, text, ...,
 * text. Key presses, text changes and toggles from the view edit that list, and each completed
 * change serializes the used blocks into the blocks data event. Incoming changes of that event are
 * deserialized back unless they match the current list. A mutable block is edited by putting a
 * FreeTextCounterSegment placeholder in its slot until ExitEditing copies the text back.
 * Visibility follows the setting's access level and the three Show flags.
 */
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;
using System.Windows.Threading;
using iXFlight.Resources.CustomControls;
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.Segments;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using Caliburn.Micro;
using System;

using iXFlight.EventGroups;
using static iXFlight.EventGroups.UiConfigurationEventGroup;
namespace iXFlight.UiSettings.AllCamerasView.Settings.UiFileName
{
    /// <summary>
    /// Edit Presenter for the file name building block editor
    /// </summary>
    internal class FileNameBuildingViewModel
        : Conductor<FileNameBuildingBlockViewModel>.Collection.AllActive
            , IIsAdvancedSetting
            , IDataEventHandler
    {
        /// <summary>
        /// Characters refused while typing: the platform's invalid file name characters plus the
        /// space character, built once and shared by all instances.
        /// </summary>
        private static readonly char[] InvalidCharacters;
        static FileNameBuildingViewModel()
        {
            var invalidChars = Path.GetInvalidFileNameChars().ToList();
            invalidChars.Add(' ');
            InvalidCharacters = invalidChars.ToArray();
        }

        /// <summary>
        /// Position of the edit placeholder in the building list; -1 means no edit is in progress.
        /// </summary>
        private int _editingIndex = -1;

        /// <summary>
        /// Index in the building list of the focused item, set by the view through
        /// OnActiveItemChanged and by arrow-key navigation.
        /// </summary>
        private int _activeIndex;

        private DialogFileNameBuildingViewModel _fileNameDialog;

        /// <summary>
        /// Enum to switch event handling
        /// </summary>
        private enum EventId
        {
            kFileNameChanged
            , kAccessLevelChanged
        }

        private UiConfigurationEventGroup.SettingAccessLevels _accessLevelSetting;

        private bool _showAdvancedSettings;
        private bool _showProtectedSettings;
        private bool _showServiceSettings;

        /// <summary>
        /// Keep track of the editing segment. Using the index will not work properly because of the mutable live example computations
        /// </summary>
        private IMutableSegment _editingSegment;

        #region events

        /// <summary>
        /// Holds this camera's serialized used blocks. It is written after each list change and
        /// subscribed to, so writes from outside reach the service.
        /// </summary>
        private DataEvent<string> _fileNameBlocksDataEvent;
        /// <summary>
        /// Shared serialized pattern used to copy one camera's pattern to the others.
        /// OnApplyToAllCameras writes it, and OnFileNameSynced reads it.
        /// </summary>
        private DataEvent<string> _syncFileNameDataEvent;
        private readonly DataEvent<bool> _constantFileNameLength;
        private readonly SettingsElement _settingsElement;
        /// <summary>
        /// Access level event of the blocks setting. It is subscribed only when the blocks event is
        /// a SettingsDataEvent and stays null otherwise.
        /// </summary>
        private DataEvent<UiConfigurationEventGroup.SettingAccessLevels> _levelEvent;

        #endregion

        #region Construction

        /// <summary>
        /// The steps run in a fixed order. The stored pattern is deserialized into the service
        /// first, then ValidateItems restores the text/block alternation, and only then are the
        /// blocks wrapped into items. An empty stored string leaves the service's list as it is.
        /// BlockList is captured before deserialization.
        /// </summary>
        public FileNameBuildingViewModel(
            IFileNameBuildingService fileNameBuildingService,
            DataEvent<string> fileNameBlocksDataEvent,
            DataEvent<string> syncFileNameDataEvent,
            DataEvent<bool> constantFileNameLength,
            SettingsElement settingsElement)
        {
            Service = fileNameBuildingService;
            BlockList = Service.GetAllBlocks();

            _fileNameBlocksDataEvent = fileNameBlocksDataEvent;
            _syncFileNameDataEvent = syncFileNameDataEvent;
            _constantFileNameLength = constantFileNameLength;
            _settingsElement = settingsElement;

            Title = _settingsElement.SettingName;

            if (_fileNameBlocksDataEvent.Data != "")
            {
                Service.DeserializeBlocks(_fileNameBlocksDataEvent.Data);
            }

            ValidateItems();

            var models = Service.GetAllBlocks();

            if (models != null)
            {
                WrapItems(models);
            }

            Service.FileNameSynced += OnFileNameSynced;

            // Data event callbacks go through a dispatcher built on the constructing thread's
            // Dispatcher at Normal priority. They arrive in HandleDataEvent with the EventId as
            // client id.
            var dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _fileNameBlocksDataEvent.Subscribe(dispatcher, (int)EventId.kFileNameChanged);

            //access events
            if (_fileNameBlocksDataEvent is SettingsDataEvent<string> settingsDataEvent)
            {
                _levelEvent = settingsDataEvent.AccessLevelEvent;
                _levelEvent.Subscribe(dispatcher, (int)EventId.kAccessLevelChanged);
                // The starting access level is taken from the settings event and mirrored into the
                // settings element.
                AccessLevelSetting = settingsDataEvent.Level;
                _settingsElement.AccessLevelSetting = AccessLevelSetting;
            }
        }

        #endregion

        #region Presenter State/Event Handlers

        /// <summary>
        /// Routes keys for the focused item. Inside a text segment, Backspace at caret 0 removes
        /// the block before it, Delete at the text's end removes the block after it, and other keys
        /// go on to normal typing. On a block, the arrows move focus, Backspace or Delete remove
        /// the block, and Enter opens a mutable block for editing. Every key except Tab is then
        /// marked handled, so no text is typed into a block.
        /// </summary>
        public void OnPreviewKeyDown(KeyEventArgs e)
        {
            var activeSegmentIndex = ActiveIndex;
            var buildingList = Service.BuildingList;
            if (activeSegmentIndex < 0 || activeSegmentIndex >= buildingList.Count)
            {
                return;
            }

            if (e.Key == Key.Tab)
            {
                return;
            }

            // While a block is being edited, only Escape and Enter are acted on, and both end the
            // edit. All other keys are left to the text box.
            if (InItemEditMode())
            {
                if (e.Key == Key.Escape || e.Key == Key.Enter)
                {
                    Dispatcher.CurrentDispatcher.Invoke(ExitEditing);
                }
                return;
            }

            var segmentToManipulate = buildingList[activeSegmentIndex];

            if (segmentToManipulate is FreeTextSegment)
            {
                if (e.Key == Key.Back)
                {
                    // The caret position comes from whichever host the editor runs in, the dialog
                    // or the inline view, through the delegate that host supplied.
                    var itemCaretIndex = 0;
                    if (CalledFromDialog)
                    {
                        itemCaretIndex = GetItemCaretIndexFuncFromDialog(activeSegmentIndex);
                    }
                    else
                    {
                        itemCaretIndex = GetItemCaretIndexFunc(activeSegmentIndex);
                    }


                    // Example: with [T"ab", Date, T"cd"] and focus on index 2 at caret 0, index 1
                    // (Date) is removed and its neighbours merge into T"abcd".
                    if (itemCaretIndex == 0 && activeSegmentIndex > 0)
                    {
                        activeSegmentIndex--;
                        segmentToManipulate = buildingList[activeSegmentIndex];
                        RemoveBlock(segmentToManipulate);
                        e.Handled = true;
                    }
                }

                if (e.Key == Key.Delete)
                {
                    var itemCaretIndex = 0;
                    if (CalledFromDialog)
                    {
                        itemCaretIndex = GetItemCaretIndexFuncFromDialog(activeSegmentIndex);
                    }
                    else
                    {
                        itemCaretIndex = GetItemCaretIndexFunc(activeSegmentIndex);
                    }

                    // The caret equals the text length only when it sits at the end of this
                    // segment, so Delete there removes the following block.
                    if (itemCaretIndex == segmentToManipulate.DisplayName.Length && activeSegmentIndex + 1 < buildingList.Count)
                    {
                        activeSegmentIndex++;
                        segmentToManipulate = buildingList[activeSegmentIndex];
                        RemoveBlock(segmentToManipulate);
                        e.Handled = true;
                    }
                }
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                    // Navigation is clamped to the list bounds: Left at index 0 and Right on the
                    // last item leave focus where it is.
                    ActiveIndex = Math.Max(0, ActiveIndex - 1);
                    break;
                case Key.Right:
                    ActiveIndex = Math.Min(buildingList.Count - 1, ActiveIndex + 1);
                    break;
                case Key.Back:
                case Key.Delete:
                    RemoveBlock(segmentToManipulate);
                    break;
                case Key.Enter:
                    if (segmentToManipulate is IMutableSegment mutableSegment)
                    {
                        EnterEditing(mutableSegment);
                    }
                    break;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Applies a batch of text edits reported by the view. Edits inside text segments change
        /// their content. A removal that touches a block marks the whole block for removal, which
        /// happens after the loop so the indices of later changes still match the list. An
        /// out-of-range index, or an edit outside the item being edited, ends the handler at once
        /// and skips pending removals and notification. Only when something changed is the
        /// list-changed event raised and the pattern serialized.
        /// </summary>
        public void OnItemTextChanged(ItemTextChangedRoutedEventArgs e)
        {
            var buildingList = Service.BuildingList;
            bool changedSomething = false;
            List<ISegment> segmentsToRemove = new List<ISegment>();
            foreach (var change in e.Changes)
            {
                var activeSegmentIndex = change.ActiveIndex;
                if (activeSegmentIndex < 0 || activeSegmentIndex >= buildingList.Count ||
                    (InItemEditMode() && activeSegmentIndex != EditingIndex))
                { 
                    return; 
                }

                var segmentToManipulate = buildingList[activeSegmentIndex];
                if (segmentToManipulate is not FreeTextSegment textSegment)
                {
                    if (change.RemovedLength > 0)
                    {
                        segmentsToRemove.Add(segmentToManipulate);
                        changedSomething = true;
                    }

                    continue;
                }

                changedSomething |= ApplyTextChange(textSegment, change);
            }

            foreach (var segment in segmentsToRemove)
            {
                RemoveBlock(segment);
            }

            if (changedSomething)
            {
                Service.RaiseBuildingListChangedEvent();
                _fileNameBlocksDataEvent.Data = Service.SerializeUsedBlocks();
            }
        }

        /// <summary>
        /// Losing focus during a block edit ends the edit, the same as Escape or Enter.
        /// </summary>
        public void OnLostFocus()
        {
            if (InItemEditMode())
            {
                Dispatcher.CurrentDispatcher.Invoke(ExitEditing);
            }
        }

        public void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Typed text containing any refused character is rejected whole by marking the event
            // handled.
            e.Handled = !TextAllowed(e.Text);
        }

        public void OnActiveItemChanged(ActiveItemChangedRoutedEventArgs e)
        {
            var activeIndex = e.ActiveIndex;
            ActiveIndex = activeIndex;
            var buildingList = Service.BuildingList;
            if (activeIndex >= buildingList.Count || activeIndex < 0)
            {
                return;
            }

            var segmentModel = buildingList[activeIndex];
            // Whole-block selection is requested for every item except free-text segments, where
            // the caret can be placed inside the text.
            e.SelectBlock = !(segmentModel is FreeTextSegment);
        }

        public void EnterPopup(object sender)
        {
            if (GetView() is not FileNameBuildingView view)
            {
                return;
            }

            if (view.FindResource("PopupMenu") is ContextMenu context)
            {
                context.PlacementTarget = sender as UIElement;
                context.IsOpen = true;
            }
        }

        /// <summary>
        /// Shows the dialog editor inside an OK popup. When the popup task completes, the dialog is
        /// deactivated and the text is generated again.
        /// </summary>
        public void OnOpenEditor()
        {
            FileNameDialog.Activate();

            PopupMessage.ShowOkWithContent("File Name Builder", FileNameDialog, GenerateTextAction)
                .ContinueWith(t =>
                {
                    FileNameDialog.Deactivate();
                    GenerateTextAction();
                });
        }

        public void OnRestoreToDefault()
        {
            Service.SetToDefault();
        }

        public void OnApplyToAllCameras()
        {
            // Publishes this camera's serialized used blocks on the shared sync event.
            _syncFileNameDataEvent.Data = Service.SerializeUsedBlocks();
        }

        public void OnChangeSettingLevel(int level)
        {
            if (_fileNameBlocksDataEvent is SettingsDataEvent<string> settingsDataEvent)
            {
                // The int from the view is cast to SettingAccessLevels and written to the settings
                // event, then mirrored locally and into the settings element.
                settingsDataEvent.Level = (UiConfigurationEventGroup.SettingAccessLevels)level;
                AccessLevelSetting = settingsDataEvent.Level;
                _settingsElement.AccessLevelSetting = AccessLevelSetting;
            }
        }

        /// <summary>
        /// Triggered by FileNameBuildingService
        /// </summary>
        private void OnFileNameSynced()
        {
            // Restores the list shape, takes over the synced pattern as this camera's own stored
            // pattern, and generates the text again.
            ValidateItems();
            _fileNameBlocksDataEvent.Data = _syncFileNameDataEvent.Data;
            GenerateTextAction();
        }

        #endregion

        #region View Model Methods

        /// <summary>
        /// Wraps each segment in an item view model whose Index is its position in the given
        /// sequence, and hooks its Toggled event.
        /// </summary>
        private void WrapItems(IEnumerable<ISegment> models)
        {
            var activeIndex = 0;
            foreach (var model in models)
            {
                var wrapped = new FileNameBuildingBlockViewModel(model);
                wrapped.Index = activeIndex++;
                wrapped.Toggled += OnItemToggled;
                Items.Add(wrapped);
            }
        }

        /// <summary>
        /// Switches a block in or out of the building list. An active edit is ended first, the
        /// block is removed if in use and added otherwise, then the list shape is restored and the
        /// pattern serialized. This is an async void handler with no caller to observe failures, so
        /// exceptions are logged as warnings.
        /// </summary>
        private async void OnItemToggled(ISegment segment)
        {
            try
            {
                if (InItemEditMode())
                {
                    await ExitEditing();
                    ValidateItems();
                }
                if (segment.IsInUse)
                {
                    RemoveBlock(segment);
                }
                else
                {
                    AddBlock(segment);
                }

                ValidateItems();
                _fileNameBlocksDataEvent.Data = Service.SerializeUsedBlocks();
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to add or delete a block. Exception: {e.Message}");
            }
        }

        private bool TextAllowed(string text)
        {
            foreach (var ch in text)
            {
                if (InvalidCharacters.Contains(ch))
                {
                    return false;
                }
            }

            return true;
        }

        private bool InItemEditMode()
        {
            // Edit mode needs both a remembered segment and a non-negative EditingIndex.
            return _editingSegment != null && EditingIndex >= 0;
        }


        /// <summary>
        /// Applies one edit to a text segment at LocalOffset and returns whether the content
        /// changed. A removal happens only when its whole range fits; for example, offset 2 and
        /// length 3 on "abcde" gives "ab". An insertion needs the offset to be at most the text
        /// length, so offset 5 on "abcde" appends.
        /// </summary>
        private bool ApplyTextChange(FreeTextSegment textSegment, ItemTextChange change)
        {
            // index range check is done outside
            var currentText = textSegment.MutableContent;
            if (change.LocalOffset < 0 || currentText == null)
            {
                return false;
            }

            var result = false;
            if (change.RemovedLength > 0 && change.LocalOffset + change.RemovedLength <= currentText.Length)
            {
                textSegment.MutableContent = currentText.Remove(change.LocalOffset, change.RemovedLength);
                result = true;
            }

            if (!String.IsNullOrEmpty(change.AddedText) && change.LocalOffset <= currentText.Length)
            {
                textSegment.MutableContent = currentText.Insert(change.LocalOffset, change.AddedText);
                result = true;
            }

            return result;
        }

        #endregion

        #region Item List Modification

        /// <summary>
        /// Inserts a block at the caret by splitting the text segment there. Example: with focus on
        /// T"abcd" at index 0 and caret 2, that segment becomes T"ab" and the remainder is "cd". A
        /// new T"cd" is inserted at index 1, then the block at index 1, giving [T"ab", block,
        /// T"cd", ...]. When the focused item is a block, the text after it is split at position 0,
        /// so the new block lands after the focused one with an empty text between them.
        /// </summary>
        private async void AddBlock(ISegment item)
        {
            try
            {
                if (InItemEditMode())
                {
                    await ExitEditing();
                }

                var buildingList = Service.BuildingList;

                string remainingText = "";
                ActiveIndex = Math.Clamp(ActiveIndex, 0, buildingList.Count - 1);

                int activeIndex = ActiveIndex;
                if (activeIndex >= 0)
                {
                    int itemCaretIndex = 0;
                    if (CalledFromDialog)
                    {
                        itemCaretIndex = GetItemCaretIndexFuncFromDialog(activeIndex);
                    }
                    else
                    {
                        itemCaretIndex = GetItemCaretIndexFunc(activeIndex);
                    }

                    if (buildingList[activeIndex] is not FreeTextSegment currentTextItem)
                    {
                        currentTextItem = buildingList[++activeIndex] as FreeTextSegment;
                        itemCaretIndex = 0;
                    }

                    var currentText = currentTextItem.MutableContent;
                    currentTextItem.MutableContent = currentText.Substring(0, itemCaretIndex);
                    remainingText = currentText.Substring(itemCaretIndex,
                        currentText.Length - itemCaretIndex);
                    activeIndex++;
                }

                // The remainder text is inserted first and the block second at the same index,
                // which pushes the remainder one place right, so the block ends up between the two
                // halves.
                Service.AddBlock(new FreeTextSegment { MutableContent = remainingText },
                    Math.Max(activeIndex, 0));

                Service.AddBlock(item, Math.Max(activeIndex, 0));
                item.IsInUse = true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"AddBlock exception: {e.Message}");
            }
        }

        /// <summary>
        /// Removes a block and joins the text segments on both sides into the one before it.
        /// Example: [T"ab", Date, T"cd"] becomes [T"abcd"]. The first RemoveAt drops the block, and
        /// the second drops the following text, which has shifted into the same index. A segment
        /// not found in the list is only marked unused. Exceptions are logged as warnings.
        /// </summary>
        private async void RemoveBlock(ISegment item)
        {
            try
            {
                if (InItemEditMode())
                {
                    await ExitEditing();
                    ValidateItems();
                }

                var buildingList = Service.BuildingList;

                var index = buildingList.IndexOf(item);
                if (index < 0)
                {
                    item.IsInUse = false; // FreeText segments can be missing
                    return;
                }

                var before = buildingList[index - 1] as FreeTextSegment;
                var after = buildingList[index + 1] as FreeTextSegment;
                before.MutableContent += after.MutableContent;

                buildingList.RemoveAt(index);
                item.IsInUse = false;

                buildingList.RemoveAt(index);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"RemoveBlock Exception: {e.Message}");
            }
        }

        /// <summary>
        /// Restores the rule that the list starts and ends with a free-text segment and alternates
        /// text and block. It merges runs of adjacent text segments and inserts empty ones wherever
        /// a block lacks a text neighbour. Example: [Date, Counter] becomes [T, Date, T, Counter,
        /// T], and [T"a", T"b", Date] becomes [T"ab", Date, T].
        /// </summary>
        private void ValidateItems()
        {
            var buildingList = Service.BuildingList;
            var firstItem = buildingList.FirstOrDefault() as FreeTextSegment;
            if (firstItem == null)
            {
                firstItem = new FreeTextSegment();
                buildingList.Insert(0, firstItem);
            }

            // i points just past the current text segment. Merging a text segment keeps i in
            // place, while a block moves i on by two, past the block and the text that must follow
            // it.
            var i = 1;
            var trailing = buildingList.Count > i ? buildingList[i] : null;
            while (trailing != null)
            {
                if (trailing is FreeTextSegment textSegment)
                {
                    firstItem.MutableContent += textSegment.MutableContent;
                    buildingList.Remove(trailing);
                    trailing = buildingList.Count > i ? buildingList[i] : null;
                }
                else
                {
                    i++;
                    firstItem = buildingList.Count > i ? buildingList[i] as FreeTextSegment : null;
                    if (firstItem == null)
                    {
                        firstItem = new FreeTextSegment();
                        buildingList.Insert(i, firstItem);
                    }

                    i++;
                    trailing = buildingList.Count > i ? buildingList[i] : null;
                }
            }
        }

        #endregion

        #region Properties

        public string NameBlocks { get; set; }

        public int CurrentIndex { get; set; }

        public int EditingIndex
        {
            get => _editingIndex;
            // Raises a property change through Set, so bindings see when editing starts or ends.
            private set => Set(ref _editingIndex, value);
        }

        public int ActiveIndex
        {
            get => _activeIndex;
            set => Set(ref _activeIndex, value);
        }

        public IReadOnlyCollection<ISegment> BuildingOptions => Service.GetAllBlocks();
        public IReadOnlyCollection<ISegment> BlockList { get; }

        /// <summary>
        /// Maps an item index to the caret offset inside that item for the inline editor.
        /// GetItemCaretIndexFuncFromDialog is used instead when CalledFromDialog is true.
        /// </summary>
        public Func<int, int> GetItemCaretIndexFunc { get; set; }

        public Func<int, int> GetItemCaretIndexFuncFromDialog { get; set; }

        public bool CalledFromDialog { get; set; }

        public Action GenerateTextAction { get; set; }

        public IFileNameBuildingService Service { get; set; }

        /// <summary>
        /// Created on first access and then reused; it gets this view model and the constant-length
        /// event.
        /// </summary>
        public DialogFileNameBuildingViewModel FileNameDialog => _fileNameDialog ??= new DialogFileNameBuildingViewModel(this, _constantFileNameLength);

        public bool IsSectionStart { get; set; }
        public bool IsSectionEnd { get; set; }

        #endregion

        #region IIsAdvancedSetting implementation

        public event EventHandler<UiConfigurationEventGroup.SettingAccessLevels> AccessLevelChanged;

        public UiConfigurationEventGroup.SettingAccessLevels AccessLevelSetting
        {
            get => _accessLevelSetting;
            set
            {
                // AccessLevelAsInt and AccessLevelChanged are updated only when the value actually
                // differs, but IsVisible is always refreshed.
                if (Set(ref _accessLevelSetting, value))
                {
                    AccessLevelAsInt = (int)_accessLevelSetting;
                    AccessLevelChanged?.Invoke(this, _accessLevelSetting);
                }

                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool ShowAdvancedSettings
        {
            get => _showAdvancedSettings;
            set
            {
                _showAdvancedSettings = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool ShowProtectedSettings
        {
            get => _showProtectedSettings;
            set
            {
                _showProtectedSettings = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool ShowServiceSettings
        {
            get => _showServiceSettings;
            set
            {
                _showServiceSettings = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool ShowAccessLevels { get; set; }

        /// <summary>
        /// Hidden when the level is Advanced, Company or Service and the matching flag (advanced,
        /// protected, service) is off; every other level is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Advanced &&
                    !_showAdvancedSettings)
                {
                    return false;
                }

                if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Company &&
                    !_showProtectedSettings)
                {
                    return false;
                }

                if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Service &&
                    !_showServiceSettings)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        public string Title { get; set; }

        public int AccessLevelAsInt { get; private set; }

        /// <summary>
        /// Ends a block edit. The placeholder's text is copied into the real segment, and that
        /// segment goes back into its slot. If the slot holds no text segment, the method returns
        /// without clearing the edit state. After a 50 ms pause the edit state is cleared, focus
        /// returns to the edited position, and the pattern is serialized.
        /// </summary>
        private async Task ExitEditing()
        {
            var buildingList = Service.BuildingList;
            if (EditingIndex <= buildingList.Count)
            {
                var inEdit = buildingList[EditingIndex] as FreeTextSegment;
                if (inEdit == null)
                {
                    return;
                }

                _editingSegment.MutableContent = inEdit.MutableContent;
                buildingList.RemoveAt(EditingIndex);
                buildingList.Insert(EditingIndex, _editingSegment);
            }

            await Task.Delay(50);

            _editingSegment = null;
            var activeCpy = EditingIndex;
            EditingIndex = -1;
            ActiveIndex = activeCpy;

            _fileNameBlocksDataEvent.Data = Service.SerializeUsedBlocks();
        }

        /// <summary>
        /// Starts editing a mutable block by putting a FreeTextCounterSegment with the same content
        /// into its slot, so the view treats it as editable text. The real segment is kept in
        /// _editingSegment so ExitEditing can put it back. Edit mode counts as on only after the 50
        /// ms pause has set both indexes.
        /// </summary>
        private async void EnterEditing(IMutableSegment item)
        {
            var buildingList = Service.BuildingList;
            var editingIndex = buildingList.IndexOf(item);
            buildingList.RemoveAt(editingIndex);

            buildingList.Insert(editingIndex, new FreeTextCounterSegment() { MutableContent = item.MutableContent });

            await Task.Delay(50);

            ActiveIndex = editingIndex;
            EditingIndex = editingIndex;
            _editingSegment = item;
        }

        #region IDataEventHandler implementation

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kFileNameChanged:
                    {
                        // The list is deserialized only when the incoming pattern differs from the
                        // service's own serialization, so the writes this class makes after each
                        // edit do not rebuild the list they came from.
                        if (Service.SerializeUsedBlocks() != _fileNameBlocksDataEvent.Data)
                        {
                            Service.DeserializeBlocks(_fileNameBlocksDataEvent.Data);
                        }

                        break;
                    }
                case EventId.kAccessLevelChanged:
                    {
                        // An equal level is ignored; otherwise it is applied and mirrored into the
                        // settings element.
                        if (AccessLevelSetting == _levelEvent.Data)
                        {
                            break;
                        }

                        AccessLevelSetting = _levelEvent.Data;
                        _settingsElement.AccessLevelSetting = AccessLevelSetting;
                        break;
                    }
            }
        }

        #endregion
    }
}
