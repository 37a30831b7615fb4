using System;
using System.IO;
using System.Reflection;

namespace EvroRia.Common
{
    /// <summary>File helpers shared by the parts: loading plug-in assemblies, clearing old files, writing and reading.</summary>
    public static class FileManagement
    {
        /// <summary>Loads the assembly at the path; null when the file is not a .NET assembly.</summary>
        public static Assembly LoadAssembly(string path)
        {
            try
            {
                return Assembly.LoadFrom(path);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the files in the folder last written longer ago than the age allows (Never keeps
        /// them all, Immediate deletes them all) and returns how many were deleted.
        /// </summary>
        public static int DeleteExpiredFiles(string directory, ExpirationAge age)
        {
            if (age == ExpirationAge.Never || !Directory.Exists(directory))
            {
                return 0;
            }

            DateTime now = DateTime.Now;
            DateTime limit;
            switch (age)
            {
                case ExpirationAge.OneDay: limit = now.AddDays(-1); break;
                case ExpirationAge.OneWeek: limit = now.AddDays(-7); break;
                case ExpirationAge.OneMonth: limit = now.AddMonths(-1); break;
                case ExpirationAge.ThreeMonths: limit = now.AddMonths(-3); break;
                case ExpirationAge.SixMonths: limit = now.AddMonths(-6); break;
                case ExpirationAge.OneYear: limit = now.AddYears(-1); break;
                default: limit = DateTime.MaxValue; break;
            }

            int deleted = 0;
            foreach (string file in Directory.GetFiles(directory))
            {
                if (File.GetLastWriteTime(file) < limit)
                {
                    try
                    {
                        EnsureWritePossible(file);
                        File.Delete(file);
                        deleted++;
                    }
                    catch (IOException)
                    {
                        // A file still in use stays until the next clean-up.
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            return deleted;
        }

        /// <summary>Makes sure the path can be written: its folder exists and the file, if any, is not read-only.</summary>
        public static void EnsureWritePossible(string path)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (File.Exists(path))
            {
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            }
        }

        public static byte[] ReadFile(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}
