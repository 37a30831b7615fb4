using System;

using System.ComponentModel;
using EvroRia.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using EvroRia.Help.Design;
using System.Windows.Forms;
using EvroRia.Help.Properties;
using EvroRia.Security.Cryptography;
using System.IO;
using EvroRia.Common.Status;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;

namespace EvroRia.Help
{
    /// <summary>
    /// Describes a link that can be activated for "help".
    /// </summary>
    [TypeConverter(typeof(LinkConverter))]
    [Editor(typeof(EvroRia.Design.DropDownEditor<LinkEditorControl>), typeof(System.Drawing.Design.UITypeEditor))]
    public struct Link : IEquatable<Link>
    {
        #region Local Variables
        /// <summary>
        /// Defines an empty set of link data.
        /// </summary>
        public static readonly Link Empty;

        /// <summary>
        /// Null means "not yet checked". IsBroken stores the result on first read, but Link is a
        /// struct, so only the copy that was checked keeps it; other copies check again.
        /// </summary>
        private bool? isBroken;    // no error by default...
        private readonly Uri uri;               // Url (it is what it is)
        private readonly String file;           // File Path (Chm or Pdf)
        private readonly String topic;          // In File Topic (Index for Chm, Named Destination for Pdf)
        private LinkType type;
        private readonly String name;
        private readonly String identifier;
        private readonly String description;

        private static LinkCollection links = null;
        #endregion Local Variables

        /// <summary>
        /// Gets a value indicating whether the structure has been initialized.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            // Equality compares Identifier only, so any link whose identifier is null counts as
            // empty, whatever its target. Both values are boxed for object.Equals.
            get { return object.Equals(this, Empty); }
        }

        /// <summary>
        /// Gets a value indicating whether the link has been mapped to it's target.
        /// </summary>
        [Category("Behavior")]
        [Description("When true, indicates that this link does not point to a target location as the idenfitier does not exist in the current link map.")]
        public bool IsMappingBroken
        {
            // True when neither a URL nor a file is set, as happens when the string constructor
            // does not find the identifier in the map.
            get { return uri == null && String.IsNullOrEmpty(file); }
        }

        /// <summary>
        /// Gets a value indicating whether the link is incorrect or has a mapping problem
        /// </summary>
        [Description("When true, indicates that this link does not appear to point to a valid target.")]
        [Category("Behavior")]
        public bool IsBroken
        {
            get { return isBroken ?? CheckIsBroken(); }
        }

        private bool CheckIsBroken()
        {
            // Only file-based links are checked on disk. File.Exists also returns false for an
            // invalid path or one the process may not read. URL links are never probed.
            isBroken = IsMappingBroken || (file != null && !File.Exists(file));
            return isBroken.Value;
        }

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of <see cref="Link" />.
        /// </summary>
        /// <param name="identifier">The unique identifier (i.e. User_Guide, Service_Manual, etc.) to create a runtime link to.</param>
        /// <param name="name">The name (or display caption) for this link.</param>
        /// <param name="description">A description of the content of this link.</param>
        /// <param name="targetUrl">The target Url for the link.</param>
        internal Link(string identifier, string name, string description, Uri targetUrl)
        {
            this.identifier = identifier;
            this.name = name;
            this.description = description;
            this.uri = targetUrl;
            // File and topic stay null for URL links, so IsBroken for them depends only on whether
            // uri is set.
            this.type = LinkType.Uri;
            this.file = null;
            this.topic = null;
            this.isBroken = null;
            this.topic = null;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Link" />.
        /// </summary>
        /// <param name="identifier">The unique identifier (i.e. User_Guide, Service_Manual, etc.) to create a runtime link to.</param>
        /// <param name="name">The name (or display caption) for this link.</param>
        /// <param name="description">A description of the content of this link.</param>
        /// <param name="file">The path, relative to the online help folder, of a content file to display for this link.</param>
        /// <param name="topic">The topic for the content. For pdf documents, this is the named destination. For CHM documents, this is the
        /// keyword to locate in the CHM file.</param>
        /// <param name="type">The type of link represented.</param>
        internal Link(string identifier, string name, string description, string file, string topic, LinkType type)
            : this()
        {
            // The this() call has already zeroed every field, so uri stays null here. Any type
            // other than Chm or Pdf throws InvalidOperationException.
            switch (type)
            {
                case LinkType.Chm:
                case LinkType.Pdf:
                    this.identifier = identifier;
                    this.name = name;
                    this.description = description;
                    // The file path is taken relative to the online help folder. Path.Combine
                    // returns the second path unchanged when it is rooted.
                    this.file = Path.Combine(Directories.OnlineHelp, file);
                    this.topic = topic;
                    this.type = type;
                    break;
                default:
                    throw new InvalidOperationException("Unsupported link type");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Link"/> structure
        /// </summary>
        /// <param name="identifier">The idenfier for the item.</param>
        public Link(String identifier)
            : this()
        {
            Link link;
            // Fields are copied from the mapped link, but isBroken stays null from this(), so this
            // copy runs its own check.
            if (AvailableLinks.TryGetValue(identifier, out link))
            {
                this.identifier = link.identifier;
                this.name = link.name;
                this.description = link.description;
                this.file = link.file;
                this.topic = link.topic;
                this.uri = link.uri;
                this.type = link.type;
            }
            else
            {
                // The identifier is kept, so this link still equals and hashes like a mapped link
                // with the same identifier, while reporting IsMappingBroken.
                this.identifier = identifier;
                this.name = String.Empty;
                this.description = String.Empty;
                this.uri = null;
                this.file = null;
                this.topic = null;
                this.type = LinkType.Unknown;
            }
        }
        #endregion Constructor(s)

        #region Properties
        /// <summary>
        /// Gets the name given to the link.
        /// </summary>
        [Category("Appearance")]
        [Description("The name to display for this link.")]
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the unique user identifier for this link.
        /// </summary>
        [Category("Behavior")]
        [Description("The unique identifier for this link.")]
        public String Identifier
        {
            get { return identifier; }
        }

        /// <summary>
        /// Gets the description of this link assigned by the manufacturer.
        /// </summary>
        [Description("The description to display for this link.")]
        [Category("Appearance")]
        public String Description
        {
            get { return description; }
        }

        /// <summary>
        /// Gets the uri formed for this link.
        /// </summary>
        [Category("Behavior")]
        [Description("The target URI of this link.")]
        public Uri TargetUri
        {
            get
            {
                switch (type)
                {
                    case LinkType.Chm:
                        // With file C:\Help\a.chm and topic x, this gives
                        // mk:@MSITStore:C:\Help\a.chm/::x.
                        return new Uri("mk:@MSITStore:" + file + "/::" + topic);
                    case LinkType.Pdf:
                        // With file C:\Help\m.pdf and topic Intro, this gives a file URI ending in
                        // #nameddest=Intro.
                        return new Uri(file + "#nameddest=" + topic);
                    case LinkType.Uri:
                        return uri;
                    case LinkType.Unknown:
                    default:
                        // Null here is why ShowTarget checks IsBroken first. A URL link that is
                        // not broken always has a non-null uri.
                        return null;
                }
            }
        }
        #endregion Properties

        #region Methods
        #region IEquatable Implementation
        /// <summary>
        /// Returns a value indicating equality to the specified <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj">The object to test.</param>
        /// <returns>True when the specified object is an instance of the same type and represents the
        /// same object.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Link))
            {
                return false;
            }

            return Equals((Link)obj);
        }

        /// <summary>
        /// Returns the hash code for this <see cref="Link"/>.
        /// </summary>
        /// <returns>The hash.</returns>
        public override int GetHashCode()
        {
            // The hash uses Identifier only, to stay consistent with Equals. A null identifier
            // hashes to 0, the same as Link.Empty.
            if (Identifier != null)
            {
                return Identifier.GetHashCode();
            }
            return 0;
        }

        /// <summary>
        /// Returns the common string representation.
        /// </summary>
        /// <returns>THe string.</returns>
        public override String ToString()
        {
            return "{Identifier=" + this.Identifier + ", Name=" + this.Name + ", Target=" + this.TargetUri + ", Description=" + this.Description + "}";
        }
        #endregion IEquatable Implementation

        #region Operators
        /// <summary>
        /// Returns a value indicating whether the two specified instances of <see cref="Link" /> are equal.
        /// </summary>
        /// <param name="left">The left hand value in the operator.</param>
        /// <param name="right">The right hand value in the operator.</param>
        /// <returns>True if the two instances are equal.</returns>
        public static bool operator ==(Link left, Link right)
        {
            // Delegates to Equals, so two links with the same identifier but different targets
            // compare equal.
            return left.Equals(right);
        }

        /// <summary>
        /// Returns a value indicating whether the two specified instances of <see cref="Link" /> are NOT equal.
        /// </summary>
        /// <param name="left">The left hand value in the operator.</param>
        /// <param name="right">The right hand value in the operator.</param>
        /// <returns>True if the two instances are not equal.</returns>
        public static bool operator !=(Link left, Link right)
        {
            return !left.Equals(right);
        }
        #endregion Operators

        #region IEquatable<Link> Implementation
        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(Link other)
        {
            // links are equal based solely on identfier
            return other.Identifier == this.Identifier;
        }
        #endregion IEquatable<Link> Implementation

        #region Static Operations
        /// <summary>
        /// Gets a collection of the available links for use by the application.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not complex, just a lot of references.")]
        public static LinkCollection AvailableLinks
        {
            get
            {
                // The map is loaded at most once. After a handled failure the empty collection is
                // kept, so the file is not read again for the life of the process.
                if (links == null)
                {
                    try
                    {
                        var bytes = FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(Directories.LinkMapFile), true);
                        // Null bytes leave links null, which falls through to the empty collection
                        // below.
                        if (bytes != null)
                        {
                            using (var stream = new MemoryStream(bytes))
                            {
                                links = LinkMapDocument.Deserialize(stream);
                            }
                        }
                    }
                    catch (LinkException ex)
                    {
                        var builder = new StringBuilder();
                        // Only LinkException and IOException are caught here. Any other exception
                        // propagates and leaves links null, so the next access tries to load
                        // again.
                        if (ex.Exceptions.Count > 0)
                        {
                            builder.Append("\r\nExceptions:\r\n");
                            foreach (Exception exception in ex.Exceptions)
                            {
                                builder.Append("   " + exception + "\r\n");
                            }
                        }

                        StatusLog.Add(new StatusMessage(builder.ToString(), StatusMessageType.Warning, ex));
                    }
                    catch (IOException ex)
                    {
                        StatusLog.Add(new StatusMessage("Could not load help link map", StatusMessageType.Warning, ex));
                    }

                    if (links == null)
                    {
                        // Callers never receive null: a failed load still yields an empty
                        // collection.
                        links = new LinkCollection(new Link[] { });
                    }
                }
                return links;
            }
        }

        static Form hiddenForm = null;

        /// <summary>
        /// One hidden form serves as the parent for every Help.ShowHelp call. Its Disposed handler
        /// clears the field, so the next call builds a new one.
        /// </summary>
        private static void CreateHiddenForm()
        {
            if (hiddenForm == null)
            {
                hiddenForm = new System.Windows.Forms.Form();
                hiddenForm.CreateControl();
                hiddenForm.Disposed += delegate
                {
                    hiddenForm = null;
                };
            }
        }

        static WebBrowser browser = null;
        static Form browserForm = null;

        private static void BrowseTo(Link link)
        {
            // A single browser window is reused; a new one is created only when none exists or the
            // user closed it.
            if (browserForm == null || browserForm.IsDisposed)
            {
                browserForm = new System.Windows.Forms.Form();
                browserForm.StartPosition = FormStartPosition.CenterParent;
                // Two thirds of the primary working area; for example, 1920 by 1040 gives a 1280
                // by 693 window.
                browserForm.Size = new Size(Screen.PrimaryScreen.WorkingArea.Width * 2 / 3, Screen.PrimaryScreen.WorkingArea.Height * 2 / 3);
                browserForm.Icon = ApplicationInformation.Branding.ProductIcon;
            }
            else
            {
                // The old browser is disposed first because Controls.Clear only removes controls
                // and does not dispose them.
                DisposeWebBrowserControl();
                browserForm.Controls.Clear();
            }

            browser = new System.Windows.Forms.WebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.Visible = true;

            browser.Navigate(link.TargetUri);
            browserForm.Controls.Add(browser);
            browserForm.Show();
            browserForm.BringToFront();
            browserForm.Text = link.Name;
        }

        /// <summary>
        /// Releases the web browser control used to display content, if any.
        /// </summary>
        public static void DisposeWebBrowserControl()
        {
            if (browser != null && !browser.IsDisposed)
            {
                browser.Visible = false;
                // Navigating to about:blank and pumping messages until the browser is idle unloads
                // the current page before disposal. DoEvents can run other UI events during this
                // loop.
                browser.Navigate(new Uri("about:blank"));

                while (browser.IsBusy)
                {
                    Application.DoEvents();
                }
                // Asks COM to unload libraries no longer in use, such as components loaded by the
                // page just released.
                NativeMethods.CoFreeUnusedLibraries();
                browser.Dispose();
                browser = null;
            }
        }

        /// <summary>
        /// Checks that the PDF viewer registry key exists. If the Acrobat Reader key fails, it falls back to check for the
        /// presence of an AdobeViewer key under the Adobe Acrobat key.
        /// </summary>
        private static bool CheckPdfViewerExists()
        {
            bool result = false;
            Microsoft.Win32.RegistryKey swSoftware = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software");
            Microsoft.Win32.RegistryKey swAdobe = swSoftware.OpenSubKey("Adobe");
            if (swAdobe != null)
            {
                Microsoft.Win32.RegistryKey swAcrobat = swAdobe.OpenSubKey("Adobe Acrobat");
                // A reader key alone is enough. The viewer key under the other product key is
                // searched only when the reader key is missing.
                Microsoft.Win32.RegistryKey swReader = swAdobe.OpenSubKey("Acrobat Reader");
                if (swReader != null)
                {
                    result = true;
                }
                else if (swAcrobat != null)
                {
                    Microsoft.Win32.RegistryKey swAdobeViewer;
                    var gTags = swAcrobat.GetSubKeyNames();
                    // Subkey names are tried in reverse of the order returned; the first one
                    // holding an AdobeViewer key ends the search.
                    foreach (var tag in Enumerable.Reverse(gTags))
                    {
                        swAdobeViewer = swAcrobat.OpenSubKey(tag).OpenSubKey("AdobeViewer");
                        if (swAdobeViewer != null)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Shows the content for the specified link.
        /// </summary>
        /// <param name="link">The link to view.</param>
        public static void ShowTarget(Link link)
        {
            // Broken links are ignored without any message to the user.
            if (!link.IsBroken)
            {
                switch (link.type)
                {
                    case LinkType.Uri:
                        CreateHiddenForm();
                        // The absolute URI string is passed to Help.ShowHelp, with the hidden form
                        // as parent.
                        System.Windows.Forms.Help.ShowHelp(hiddenForm, link.TargetUri.AbsoluteUri);
                        break;
                    case LinkType.Pdf:
                        // Without the reader registry keys nothing opens and only an error message
                        // is shown.
                        if (CheckPdfViewerExists())
                        {
                            BrowseTo(link);
                        }
                        else
                        {
                            MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Resources.Message_NeedToHaveAdobeReaderInstalledToViewTheRequestedInformation), ApplicationInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case LinkType.Chm:
                        CreateHiddenForm();
                        // Opens the compiled help file at the topic given by the topic string.
                        System.Windows.Forms.Help.ShowHelp(hiddenForm, link.file, HelpNavigator.Topic, link.topic);
                        break;
                }
            }
        }

        private static class NativeMethods
        {
            [DllImport("ole32.dll")]
            public static extern void CoFreeUnusedLibraries();
        }

        /// <summary>
        /// Shows the content for the specified link.
        /// </summary>
        /// <param name="identifier">The identifier of the link to view.</param>
        public static void ShowTarget(String identifier)
        {
            ShowTarget(AvailableLinks[identifier]);
        }
        #endregion Static Operations
        #endregion Methods

        /// <summary>
        /// Unknown is 0, so default(Link), and therefore Link.Empty, has type Unknown and a null
        /// identifier.
        /// </summary>
        internal enum LinkType
        {
            Unknown = 0,
            Chm = 1,
            Uri = 2,
            Pdf = 3,
        }
    }
}
