// Replaces P1WindowsFoundation.FileNameBuilder.Segments (the maker's WPF foundation, not here): the
// segment contracts and the two base segments that 009's segments derive from. A SegmentBase
// resolves its content from the parameter with its convert function (the constant-length one while
// its event says so), or gives its fallback value when it cannot; a MutableSegmentBase holds text
// that the user edits, checked by IsValidContent and tidied by ValidateContent before it is kept.
using System;
using System.ComponentModel;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;

namespace P1WindowsFoundation.FileNameBuilder.Segments;

public interface ISegment : INotifyPropertyChanged
{
    bool IsInUse { get; set; }
    string DisplayName { get; }
    string Example { get; }
    string ToolTip { get; }
    string Content(object param);
}

public interface IMutableSegment : ISegment
{
    string MutableContent { get; set; }
}

public abstract class SegmentBase<T> : PropertyChangedBase, ISegment
{
    private bool _isInUse;

    public abstract string DisplayName { get; }

    public abstract string Example { get; }

    public string ToolTip { get; set; }

    public bool IsInUse
    {
        get => _isInUse;
        set => Set(ref _isInUse, value);
    }

    protected Func<T, string> ConvertFunc { get; set; }

    protected Func<T, string> ConstantLengthConvertFunc { get; set; }

    protected DataEvent<bool> ConstantLengthContentEvent { get; set; }

    protected string FallBackValue { get; set; }

    public string Content(object param)
    {
        if (param is not T value)
            return FallBackValue;
        var convert = ConstantLengthContentEvent?.Data == true && ConstantLengthConvertFunc != null
            ? ConstantLengthConvertFunc
            : ConvertFunc;
        try
        {
            return convert?.Invoke(value) ?? FallBackValue;
        }
        catch (Exception)
        {
            return FallBackValue;
        }
    }
}

public abstract class MutableSegmentBase<T> : PropertyChangedBase, IMutableSegment
{
    private bool _isInUse;
    private string _mutableContent = string.Empty;
    private string _displayName;

    public virtual string DisplayName
    {
        get => _displayName;
        set => Set(ref _displayName, value);
    }

    public virtual string Example => MutableContent;

    public string ToolTip { get; set; }

    public bool IsInUse
    {
        get => _isInUse;
        set => Set(ref _isInUse, value);
    }

    /// <summary>Text that IsValidContent refuses is not kept (the old text stays).</summary>
    public string MutableContent
    {
        get => _mutableContent;
        set
        {
            if (!IsValidContent(value))
            {
                NotifyOfPropertyChange();
                return;
            }
            _mutableContent = ValidateContent(value);
            NotifyOfPropertyChange();
            NotifyOfPropertyChange(nameof(Example));
            NotifyOfPropertyChange(nameof(DisplayName));
            OnSetMutableContent();
        }
    }

    public string Content(object param) => MutableContent;

    public virtual bool IsValidContent(string newContent) => true;

    protected virtual string ValidateContent(string newContent) => newContent;

    protected virtual void OnSetMutableContent()
    {
    }
}
