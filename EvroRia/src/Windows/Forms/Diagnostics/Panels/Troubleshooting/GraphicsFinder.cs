using System.IO;  // streaming I/O
using System.Windows.Forms;
using System.Globalization;

using EvroRia.Interfaces;
using EvroRia.Common;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    ///  This is a static utility class that assists with finding graphic references the best in the same order as the troubleshooting provider's culture support.
    /// </summary>
    public static class GraphicsFinder
    {
        /// <summary>
        /// Gets the full path of a troubleshooting graphic.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// The full path formatted graphic name for the current culture support.
        /// </returns>
        public static string GetPath(string fileName)
        {
            // given the graphic's file name, find the best match of language culture
            //  ordering is based on the ordering of the language culture support for the troubleshooting providers
            foreach (CultureInfo language in EvroRia.Collections.TroubleshootingProviderCollection.SupportedLanguages)
            {
                // Languages are tried in SupportedLanguages order, and the first folder that holds
                // the file wins.
                string languageFolderPath = Directories.TroubleshootingGraphics(language);

                // search for the graphic file in the labels folder (using the return language) 
                string graphicPath = Path.Combine(languageFolderPath, Path.GetFileName(fileName));

                if (File.Exists(graphicPath))
                {
                    // if found, return it
                    return graphicPath;
                }
            }

            // if we can't find a localized graphic, return without modifications
            return fileName;
        }   
    }
}
