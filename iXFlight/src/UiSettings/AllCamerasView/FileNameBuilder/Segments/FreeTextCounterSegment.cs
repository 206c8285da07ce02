using P1WindowsFoundation.FileNameBuilder.Segments;
using System;
using System.Linq;

namespace iXFlight.UiSettings.AllCamerasView.FileNameBuilder.Segments
{
    /// <summary>
    /// Editable version of the counter non destructive. This makes editing possible and will enable setting a custom counter value.
    ///
    /// If the editing of the textfield is completed the counter segment is regenerated based on the input.
    /// (see: FileNameBuildingViewModel.ExitEditing()).
    /// </summary>
    internal sealed class FreeTextCounterSegment : FreeTextSegment
    {
        public override bool IsValidContent(string newContent)
        {
            var validated = ValidateContent(newContent);
            return (validated.Length <= 6 && validated.Any(Char.IsDigit)) || String.IsNullOrEmpty(validated);
        }

        protected override string ValidateContent(string newContent)
        {
            return newContent.Trim(' ');
        }
    }
}
