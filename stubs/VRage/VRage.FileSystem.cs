// Stand-in for the engine's VRage.FileSystem: the content, user data, saves and mods folders, and plain file operations on them.
using System;
using System.IO;
using System.Linq;

namespace VRage.FileSystem
{
    public static class MyFileSystem
    {
        public static string ExePath { get; private set; } = AppDomain.CurrentDomain.BaseDirectory;
        public static string ContentPath { get; private set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
        public static string UserDataPath { get; private set; } = Path.Combine(Path.GetTempPath(), "MedievalUserData");
        public static string SavesPath => Path.Combine(UserDataPath, "Saves");
        public static string ModsPath => Path.Combine(UserDataPath, "Mods");

        public static void Init(string contentPath, string userDataPath)
        {
            ContentPath = Path.GetFullPath(contentPath);
            UserDataPath = Path.GetFullPath(userDataPath);
            Directory.CreateDirectory(UserDataPath);
        }

        public static string SafeName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var safe = new string((name ?? "Session").Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            return string.IsNullOrWhiteSpace(safe) ? "Session" : safe;
        }

        /// <summary>
        /// These work on plain files and folders only; the engine's MyFileSystem also finds and
        /// opens files inside zip archives.
        /// </summary>
        public static bool FileExists(string path) => File.Exists(path);

        public static bool DirectoryExists(string path) => Directory.Exists(path);

        public static Stream OpenRead(string path) => File.OpenRead(path);

        public static Stream OpenRead(string path, string subpath) => File.OpenRead(Path.Combine(path, subpath));

        public static void CopyAll(string source, string target)
        {
            if (!Directory.Exists(source))
                return;
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var destination = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file, destination, true);
            }
        }
    }
}
