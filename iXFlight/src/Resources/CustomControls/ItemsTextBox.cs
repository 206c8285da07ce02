/*
 * Shows the items of a bound collection as one concatenated text in a TextBox and maps caret,
 * selection and typed edits back onto individual items. Each item becomes an ItemWrapper holding
 * its display text, its start offset in the full text and a remembered caret offset.
 * GenerateWrappers rebuilds that list and the Text from ItemsSource whenever the source, its
 * collection or DisplayMemberPath changes. Caret moves make the item under the caret the
 * ActiveIndex and raise ActiveItemChanged. Typed edits are split into per-item ItemTextChange
 * records and raised as ItemTextChanged, after which the text is rebuilt from the items. The flags
 * _stopEvents and _updateMode keep the control's own text and selection updates, and the source's
 * reactions, from feeding back into these handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CaptureEngine;

namespace iXFlight.Resources.CustomControls
{
    public class ItemsTextBox : TextBox
    {
        /// <summary>
        /// Bubbles up the tree; handlers get the new ActiveIndex and may set SelectBlock so the
        /// whole item is selected instead of only placing the caret.
        /// </summary>
        public static readonly RoutedEvent ActiveItemChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ActiveItemChanged), RoutingStrategy.Bubble, typeof(ActiveItemChangedRoutedHandler), typeof(ItemsTextBox));

        public event RoutedEventHandler ActiveItemChanged
        {
            add => AddHandler(ActiveItemChangedEvent, value);
            remove => RemoveHandler(ActiveItemChangedEvent, value);
        }

        private void RaiseActiveItemChanged(ActiveItemChangedRoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Raised once per user edit, carrying the edit split into per-item changes; collection
        /// changes made during it are ignored and the text is rebuilt from the items afterwards.
        /// </summary>
        public static readonly RoutedEvent ItemTextChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ItemTextChanged), RoutingStrategy.Bubble, typeof(ItemTextChangedRoutedHandler), typeof(ItemsTextBox));

        public event RoutedEventHandler ItemTextChanged
        {
            add => AddHandler(ItemTextChangedEvent, value);
            remove => RemoveHandler(ItemTextChangedEvent, value);
        }

        private void RaiseItemTextChanged(ItemTextChangedRoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Any object may be set, but only an INotifyCollectionChanged source is watched; a plain
        /// IEnumerable is read only when the wrappers are rebuilt.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(
            typeof(ItemsTextBox), new PropertyMetadata(ItemsSourcePropertyChanged));

        private static void ItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsTextBox)d).ItemsSourceChanged(e.OldValue as INotifyCollectionChanged,
                e.NewValue as INotifyCollectionChanged);
        }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty DisplayMemberPathProperty =
            ItemsControl.DisplayMemberPathProperty.AddOwner(typeof(ItemsTextBox),
                new PropertyMetadata(DisplayMemberPathPropertyChanged));

        /// <summary>
        /// A new path changes every item's display text, so the whole wrapper list and text are
        /// rebuilt.
        /// </summary>
        private static void DisplayMemberPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemsTextBox = (ItemsTextBox)d;
            itemsTextBox.GenerateWrappers();
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        /// <summary>
        /// Index into the wrapper list, -1 by default; its callback runs only when the value really
        /// changes, which is why OnSelectionChanged calls ActiveIndexChanged directly for a
        /// repeated index.
        /// </summary>
        public static readonly DependencyProperty ActiveIndexProperty = DependencyProperty.Register(
            "ActiveIndex", typeof(int), typeof(ItemsTextBox), new PropertyMetadata(-1, ActiveIndexPropertyChanged));

        private static void ActiveIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsTextBox)d).ActiveIndexChanged((int)e.OldValue, (int)e.NewValue);
        }

        public int ActiveIndex
        {
            get => (int)GetValue(ActiveIndexProperty);
            set => SetValue(ActiveIndexProperty, value);
        }

        /// <summary>
        /// Filled with Reset on first load, so whoever reads this property can rebuild the text and
        /// move the caret to the end.
        /// </summary>
        public static readonly DependencyProperty ResetActionProperty = DependencyProperty.Register(
            "ResetAction", typeof(Action), typeof(ItemsTextBox), new PropertyMetadata(default(Action)));

        public Action ResetAction
        {
            get => (Action)GetValue(ResetActionProperty);
            set => SetValue(ResetActionProperty, value);
        }

        /// <summary>
        /// Filled with GetItemCaret on first load; maps an item index to the caret offset
        /// remembered inside that item, or -1.
        /// </summary>
        public static readonly DependencyProperty GetItemCaretIndexFuncProperty = DependencyProperty.Register(
            "GetItemCaretIndexFunc", typeof(Func<int, int>), typeof(ItemsTextBox), new PropertyMetadata(default(Func<int, int>)));

        public Func<int, int> GetItemCaretIndexFunc
        {
            get => (Func<int, int>)GetValue(GetItemCaretIndexFuncProperty);
            set => SetValue(GetItemCaretIndexFuncProperty, value);
        }

        /// <summary>
        /// Filled on first load with a delegate that runs Reset synchronously through the control's
        /// Dispatcher, so it can be called from a thread other than the UI thread.
        /// </summary>
        public static readonly DependencyProperty GenerateTextActionProperty = DependencyProperty.Register(
            "GenerateTextAction", typeof(Action), typeof(ItemsTextBox), new PropertyMetadata(default(Action)));

        public Action GenerateTextAction
        {
            get => (Action)GetValue(GenerateTextActionProperty);
            set => SetValue(GenerateTextActionProperty, value);
        }

        /// <summary>
        /// -1 means no item is being edited; a value of 0 or more confines caret and selection to
        /// that item and must be a valid wrapper index while set, because FindItemAtCursor indexes
        /// the list with it unchecked.
        /// </summary>
        public static readonly DependencyProperty EditingItemIndexProperty = DependencyProperty.Register(
            "EditingItemIndex", typeof(int), typeof(ItemsTextBox), new PropertyMetadata(-1));

        public int EditingItemIndex
        {
            get => (int)GetValue(EditingItemIndexProperty);
            set => SetValue(EditingItemIndexProperty, value);
        }

        public bool ItemEditMode => EditingItemIndex >= 0;

        static ItemsTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemsTextBox), new FrameworkPropertyMetadata(typeof(ItemsTextBox)));
        }

        /// <summary>
        /// Kept in item order; the StartIndex values are running sums of lengths, so the wrappers
        /// tile Text with no gaps or separators.
        /// </summary>
        private readonly List<ItemWrapper> _itemWrappers = new List<ItemWrapper>();

        public ItemsTextBox()
        {
            Loaded += ItemsTextBox_Loaded;

            _toolTip = new ToolTip();
            ToolTip = _toolTip;
        }

        private void ItemsTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the delegates are assigned only on the first Loaded, even if
            // the control is loaded again.
            Loaded -= ItemsTextBox_Loaded;

            GetItemCaretIndexFunc = GetItemCaret;

            ResetAction = Reset;

            GenerateTextAction = () =>
            {
                Dispatcher.Invoke((Action)delegate
                {
                    Reset();
                });
            };
        }

        /// <summary>
        /// Rebuilds the text and puts the caret at the end of the last item. With no items only
        /// the text is rebuilt.
        /// </summary>
        private void Reset()
        {
            GenerateWrappers();
            if (_itemWrappers.Count == 0)
                return;
            // Setting ActiveIndex raises ActiveItemChanged and clamps the caret into the last item
            // when the index changes; the caret set below still moves it to that item's end, e.g.
            // items "ab", "cde" give 2 + 3 = 5.
            ActiveIndex = _itemWrappers.Count - 1;
            var lastWrapper = _itemWrappers[ActiveIndex];
            var newCaretIndex = lastWrapper.StartIndex + lastWrapper.Length;
            SetCaretIndex(newCaretIndex);
        }

        private int GetItemCaret(int activeIndex)
        {
            // Out-of-range indices, including the default -1, return -1 instead of throwing.
            if (activeIndex < 0 || activeIndex >= _itemWrappers.Count)
                return -1;
            return _itemWrappers[activeIndex].CaretIndex;
        }

        private void SetCaretIndex(int newCaretIndex)
        {
            CaretIndex = newCaretIndex;
        }

        private void ActiveIndexChanged(int oldValue, int newValue)
        {
            // Out-of-range values, such as the initial -1 or an index left over from a longer
            // list, raise no event.
            if (newValue < 0 || newValue >= _itemWrappers.Count)
                return;

            var args = new ActiveItemChangedRoutedEventArgs(ActiveItemChangedEvent);
            // The callback runs after the property is stored, so ActiveIndex already equals
            // newValue here.
            args.ActiveIndex = ActiveIndex;
            RaiseActiveItemChanged(args);

            // The selection and caret changes below re-enter OnSelectionChanged; the flag lets it
            // record the item caret but skip its re-targeting logic.
            _stopEvents = true;
            try
            {
                var wrapper = _itemWrappers[newValue];

                // A handler asked for block selection, so the whole item text is selected and no
                // caret clamping happens.
                if (args.SelectBlock)
                {
                    SelectionStart = wrapper.StartIndex;
                    SelectionLength = wrapper.Length;
                    return;
                }

                // Only a real index change clamps the caret: a caret outside the item moves to its
                // nearer edge, e.g. caret 7 with an item spanning 2 to 5 moves to 5, while a caret
                // inside stays.
                if (oldValue != newValue)
                {
                    SelectionLength = 0;
                    var caret = CaretIndex;

                    if (caret < wrapper.StartIndex)
                    {
                        SetCaretIndex(wrapper.StartIndex);
                    }
                    else if (caret > wrapper.StartIndex + wrapper.Length)
                    {
                        SetCaretIndex(wrapper.StartIndex + wrapper.Length);
                    }
                }
            }
            finally
            {
                _stopEvents = false;
            }
        }

        private void ItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if(oldItems != null)
            {
                // Moves the handler from the old source to the new one so only the current source
                // drives rebuilds.
                oldItems.CollectionChanged -= ItemsChanged;
            }

            if(newItems != null)
            {
                newItems.CollectionChanged += ItemsChanged;
            }

            GenerateWrappers();
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Set while ItemTextChanged handlers run; OnTextChanged rebuilds the wrappers itself
            // afterwards, so collection changes made by those handlers are not handled one by one.
            if (_updateMode)
                return;
            
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    GenerateWrappers();
                    SetActiveAfterAdding(e.NewStartingIndex, e.NewItems.Count);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Old wrappers and caret are copied before the rebuild because
                    // SetActiveAfterRemoving needs the removed item's old position.
                    var oldItems = _itemWrappers.ToArray();
                    var oldCaretIndex = CaretIndex;
                    GenerateWrappers();
                    SetActiveAfterRemoving(oldItems, oldCaretIndex, e.OldStartingIndex, e.OldItems.Count);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    GenerateWrappers();
                    break;

                // Replace and Move rebuild the whole text.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    GenerateWrappers();
                    break;

                default:
                    // Any other action value is rejected with an exception.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Places the caret after a removal using the old layout of the first removed item. With
        /// old items "ab" (0..2), "cde" (2..5), "f" (5..6) and index 1 removed, a caret at 1 stays
        /// 1, a caret from 2 to 5 moves to the end of "ab" at 2, and a caret at 6 moves back by 3
        /// to 3, the end of "abf".
        /// </summary>
        private void SetActiveAfterRemoving(ItemWrapper[] oldItems, int oldCaretIndex, int oldStartingIndex, int oldItemsCount)
        {
            var newCaretIndex = oldCaretIndex;
            var oldWrapper = oldItems[oldStartingIndex];

            if (newCaretIndex >= oldWrapper.StartIndex)
            {
                if (newCaretIndex <= oldWrapper.StartIndex + oldWrapper.Length)
                {
                    var prevItemIndex = oldStartingIndex - 1;

                    if (prevItemIndex < 0)
                    {
                        // The removed item was the first one, so the caret goes to the start of
                        // the text.
                        newCaretIndex = 0;
                    }
                    else
                    {
                        oldWrapper = oldItems[prevItemIndex];
                        // Puts the caret at the end of the previous item; its old start still
                        // holds because it lies before the removal.
                        oldWrapper.CaretIndex = oldWrapper.Length;
                        newCaretIndex = oldWrapper.CaretIndex + oldWrapper.StartIndex;
                    }
                }
                else
                {
                    newCaretIndex -= oldWrapper.Length;
                }
            }

            // FindItemAtCursor works on the rebuilt wrappers, so the active item is picked in the
            // new layout.
            var activeWrapper = FindItemAtCursor(newCaretIndex);
            ActiveIndex = _itemWrappers.IndexOf(activeWrapper);
            SetCaretIndex(newCaretIndex);
        }

        /// <summary>
        /// After an insert, the item right after the new ones becomes active with its caret at its
        /// start, clamped to the last item. E.g. inserting one item at index 1 of four makes index
        /// 2 active, and appending one at index 3 clamps 4 down to 3.
        /// </summary>
        private void SetActiveAfterAdding(int newStartingIndex, int count)
        {
            var itemToCaret = newStartingIndex + count;

            if (itemToCaret >= _itemWrappers.Count)
                itemToCaret = _itemWrappers.Count - 1;

            _itemWrappers[itemToCaret].CaretIndex = 0;
            ActiveIndex = itemToCaret;
            SetCaretIndex(GetCaretIndex(ActiveIndex));
        }

        private ItemWrapper CreateItemWrapper(object item, int startIndex)
        {
            return new ItemWrapper(item, GetItemText(item), startIndex);
        }

        /// <summary>
        /// Rebuilds wrappers and Text while keeping the active index and its caret where possible.
        /// Without an items argument the list is cleared and refilled from ItemsSource; with no
        /// enumerable source the list stays empty and Text is left as it is. Items are inserted
        /// from itemIndex, clamped to 0..Count.
        /// </summary>
        private void GenerateWrappers(IEnumerable items = null, int itemIndex = -1)
        {
            var activeIndex = ActiveIndex;
            // Read before Clear, since the old wrappers are gone afterwards.
            var wrapperCaret = -1;
            if (activeIndex >= 0 && activeIndex < _itemWrappers.Count)
                wrapperCaret = _itemWrappers[activeIndex].CaretIndex;

            if (items == null)
            {
                _itemWrappers.Clear();
                items = ItemsSource as IEnumerable;
            }

            if (items == null)
                return;

            var startingIndex = 0;

            if (itemIndex < 0)
                itemIndex = 0;
            else if (itemIndex > _itemWrappers.Count)
                itemIndex = _itemWrappers.Count;

            var i = itemIndex;
            foreach (var item in items)
            {
                var wrapper = CreateItemWrapper(item, 0);
                // Tracks the last inserted position, which becomes active when the old index no
                // longer fits.
                startingIndex = i;

                // The wrapper now at the old active position inherits the old item caret,
                // whichever item it holds.
                if (i == activeIndex)
                    wrapper.CaretIndex = wrapperCaret;

                _itemWrappers.Insert(i, wrapper);
                i++;
            }

            // Start offsets are set after all inserts because each depends on the lengths of every
            // earlier item.
            CorrectIdices();

            if (activeIndex >= 0 && activeIndex < _itemWrappers.Count)
                startingIndex = activeIndex;

            // E.g. an old ActiveIndex of 4 with three items left makes index 2, the last inserted,
            // active.
            ActiveIndex = startingIndex;
            GenerateText();
        }

        /// <summary>
        /// Assigns running offsets: "ab", "cde", "f" get StartIndex 0, 2 and 5. A null text counts
        /// as length 0, so that item shares its start with the next one.
        /// </summary>
        private void CorrectIdices()
        {
            var startIndex = 0;

            foreach(var wrapper in _itemWrappers)
            {
                wrapper.StartIndex = startIndex;
                startIndex += wrapper.Length;
            }
        }

        private void GenerateText()
        {
            var builder = new StringBuilder();

            foreach(var wrapper in _itemWrappers)
            {
                builder.Append(wrapper.Text);
            }

            // Keeps this programmatic Text change from reaching OnTextChanged and from
            // re-targeting items in OnSelectionChanged; the caret offset is saved and restored
            // around the assignment.
            _stopEvents = true;
            try
            {
                var caretIndex = CaretIndex;
                Text = builder.ToString();
                SetCaretIndex(caretIndex);
            }
            finally
            {
                _stopEvents = false;
            }
        }

        /// <summary>
        /// Absolute caret offset: item start plus remembered caret, e.g. start 5 and caret 1 give
        /// 6.
        /// </summary>
        private int GetCaretIndex(int itemIndex)
        {
            var wrapper = _itemWrappers[itemIndex];
            return wrapper.StartIndex + wrapper.CaretIndex;
        }

        private string GetItemText(object item)
        {
            // A null item has null text, which counts as length 0.
            if (item == null)
                return null;

            if (string.IsNullOrWhiteSpace(DisplayMemberPath))
                return item.ToString();

            // Evaluating the path through a Binding on a throwaway string property resolves it the
            // way WPF bindings do, including nested paths and conversion to string; the binding is
            // cleared right after the value is read.
            var binding = new Binding(DisplayMemberPath)
            {
                Source = item
            };

            var valueObject = new ValueObject();
            BindingOperations.SetBinding(valueObject, ValueObject.ValueProperty, binding);
            var result = valueObject.Value;
            BindingOperations.ClearBinding(valueObject, ValueObject.ValueProperty);

            return result;
        }

        private ItemWrapper FindItemAtCursor(int caretIndex)
        {
            // In edit mode the editing item wins whenever the caret is inside it or on either
            // edge.
            if (ItemEditMode)
            {
                var selectedWrapper = _itemWrappers[EditingItemIndex];

                if (caretIndex >= selectedWrapper.StartIndex && caretIndex <= selectedWrapper.StartIndex + selectedWrapper.Length)
                    return selectedWrapper;
            }

            for (var i = 0; i < _itemWrappers.Count; i++)
            {
                var wrapper = _itemWrappers[i];

                // Even-indexed items include their end offset and odd ones exclude it, so a
                // boundary between two items always resolves to the even-indexed one: with "ab",
                // "cde", "f", offset 2 returns "ab" and offset 5 returns "f".
                if (i % 2 == 0)
                {
                    if (caretIndex >= wrapper.StartIndex && caretIndex <= wrapper.StartIndex + wrapper.Length)
                        return wrapper;
                }
                else
                {
                    if (caretIndex >= wrapper.StartIndex && caretIndex < wrapper.StartIndex + wrapper.Length)
                        return wrapper;
                }
            }

            // Offsets past either end fall back to the first or last item; an empty list returns
            // null.
            if (caretIndex <= 0)
                return _itemWrappers.FirstOrDefault();

            return _itemWrappers.LastOrDefault();
        }

        /// <summary>
        /// Collects the items touched by startIndex..startIndex+length, end included, stepping by
        /// item length. With "ab", "cde", "f", FindItems(1, 3) visits offset 1 in "ab" (step 2 - 1
        /// + 1 = 2), then offset 3 in "cde" (step 3), stops at 6 and returns "ab" and "cde".
        /// </summary>
        private ItemWrapper[] FindItems(int startIndex, int length)
        {
            var wrappers = new List<ItemWrapper>();
            var lastIndex = startIndex + length;

            for (var i = startIndex; i <= lastIndex; )
            {
                var wrapper = FindItemAtCursor(i);
                wrappers.Add(wrapper);
                var wrapperLength = wrapper.Length;
                if (startIndex >= wrapper.StartIndex)
                {
                    wrapperLength -= startIndex - wrapper.StartIndex;
                    wrapperLength++;
                }
                // At least one step, so a zero-length item cannot stall the loop.
                i += Math.Max(wrapperLength, 1);
            }

            return wrappers.ToArray();
        }

        private void OnSelectionChanged()
        {
            var caret = CaretIndex;
            var wrapper = FindItemAtCursor(caret);

            if (wrapper == null)
                return;

            var itemIndex = _itemWrappers.IndexOf(wrapper);
            // Saved even while _stopEvents is set, so each wrapper keeps tracking where the caret
            // was inside it.
            wrapper.CaretIndex = caret - wrapper.StartIndex;

            if (_stopEvents)
                return;

            // In edit mode a caret landing in another item is pushed to the editing item's nearer
            // edge. A selection has its start raised to the item start, and if it runs past the
            // item end it collapses to that end.
            if (ItemEditMode)
            {
                var editingWrapper = _itemWrappers[EditingItemIndex];

                if (itemIndex < EditingItemIndex)
                {
                    caret = editingWrapper.StartIndex;
                }
                else if (itemIndex > EditingItemIndex)
                {
                    caret = editingWrapper.StartIndex + editingWrapper.Length;
                }

                if (CaretIndex != caret)
                    CaretIndex = caret;

                if (SelectionLength > 0)
                {
                    if (SelectionStart < editingWrapper.StartIndex)
                        SelectionStart = editingWrapper.StartIndex;

                    if (SelectionStart + SelectionLength > editingWrapper.StartIndex + editingWrapper.Length)
                    {
                        SelectionLength = 0;
                        SelectionStart = editingWrapper.StartIndex + editingWrapper.Length;
                    }
                }
            }
            else
            {
                // While text is selected the active item is left alone.
                if (SelectionLength > 0)
                    return;

                if (itemIndex == ActiveIndex)
                {
                    // Same item: calling the handler directly re-raises ActiveItemChanged, which
                    // the property callback would not do for an unchanged value.
                    ActiveIndexChanged(itemIndex, itemIndex);
                }
                else
                {
                    ActiveIndex = itemIndex;
                }
            }
        }

        /// <summary>
        /// Splits one removed or added range over the given items. For removal each item gets only
        /// its own part: with "ab", "cde", "f", removing 3 characters at 1 gives "ab" 1 at local
        /// offset 1 and "cde" 2 at local offset 0. For addition the first item receives the whole
        /// added text, and later items get empty additions because length drops to 0.
        /// </summary>
        private void AddChanges(IEnumerable<ItemWrapper> items, List<ItemTextChange> changes, int offset, int length, bool remove)
        {
            foreach(var item in items)
            {
                var localOffset = offset - item.StartIndex;
                if (localOffset < 0)
                    localOffset = 0;

                var newLength = length;
                var change = new ItemTextChange();
                change.ActiveIndex = _itemWrappers.IndexOf(item);
                change.LocalOffset = localOffset;

                if (remove)
                {
                    if (localOffset > 0)
                    {
                        int maxLength = item.Length - localOffset;

                        if (newLength > maxLength)
                            newLength = maxLength;
                    }
                    else if (newLength > item.Length)
                    {
                        newLength = item.Length;
                    }

                    change.RemovedLength = newLength;
                    // Each item's remembered caret moves by the amount removed from or added to
                    // it.
                    item.CaretIndex -= newLength;
                }
                else
                {
                    // The added characters are read from the new Text at the change offset.
                    change.AddedText = Text.Substring(offset, newLength);
                    item.CaretIndex += newLength;
                }

                changes.Add(change);
                offset += newLength;
                length -= newLength;
            }
        }

        private void AddChanges(List<ItemTextChange> changes, TextChange textChange)
        {
            // Removal is recorded before addition; both look up items in the layout from before
            // the edit, since the wrappers are rebuilt only afterwards.
            if (textChange.RemovedLength > 0)
            {
                var removedItems = FindItems(textChange.Offset, textChange.RemovedLength);
                AddChanges(removedItems, changes, textChange.Offset, textChange.RemovedLength, true);
            }

            if (textChange.AddedLength > 0)
            {
                var addedItems = FindItems(textChange.Offset, textChange.AddedLength);
                AddChanges(addedItems, changes, textChange.Offset, textChange.AddedLength, false);
            }
        }

        /// <summary>
        /// Set while the control changes its own Text, caret or selection.
        /// </summary>
        private bool _stopEvents;
        /// <summary>
        /// Set while ItemTextChanged handlers run.
        /// </summary>
        private bool _updateMode;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Programmatic rebuilds return before base.OnTextChanged, so they raise no TextChanged
            // event.
            if (_stopEvents)
                return;

            base.OnTextChanged(e);

            _updateMode = true;
            try
            {
                var changes = new List<ItemTextChange>();
                foreach (var textChange in e.Changes)
                {
                    AddChanges(changes, textChange);
                }

                var itemTextChanged = new ItemTextChangedRoutedEventArgs(ItemTextChangedEvent);
                itemTextChanged.Changes = changes.ToArray();
                RaiseItemTextChanged(itemTextChanged);
            }
            finally
            {
                _updateMode = false;
            }

            // With an items source, Text is rebuilt from the items, so typed text stays only if
            // ItemTextChanged handlers put it into the source items.
            GenerateWrappers();

            var lastTextChange = e.Changes.Last();
            // A multi-character insert, such as a paste, is left selected at its offset.
            if (lastTextChange.AddedLength > 1)
            {
                SelectionStart = lastTextChange.Offset;
                SelectionLength = lastTextChange.AddedLength;
            }
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);

            OnSelectionChanged();
        }

        /// <summary>
        /// Serves only as the binding target that GetItemText reads a display string from.
        /// </summary>
        private sealed class ValueObject : DependencyObject
        {
            public string Value
            {
                get => (string)GetValue(ValueProperty);
                [UsedImplicitly]
                set => SetValue(ValueProperty, value);
            }

            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
                "Value", typeof(string), typeof(ValueObject), new PropertyMetadata(default(string)));
        }

        /// <summary>
        /// One per item: the item, its display text, its start offset in Text and a caret offset
        /// relative to that start.
        /// </summary>
        private sealed class ItemWrapper
        {
            private int _caretIndex;

            public ItemWrapper(object value, string text, int startIndex)
            {
                Value = value;
                Text = text;
                StartIndex = startIndex;
            }

            public object Value { get; private set; }

            public string Text { get; private set; }

            public int StartIndex { get; set; }

            public int CaretIndex
            {
                get
                {
                    return _caretIndex;
                }
                set
                {
                    _caretIndex = value;
                }
            }

            public int Length
            {
                get
                {
                    if (!string.IsNullOrEmpty(Text))
                        return Text.Length;
                    else
                        return 0;
                }
            }
        }

        private readonly ToolTip _toolTip;

        /// <summary>
        /// Always true, so OnToolTipOpening never marks the event handled and the tooltip opens
        /// whenever WPF asks.
        /// </summary>
        private bool UpdateTooltip()
        {
            return true;
        }

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            base.OnToolTipOpening(e);

            e.Handled = !UpdateTooltip();
        }
    }
}
