// Stand-in for the SimpleFileBrowser asset's dialog: it waits for the player's answer, which the
// host hands in (Answer). A file that exists and passes the filters is picked; an empty answer cancels.
using System;
using System.IO;
using System.Linq;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public enum PickMode { Files, Folders, FilesAndFolders }

        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = extensions;
            }
        }

        private static Filter[] filters = new Filter[0];
        private static OnSuccess onSuccess;
        private static OnCancel onCancel;

        private static bool IsOpen => onSuccess != null;

        /// <summary>
        /// showAllFilesFilter is ignored here, whereas SimpleFileBrowser adds an All Files filter
        /// when it is true.
        /// </summary>
        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) => FileBrowser.filters = filters;

        public static bool SetDefaultFilter(string defaultFilter) => filters.Any(f => f.extensions.Contains(defaultFilter));

        /// <summary>
        /// pickMode, multi-selection and the initial path and filename are ignored, and the only
        /// thing shown is a console line, not a dialog.
        /// </summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            if (IsOpen) return false;
            FileBrowser.onSuccess = onSuccess;
            FileBrowser.onCancel = onCancel;
            Console.WriteLine($"[FileBrowser] {title}: {string.Join(", ", filters.SelectMany(f => f.extensions))} ({loadButtonText})");
            return true;
        }

        /// <summary>Host: the player's answer to the open dialog.</summary>
        public static void Answer(string path)
        {
            if (!IsOpen) return;
            var (success, cancel) = (onSuccess, onCancel);
            if (string.IsNullOrEmpty(path))
            {
                onSuccess = null;
                cancel?.Invoke();
            }
            else if (File.Exists(path) && filters.Any(f => f.extensions.Contains(Path.GetExtension(path).ToLowerInvariant())))
            {
                onSuccess = null;
                success(new[] { Path.GetFullPath(path) });
            }
            else
            {
                Console.WriteLine($"[FileBrowser] Not an audio file that exists: {path}");
            }
        }
    }
}
