using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SolviZa {
    /// <summary>
    /// Engine-wide settings: the renderer's source plugins, loaded from the program's folder, and
    /// the licence lines handed to the renderer before any map is made.
    /// </summary>
    public static class Utils {
        private static readonly List<string> _licenseStrings = new List<string>();

        public static bool LoadPlugin(string fileName) {
            return NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, fileName), out _);
        }

        public static void setLicenseStrings(List<string> licenseStrings) {
            _licenseStrings.Clear();
            _licenseStrings.AddRange(licenseStrings);
        }
    }
}
