using System;
using System.IO;


namespace EvroRia.Adr
{
    /// <summary>
    /// Manages streams of resources from a specified file.
    /// </summary>
    public static class ManageResources
    {
        /// <summary>
        /// Gets a FileStream that represents the file from the specified file name.
        /// </summary>
        /// <remarks>
        /// Looks for the file in the namespace of the Mediator in the assembly. 
        /// </remarks> 
        /// <param name="resourceName">The file name of the file to get the stream from.</param>
        /// <returns>Returns the stream from the filename provided.</returns>
        public static Stream GetResourceStream(string resourceName)
        {
            Type mediatorType = typeof(Mediator);

            // The name is scoped by Mediator's namespace, so "X.xml" is looked up as that
            // namespace plus ".X.xml". The result is null when no resource matches.
            return mediatorType.Assembly.GetManifestResourceStream(mediatorType, resourceName);
        }

        /// <summary>
        /// Gets a string containing the contents of the file requested.
        /// </summary>
        /// <remarks>
        /// Looks for the file in the namespace of the Mediator in the assembly. 
        /// </remarks> 
        /// <param name="resourceName">The file name of the file to get the string from.</param>
        /// <returns>Returns the string from the filename provided.</returns>
        public static string GetResourceString(string resourceName)
        {
            using (Stream stream = GetResourceStream(resourceName))
            {
                // A null stream makes the StreamReader constructor throw ArgumentNullException.
                // Disposing the reader also disposes the stream. The encoding defaults to UTF-8
                // with byte order mark detection.
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
