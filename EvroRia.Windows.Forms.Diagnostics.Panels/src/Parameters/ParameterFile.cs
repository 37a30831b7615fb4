/*
 * Holds the text of an EDIP parameter file as a component property and applies it to a diagnostic
 * channel. The text is kept as bytes in a read-only memory stream. It is stored only if parsing it
 * yields a non-empty target ECU. Every read goes through a fresh copy of that stream, so readers
 * never move or dispose the stored one. The type converter and editor attributes make the property
 * grid show a placeholder instead of the raw text and route editing through the custom editor.
 */
using System;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    public class ParameterFile : System.ComponentModel.Component
    {
        private IContainer components;
        /// <summary>
        /// Null means no file; it is only ever replaced by a stream built from text that passed
        /// Validate.
        /// </summary>
        private MemoryStream internalStream;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public ParameterFile()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.CleanUpStream();

                    if (this.components != null)
                    {
                        this.components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public ParameterFile(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Readers dispose the stream they get, so handing out a copy keeps internalStream usable;
        /// with no contents the copy is empty and reads yield an empty string.
        /// </summary>
        private MemoryStream CreateNewStreamWrapper()
        {
            MemoryStream stream = new MemoryStream();
            if (internalStream != null) 
                internalStream.WriteTo(stream);
            stream.Seek( 0, SeekOrigin.Begin );
            return stream;
        }

        /// <summary>
        /// Refusing conversion from string stops the grid from accepting typed text, so contents
        /// can only arrive through the editor.
        /// </summary>
        private class FileContentsTypeConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                    return false;
                return base.CanConvertFrom(context, sourceType);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string))
                    return true;
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    string s = value as string;
                    // Only the summary is shown, never the file text.
                    if (s == null || s.Length == 0)
                        return "(none)";
                    else
                        return "(parameter file)";
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        [Localizable(false),
        TypeConverter(typeof(FileContentsTypeConverter)),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Editor(typeof(ParameterFileEditor), typeof(UITypeEditor))]
        public string FileContents
        {
            get
            {
                using (StreamReader sr = new StreamReader(CreateNewStreamWrapper()))
                    return sr.ReadToEnd();
            }
            set
            {
                // Empty or null clears the stored contents rather than validating them.
                if (string.IsNullOrEmpty(value))
                {
                    CleanUpStream();
                    return;
                }

                MemoryStream newStream = new MemoryStream();
                using (StreamWriter sw = new StreamWriter(newStream))
                {
                    sw.Write(value);
                    sw.Flush();
                    newStream.Seek(0, SeekOrigin.Begin);
                    // Invalid text is silently dropped and the previous contents stay in place;
                    // ToArray copies all written bytes regardless of the stream position.
                    if (Validate(newStream))
                        internalStream = new MemoryStream(newStream.ToArray(), false);
                }
            }
        }

        private void CleanUpStream()
        {
            if (internalStream != null)
            {
                internalStream.Dispose();
                internalStream = null;
            }
        }

        /// <summary>
        /// Reads the whole stream from the start into a buffer and rewinds it afterwards, so the
        /// caller's stream can be reused. It returns false for a null stream or when the parsed
        /// target ECU name is empty.
        /// </summary>
        public static bool Validate(Stream parFileStream)
        {
            if (parFileStream == null) return false;

            byte[] buffer = new byte[parFileStream.Length];
            parFileStream.Seek(0, SeekOrigin.Begin);
            parFileStream.Read(buffer, 0, buffer.Length);
            parFileStream.Seek(0, SeekOrigin.Begin);
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var sr = new StreamReader(memoryStream))
                {
                    TargetEcuDetails detail = ParameterCollection.GetTargetEcuDetails(sr, ParameterFileFormat.EDIP);
                    if (string.IsNullOrEmpty(detail.Ecu)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the stored file into the channel's parameters and returns the messages the load
        /// reports; a null channel gives an empty collection without touching anything.
        /// </summary>
        public IEnumerable<string> SetParameters(Channel channel)
        {
            var updateResultDescriptions = new System.Collections.ObjectModel.Collection<string>();
            if (channel != null)
            {
                using (var sr = new StreamReader(CreateNewStreamWrapper()))
                {
                    channel.Parameters.Load(sr, ParameterFileFormat.EDIP, updateResultDescriptions, false);
                }
            }
            return updateResultDescriptions;
        }
    }
}
