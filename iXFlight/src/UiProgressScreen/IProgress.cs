/*
 * Contract for reporting progress: text and increment are write-only, while the position and its
 * maximum can be read.
 */
using System;

namespace iXFlight.UiProgressScreen
{
    public interface IProgress
    {
        String ProgressText { set;  }
        int IncrementProgress { set; }
        int Progress { get; set; }
        int MaxProgress { get; set; }
    }
}
