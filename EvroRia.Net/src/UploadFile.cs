namespace EvroRia.Net
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using EvroRia.Common;
    using EvroRia.Security.Cryptography;

    /// <summary>
    /// This represents a file being uploaded to a network service.
    /// </summary>
    /// <remarks>Files may be encrypted on disk.  This class responds to that and uses the
    /// <see cref="FileEncryptionProvider"/> to access them.</remarks>
    internal class UploadFile
    {
        private bool? isZipFile;

        /// <summary>
        /// Members take the implicit values 0, 1 and 2, so Content and Name combine as independent
        /// bits.
        /// </summary>
        [Flags]
        internal enum EncryptedStatus
        {
            None, 
            Content, 
            Name
        }

        /// <summary>
        /// Gets a value indicating whether this file is a zip file.
        /// </summary>
        /// <returns><b>True</b> if this file is a zip file.</returns>
        private bool IsZipFile
        {
            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
            get
            {
                // The flag is set only as a side effect of GetContent. For a file on disk, that
                // reads the whole file just to answer this question.
                if (!this.isZipFile.HasValue)
                {
                    this.GetContent();
                }

                return this.isZipFile.Value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the local file.
        /// </summary>
        private string Path { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadFile"/> class.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="content">The content of the file.</param>
        internal UploadFile(string fileName, byte[] content)
        {
            this.Content = content;
            this.FileName = fileName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadFile"/> class.
        /// </summary>
        /// <param name="filename">A name to give the file in the upload.</param>
        /// <param name="path">Path to the local file.</param>
        /// <param name="encrypted">Specify if there is encryption on disk.</param>
        internal UploadFile(string filename, string path, EncryptedStatus encrypted)
        {
            this.Path = path;
            this.FileName = filename;
            this.Encrypted = encrypted;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadFile"/> class.
        /// </summary>
        /// <param name="path">Path to the local file.</param>
        /// <param name="encrypted">Specify if there is encryption on disk.</param>
        internal UploadFile(string path, EncryptedStatus encrypted)
        {
            this.Path = path;
            this.Encrypted = encrypted;

            // The upload name is the bare local file name without its directory, taken before any
            // name encryption is applied.
            this.FileName = System.IO.Path.GetFileName(this.Path);
        }

        /// <summary>
        /// Gets the content of this file.
        /// </summary>
        private byte[] Content { get; set; }

        /// <summary>
        /// Gets the name of the file to send over the wire.
        /// </summary>
        internal string FileName { get; private set; }

        /// <summary>
        /// Gets the actual path to this file on disk.
        /// </summary>
        internal string RealPath
        {
            get
            {
                string path = this.Path;

                // Path is null for in-memory files, so RealPath is null and RemoveFile does
                // nothing for them.
                if (path != null)
                {
                    if ((this.Encrypted & EncryptedStatus.Name) != 0)
                    {
                        path = FileEncryptionProvider.EncryptFileName(path);
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// Gets a value indicating if this file has encrypted content or encrypted name.
        /// </summary>
        private EncryptedStatus Encrypted { get; set; }

        /// <summary>
        /// Removes the file, if it exists.
        /// </summary>
        internal void RemoveFile()
        {
            if (this.RealPath != null)
            {
                File.Delete(this.RealPath);
            }
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <returns>Content of this file.</returns>
        internal byte[] GetContent()
        {
            byte[] content = null;
            // In-memory content takes precedence over the path. Content read from disk is never
            // cached, so each call reads the file again.
            if (this.Content != null)
            {
                content = this.Content;
            }
            else 
            {
                if ((this.Encrypted & EncryptedStatus.Content) != 0)
                {
                    // The Content flag decides how the bytes are read. The Name flag only changes
                    // which path is read.
                    content = FileEncryptionProvider.ReadEncryptedFile(this.RealPath, EncryptionType.XorOnly);
                }
                else
                {
                    content = FileManagement.ReadFile(this.RealPath);
                }
            }

            // Zip detection runs once, on the first call, and later calls keep that answer.
            // Content counts as zip only if it starts with 0x1f 0x8b. Null content, or content
            // shorter than two bytes, counts as not zip.
            if (!this.isZipFile.HasValue)
            {
                if (content != null && content.Length >= 2)
                {
                    this.isZipFile = content[0] == 0x1f && content[1] == 0x8b;
                }
                else
                {
                    this.isZipFile = false;
                }
            }

            return content;
        }

        /// <summary>
        /// Gets the content-type.
        /// </summary>
        /// <value>The content type.</value>
        internal string ContentType
        {
            get
            {
                string contentType = "text/Plain";

                // The .xml check comes first, so an XML name never causes a content read. Any
                // other name may cause the file to be read from disk to test for zip.
                if (string.Equals(System.IO.Path.GetExtension(this.FileName), ".xml", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = "text/xml";
                }
                else if (this.IsZipFile)
                {
                    contentType = "application/zip";
                }

                return contentType;
            }
        }
    }
}
