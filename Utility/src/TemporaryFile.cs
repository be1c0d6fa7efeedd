using System;
using System.Collections.Generic;
using System.IO;

namespace Utility
{
    /// <summary>
    /// A new empty file in the temp folder, deleted when disposed.
    /// </summary>
    public class TemporaryFile : IDisposable
    {
        public TemporaryFile()
        {
            FilePath = Path.GetTempFileName();
        }

        public string FilePath { get; private set; }

        public void Dispose()
        {
            try
            {
                File.Delete(FilePath);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Temp files the program made and still uses; they are deleted when the program exits.
    /// </summary>
    public static class TemporaryFiles
    {
        private static readonly List<string> usedFiles = new List<string>();

        public static void AddToUsedFilesList(string file)
        {
            lock (usedFiles)
            {
                if (usedFiles.Count == 0)
                {
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => DeleteUsedFiles();
                }
                usedFiles.Add(file);
            }
        }

        private static void DeleteUsedFiles()
        {
            lock (usedFiles)
            {
                foreach (string file in usedFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
                usedFiles.Clear();
            }
        }
    }
}
