/*
 * Builds the credits list from Credits.txt in the application base directory, splitting its text
 * at underscores into pieces that alternate between plain text and links. The view binds to
 * LinkText, opens a clicked link through GoToUrl, copies all text with OnCopyText and shows a
 * context menu from OnPopup.
 */
using System;															
using P1Infrastructure.Logging;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using P1WindowsFoundation.Window;
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;

namespace iXFlight.UiCredits;

public class CreditItem : PropertyChangedBase
{
    public string? Text { get; set; }
    public bool IsLink { get; set; }
}

internal class UiCreditsViewModel : ClosableViewModel
{
    public ObservableCollection<CreditItem> LinkText { get; private set; } = new ();

    /// <summary>
    /// Each match is a maximal run without underscores, so "A_B_C" yields A, B and C; runs of
    /// several underscores give no empty piece, so "A__B" yields only A and B.
    /// </summary>
    Regex regex = new Regex("([^_]+)", RegexOptions.Compiled);

    public UiCreditsViewModel()
        : base ("Close")
    {
        ShowCreditsInfo();
    }

    public void ShowCreditsInfo()
    {
        // Values start with text followed by a url, followed by more text, then more url, etc.
        string errorMessage;
        try
        {
            var creditsFile = $"{AppDomain.CurrentDomain.BaseDirectory ?? "."}Credits.txt";
            // A new collection replaces the old one and the property has no change notification of
            // its own, hence the explicit NotifyOfPropertyChange at the end.
            LinkText = new ObservableCollection<CreditItem>();
            int index = 0;
            if (File.Exists(creditsFile))
            {
                errorMessage = File.ReadAllText(creditsFile);

                foreach (Match m in regex.Matches(errorMessage))
                {
                    // Even positions are text and odd ones links: for "A_B_C", B is the link.
                    LinkText.Add(new CreditItem { Text = m.Value, IsLink = (index % 2) != 0 });
                    index++;
                }
            }
            else
            {
                errorMessage = "Could not find credits file";
                Logger.LogInformation("{0} with name {1}", errorMessage, creditsFile);
            }
        }
        catch (Exception e)
        {
            errorMessage = "Could not find credits file";
            LinkText.Clear();
            Logger.LogWarning("Could not get credits. " + e.Message);
        }

        NotifyOfPropertyChange("LinkText");
    }

    public void GoToUrl(object sender)
    {
        var url = (sender as TextBlock).Text;
        try
        {
            // UseShellExecute lets the operating system open the text with its default handler.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception e)
        {
            Logger.LogError("URL did not work. " + e.Message);
        }
    }

    /// <summary>
    /// Put credits text onto the clipboard
    /// </summary>
    public void OnCopyText()
    {
        var text = "";
        foreach (var creditItem in LinkText)
        {
            // Pieces are joined with no separator, so the file's underscores are not restored.
            text += creditItem.Text;
        }

        Clipboard.SetText(text);
    }

    /// <summary>
    /// Popup menu for the credits
    /// </summary>
    public void OnPopup(object sender, RoutedEventArgs e)
    {
        if (GetView() is not FrameworkElement parent)
            return;

        // Get the context menu we want to open from the panel resources
        var contextMenu = parent.FindResource("PopupMenu") as ContextMenu;

        // Anchor the context menu to our button and open it
        if (contextMenu != null)
        {
            // FindResource above throws when the key is missing, so the null check only catches a
            // resource that is not a ContextMenu.
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.Placement = PlacementMode.Bottom;
            contextMenu.IsOpen = true;
        }
    }

    public string ToolTipClose => OnCloseText + "  credits";
}
