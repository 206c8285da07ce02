// Replaces the contracts of P1WindowsFoundation.FileNameBuilder (the maker's WPF foundation, not
// here): IFileNameBuildingService, which 009's FileNameBuildingService implements, and
// CounterConstants, the text form of the counter segment's value (six digits).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace P1WindowsFoundation.FileNameBuilder;

public interface IFileNameBuildingService : INotifyPropertyChanged
{
    ObservableCollection<ISegment> BuildingList { get; }

    event Action FileNameSynced;

    IReadOnlyList<ISegment> GetAllBlocks();

    void AddBlock(ISegment block, int index = -1);

    void SetToDefault();

    string GetResolvedString(object param);

    string SerializeUsedBlocks();

    void DeserializeBlocks(string serialized);

    void RaiseBuildingListChangedEvent();
}

public static class CounterConstants
{
    public const string CounterStringFormat = "D6";
}
