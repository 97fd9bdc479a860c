/*
 * Splits a path into folder and file name on either slash style.
 */
using System.Linq;

namespace Lantedor.CS.HotListPermitFileUpdater.Common.Helpers
{
    public static class PathSplitterHelper
    {
        public static (string, string) SplitFilenameAndPath(string fullPath)
        {
            // Example: "C:\dir\a.txt" gives ("C:/dir", "a.txt"); with no separator the folder is
            // "", and with a trailing slash the name is "".
            var array = fullPath.Replace('\\', '/').Split('/').ToList();
            var lastItemInArray = array.Last();
            array.RemoveAt(array.Count - 1);
            return (string.Join("/", array), lastItemInArray);
        }
    }
}
