// Replaces RestoreWindowPlace.WindowPlace (the RestoreWindowPlace package, not served). Only the
// members App calls: the constructor with the file path, Register and Save. Each registered window
// gets its saved place back when registered, and Save writes the places of the registered windows
// (the last place of a closed one) to the file as XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace RestoreWindowPlace;

public class WindowPlace
{
    private readonly string _filePath;
    private readonly Dictionary<string, Rect> _places = new();
    private readonly Dictionary<string, WindowState> _states = new();
    private readonly Dictionary<string, Window> _windows = new();

    public WindowPlace(string filePath)
    {
        _filePath = filePath;
        Load();
    }

    public void Register(Window window, string key)
    {
        _windows[key] = window;
        if (_places.TryGetValue(key, out var rect) && IsOnScreen(rect))
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = rect.Left;
            window.Top = rect.Top;
            window.Width = rect.Width;
            window.Height = rect.Height;
            if (_states.TryGetValue(key, out var state) && state == WindowState.Maximized)
                window.WindowState = WindowState.Maximized;
        }
        window.Closing += (_, _) => Capture(key, window);
        window.Closed += (_, _) => _windows.Remove(key);
    }

    public void Save()
    {
        foreach (var (key, window) in _windows.ToList())
            Capture(key, window);

        var root = new XElement("WindowPlaces",
            _places.Select(p => new XElement("Window",
                new XAttribute("Key", p.Key),
                new XAttribute("Left", p.Value.Left.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Top", p.Value.Top.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Width", p.Value.Width.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Height", p.Value.Height.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("State", _states.TryGetValue(p.Key, out var s) ? s : WindowState.Normal))));
        var folder = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        root.Save(_filePath);
    }

    private void Capture(string key, Window window)
    {
        var rect = window.WindowState == WindowState.Normal
            ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
            : window.RestoreBounds;
        if (rect.IsEmpty || double.IsNaN(rect.Left) || rect.Width <= 0 || rect.Height <= 0)
            return;
        _places[key] = rect;
        _states[key] = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
    }

    private void Load()
    {
        if (!File.Exists(_filePath))
            return;
        try
        {
            foreach (var e in XElement.Load(_filePath).Elements("Window"))
            {
                var key = (string)e.Attribute("Key");
                double Read(string name) => double.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture);
                _places[key] = new Rect(Read("Left"), Read("Top"), Read("Width"), Read("Height"));
                _states[key] = Enum.TryParse<WindowState>((string)e.Attribute("State"), out var s) ? s : WindowState.Normal;
            }
        }
        catch (Exception)
        {
            // An unreadable file gives no saved places; the next Save writes it anew.
            _places.Clear();
            _states.Clear();
        }
    }

    private static bool IsOnScreen(Rect rect)
    {
        var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
        return screen.IntersectsWith(rect);
    }
}
