/*
 * View model for choosing which shapefile or GeoJSON in a plan folder defines the ROI. Setting
 * `Folder` scans the folder and builds the choice list, leaving out known non-ROI outputs and
 * putting an empty choice first. Assigning `SelectedValue` writes the choice to `ROI.txt` and
 * raises `OnROISelected`. `SetSelectedValue` only changes the shown value, writing nothing and
 * raising no event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Plan.PopupROI;

internal class SelectROIDialogViewModel : Screen
{
    public event Action<string> OnROISelected;
    private string _folder;
    private string _selectedValue = "";
    /// <summary>
    /// Base names of output layers that are never offered as ROI choices.
    /// </summary>
    private readonly string[] _filteredFiles =
    {
        "CoveredArea",
        "FlightLines",
        "GCPoints",
        "Grid",
        "ImageCenters",
        "ImageCoverage",
        "LineLabels",
        "neatModels",
        "Outlines",
        "OverlBetwStrips"
    };

    private string RoiFilePath => Path.Combine(_folder, "ROI.txt");

    public string Folder
    {
        set
        {
            _folder = value;
            _selectedValue = "";
            
            // The extension test is case-sensitive, so only exactly ".shp" or ".geojson" is
            // listed. A name present as both types appears twice.
            AvailableShapeFiles = Directory.GetFiles(_folder)
                .Where(f => Path.GetExtension(f) == ".shp" || Path.GetExtension(f) == ".geojson")
                .Select(f => Path.GetFileNameWithoutExtension(f))
                .Where(f => _filteredFiles.Contains(f) == false)
                .ToList();
            // The empty first entry allows "no ROI" to be selected.
            AvailableShapeFiles.Insert(0, "");
            
            // When opening a new project for the first time, the ROI.txt doesn't exist
            // therefore ProjectArea is initially selected
            if (AvailableShapeFiles.Contains("ProjectArea") && File.Exists(RoiFilePath) == false)
                SelectedValue = "ProjectArea";

            NotifyOfPropertyChange(() => AvailableShapeFiles);
            NotifyOfPropertyChange(() => SelectedValue);
        }
    }

    public void SetSelectedValue(string value)
    {
        _selectedValue = value;
        NotifyOfPropertyChange(() => SelectedValue);
    }

    private void UpdateROITxtFile()
    {
        try
        {
            // Overwrites `ROI.txt` with the current selection. An empty selection writes an empty
            // file.
            File.WriteAllText(RoiFilePath, _selectedValue);
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"SelectROIDialogViewModel: failed updating ROI.txt. {ex.Message}");
        }
    }
    
    public string SelectedValue
    {
        get => _selectedValue;
        set
        {
            _selectedValue = value;
            UpdateROITxtFile();
            OnROISelected?.Invoke(_selectedValue);
        }
    }

    public List<string> AvailableShapeFiles { get; set; }
}
