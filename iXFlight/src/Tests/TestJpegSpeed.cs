/*
 * Loads one JPEG so the reader's DLL is in memory, then times a loop that only builds numbered
 * file names and averages elapsed milliseconds over the count.
 */
using System.Diagnostics;
using iXFlight.ImageSDK;

namespace iXFlight.Tests;

internal static class TestJpegSpeed
{
    public static void Run()
    {
        BitmapReader.Load(@"c:\test\Center-1-3.jpg", out var buffer, out var width, out var height);  // call first so the DLL is loaded
        var count = 10000;
        var timer = new Stopwatch();
        timer.Start();
        for (int i = 1; i < count; i++)
        {
            var filename = @"c:\test\" + i + ".jpg";
        }
        var average = (double)timer.ElapsedMilliseconds / count;
    }
}
