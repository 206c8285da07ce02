using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace iXFlight.FlightManagement.ImageManagement
{
    /// <summary>
    /// The files of one folder whose names match a pattern, keyed by full path. Each value holds the
    /// pattern's captured groups in order (group 1 first). A missing folder gives an empty list.
    /// </summary>
    class FilenameList : Dictionary<string, string[]>
    {
        public FilenameList(string folder, string pattern)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;

            var regex = new Regex(pattern);
            foreach (var path in Directory.GetFiles(folder))
            {
                var match = regex.Match(Path.GetFileName(path));
                if (match.Success)
                    Add(path, match.Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray());
            }
        }
    }
}
