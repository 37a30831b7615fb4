/*
 * Routes the standard edit commands (undo, cut, copy, delete, paste, select all) to one target
 * object chosen at run time, so the target does not have to implement ISupportEdit itself.
 * SetTarget sorts the target into an ISupportEdit implementer, a TextBoxBase or a WebBrowser and
 * stores it in at most one of three fields. Every Can* property and every command then works
 * through whichever field is set. Text boxes take part only while they have focus. A browser
 * document supports only copy and select all, which are checked through the document's COM command
 * interface declared below. Each command checks its own Can* property first, so calling it while
 * it is unavailable does nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using EvroRia.Common.Status;
using EvroRia.Interfaces;
using System.Runtime.CompilerServices;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Implements ISupportEdit by delegating to the stored target. With no target set, as after the
    /// parameterless constructor or for an object of none of the three kinds, every Can* property
    /// is false and every command is a no-op.
    /// </summary>
    public class EditSupportHelper : ISupportEdit
    {
        /// <summary>
        /// Holds the target when it implements ISupportEdit itself. SetTarget checks this kind
        /// first, so a text box subclass that also implements ISupportEdit goes through its own
        /// implementation.
        /// </summary>
        private ISupportEdit supportEdit;
        /// <summary>
        /// Holds the target when it is a TextBoxBase, such as a TextBox or RichTextBox. It is set
        /// only when supportEdit stayed null.
        /// </summary>
        private TextBoxBase textBox;
        /// <summary>
        /// Holds the target when it is a WebBrowser. It is set only when neither other field
        /// matched, so at most one of the three fields is non-null at any time.
        /// </summary>
        private WebBrowser browser;

        /// <summary>
        /// COM declaration of the base document interface, needed here only as the base type of
        /// IHTMLDocument2. COM binds by the GUID and dispatch IDs, so they must stay exactly as
        /// written.
        /// </summary>
        [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
        private interface IHTMLDocument
        {
            /// <summary>
            /// Base member that the derived interface has to declare again at the same dispatch ID,
            /// for the reason given in IHTMLDocument2.
            /// </summary>
            [DispId(0x3e9)]
            object Script { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3e9), TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        }

        /// <summary>
        /// HTML document interface used to ask the loaded page whether a command is enabled. There
        /// is no InterfaceType attribute, so interop treats the interface as dual and calls it
        /// through its vtable. The members must therefore keep exactly this order, with nothing
        /// removed or inserted, because each member fixes the slot of every member after it,
        /// queryCommandEnabled included.
        /// </summary>
        [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
        private interface IHTMLDocument2 : IHTMLDocument
        {
            /// <summary>
            /// COM interop does not place inherited interface members in the derived vtable. Script
            /// is declared again here with new so that it takes the first slot, as it does in the
            /// native interface.
            /// </summary>
            [DispId(0x3e9)]
            new object Script { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3e9), TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
            [DispId(0x3eb)]
            object all { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3eb)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3ec)]
            object body { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ec)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3ed)]
            object activeElement { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3f3)]
            object images { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3f0)]
            object applets { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3f1)]
            object links { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3f2)]
            object forms { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f2)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3ef)]
            object anchors { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ef)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3f4)]
            string title { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f4)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f4)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(0x3f5)]
            object scripts { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f5)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3f6)]
            string designMode { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f6), TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f6), TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(0x3f9)]
            object selection { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f9)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3fa)]
            string readyState { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fa), TypeLibFunc(TypeLibFuncFlags.FBindable)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x3fb)]
            object frames { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fb)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3f7)]
            object embeds { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3fd)]
            object plugins { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fd)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x3fe)]
            object alinkColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fe)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fe)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-501)]
            object bgColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(-501)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-501)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147413110)]
            object fgColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147413110)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147413110)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(0x400)]
            object linkColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x400)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x400)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(0x3ff)]
            object vlinkColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ff)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ff)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(0x403)]
            string referrer { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x403)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x402)]
            object location { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x402)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x404)]
            string lastModified { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x404)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x401)]
            string url { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x401)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x401)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(0x405)]
            string domain { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x405)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x405)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(0x406)]
            string cookie { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x406)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x406)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(0x407)]
            bool expando { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FBindable), DispId(0x407)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x407), TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FBindable)] [param: In] set; }
            [DispId(0x408)]
            string charset { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x408), TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x408), TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(0x409)]
            string defaultCharset { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x409)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x409)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(0x411)]
            string mimeType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x411)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x412)]
            string fileSize { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x412)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x413)]
            string fileCreatedDate { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x413)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x414)]
            string fileModifiedDate { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x414)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x415)]
            string fileUpdatedDate { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x415)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x416)]
            string security { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x416)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x417)]
            string protocol { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x417)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x418)]
            string nameProp { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x418)] [return: MarshalAs(UnmanagedType.BStr)] get; }
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x41e)]
            void write([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] params object[] psarray);
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x41f)]
            void writeln([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] params object[] psarray);
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x420)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            object open([Optional, MarshalAs(UnmanagedType.BStr), In] string url, [Optional, MarshalAs(UnmanagedType.Struct), In] object name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object features, [Optional, MarshalAs(UnmanagedType.Struct), In] object replace);
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x421)]
            void close();
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x422)]
            void clear();
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x423)]
            bool queryCommandSupported([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
            /// <summary>
            /// Only member this class calls, from CanCopy and CanSelectAll. It reports whether the
            /// document currently allows the named command, here Copy or SelectAll.
            /// </summary>
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x424)]
            bool queryCommandEnabled([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
            [DispId(0x425), MethodImpl(MethodImplOptions.InternalCall)]
            bool queryCommandState([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
            [DispId(0x426), MethodImpl(MethodImplOptions.InternalCall)]
            bool queryCommandIndeterm([MarshalAs(UnmanagedType.BStr), In] string cmdID);
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x427)]
            [return: MarshalAs(UnmanagedType.BStr)]
            string queryCommandText([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x428)]
            [return: MarshalAs(UnmanagedType.Struct)]
            object queryCommandValue([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
            /// <summary>
            /// Kept so that later members stay in their vtable slots. This class runs commands
            /// through the managed HtmlDocument.ExecCommand instead.
            /// </summary>
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x429)]
            bool execCommand([MarshalAs(UnmanagedType.BStr), In] string cmdID, [In, Optional] bool showUI, [Optional, In, MarshalAs(UnmanagedType.Struct)] object value);
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x42a)]
            bool execCommandShowHelp([MarshalAs(UnmanagedType.BStr), In] string cmdID);
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x42b)]
            [return: MarshalAs(UnmanagedType.Interface)]
            object createElement([MarshalAs(UnmanagedType.BStr), In] string eTag);
            [DispId(-2147412099)]
            object onhelp { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412099), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412099), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412104)]
            object onclick { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412104)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412104)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412103)]
            object ondblclick { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412103)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412103), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412106)]
            object onkeyup { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412106)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412106)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412107)]
            object onkeydown { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412107)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412107), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412105)]
            object onkeypress { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412105)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412105), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412109)]
            object onmouseup { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412109), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412109)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412110)]
            object onmousedown { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412110)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412110)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412108)]
            object onmousemove { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412108), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412108), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412111)]
            object onmouseout { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412111)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412111)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412112)]
            object onmouseover { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412112)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412112), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412087)]
            object onreadystatechange { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412087), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412087), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412090)]
            object onafterupdate { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412090), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412090), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412094)]
            object onrowexit { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412094), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412094)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412093)]
            object onrowenter { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412093)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412093)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412077)]
            object ondragstart { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412077), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412077)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412075)]
            object onselectstart { [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412075), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412075), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x42c)]
            [return: MarshalAs(UnmanagedType.Interface)]
            object elementFromPoint([In] int x, [In] int y);
            [DispId(0x40a)]
            object parentWindow { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40a)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x42d)]
            object styleSheets { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x42d)] [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(-2147412091)]
            object onbeforeupdate { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412091)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147412091), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [DispId(-2147412074)]
            object onerrorupdate { [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412074)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind), DispId(-2147412074)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x42e)]
            [return: MarshalAs(UnmanagedType.BStr)]
            string toString();
            /// <summary>
            /// Last member of the declaration. A member added after it would not move any slot that
            /// this class uses.
            /// </summary>
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x42f)]
            [return: MarshalAs(UnmanagedType.Interface)]
            object createStyleSheet([Optional, In, MarshalAs(UnmanagedType.BStr)] string bstrHref, [Optional, In] int lIndex);
        }

        /// <inheritdoc />
        public EditSupportHelper()
        { }

        /// <inheritdoc />
        public EditSupportHelper(object target)
        {
            // Classifies the target at once, so a helper built this way can answer Can* queries
            // without a separate SetTarget call.
            SetTarget(target);
        }

        /// <summary>
        /// Allows adding support even if object is not know about this support
        /// </summary>
        public void SetTarget(object target)
        {
            // Passing the current target again changes nothing. Any other object, null included,
            // clears all three fields and then classifies the new object. When every field is
            // already null and target is null, the condition is false and the state stays all
            // null, which gives the same result.
            if (target != supportEdit && target != textBox && target != browser)
            {
                // All three fields are cleared first, so a previous target of another kind is
                // dropped even when the new object matches no kind.
                supportEdit = null;
                textBox = null;
                browser = null;
                // Classification order is ISupportEdit, then TextBoxBase, then WebBrowser. An
                // object matching none leaves every field null, and the helper then reports every
                // command as unavailable.
                supportEdit = target as ISupportEdit;
                if (supportEdit == null)
                {
                    textBox = target as TextBoxBase;
                    // Reached only when the target is not a text box. For any object that is
                    // neither of the first two kinds nor a WebBrowser, the cast below yields null.
                    if (textBox == null)
                        browser = target as WebBrowser;
                }
            }
        }

        /// <summary>
        /// Clipboard.GetDataObject can throw exceptions.  Eat them
        /// </summary>
        private IDataObject SafeGetClipboardDataObject()
        {
            // Starts as null, so a failed read reaches callers as "no clipboard data".
            IDataObject cbData = null;
            try
            {
                // Reading the clipboard can raise ExternalException, for example when another
                // process has it open.
                cbData = Clipboard.GetDataObject();
            }
            catch (ExternalException exc)
            {
                // The failure is logged as an exception status entry, with this helper as the
                // source, instead of propagating, so CanPaste does not throw for it. Only
                // ExternalException is caught; any other exception type still propagates.
                StatusLog.Add(new StatusMessage(exc.Message, StatusMessageType.Exception, this));
            }
            return cbData;
        }

        #region ISupportEdit Members

        /// <inheritdoc />
        public bool CanUndo
        {
            // Browser targets have no undo path, so for them this is always false.
            get
            {
                // A text box counts only while it has focus, so undo applies to the control the
                // user is working in and not to an unfocused one.
                return (null != supportEdit && supportEdit.CanUndo) ||
                    (null != textBox && textBox.Focused && textBox.CanUndo);
            }
        }

        /// <inheritdoc />
        public bool CanCopy
        {
            get
            {
                // A text box needs only focus and a non-empty selection, even if it is read-only.
                // For a browser the checks run left to right and stop at the first false one. The
                // page must be fully loaded, its DOM document must report Copy as enabled, and its
                // body must contain at least one element. The null checks come before the COM cast
                // and the query, so neither runs on a missing document.
                return (supportEdit != null && supportEdit.CanCopy) ||
                    (textBox != null && textBox.Focused && textBox.SelectionLength > 0) ||
                    (browser != null &&
                     browser.ReadyState == WebBrowserReadyState.Complete &&
                     browser.Document != null &&
                     browser.Document.DomDocument != null &&
                     ((IHTMLDocument2)browser.Document.DomDocument).queryCommandEnabled("Copy") &&
                     browser.Document.Body != null &&
                     browser.Document.Body.All != null &&
                     browser.Document.Body.All.Count > 0);
            }
        }

        /// <inheritdoc />
        public bool CanCut
        {
            // Cut needs both halves to be true. For a text box that means focused, writable and
            // with a selection. CanDelete is never true for a browser, so cut is never offered
            // there.
            get { return CanCopy && CanDelete; }
        }

        /// <inheritdoc />
        public bool CanDelete
        {
            get
            {
                // Unlike CanCopy, this excludes a read-only text box, because deleting would
                // change its text. There is no browser clause, so a browser target never supports
                // delete.
                return (supportEdit != null && supportEdit.CanDelete) ||
                    (textBox != null && textBox.Focused && !textBox.ReadOnly && textBox.SelectionLength > 0);
            }
        }

        /// <inheritdoc />
        public bool CanPaste
        {
            get
            {
                // Written as an if/else chain instead of one expression because the text box
                // branch has to read the clipboard. A browser target matches no branch, so the
                // result stays false.
                bool retval = false;
                if (supportEdit != null)
                {
                    retval = supportEdit.CanPaste;
                }
                else if (textBox != null && !textBox.ReadOnly && textBox.Focused)
                {
                    // Reached only for a focused, writable text box, so the clipboard is read only
                    // when a paste could actually happen.
                    IDataObject cbData = SafeGetClipboardDataObject();
                    // A null data object, whether from a logged failure or an empty clipboard
                    // read, leaves paste disabled.
                    if (cbData != null)
                    {
                        // A RichTextBox can accept formats other than plain text, so it is asked
                        // about each format on the clipboard.
                        RichTextBox rtb = textBox as RichTextBox;
                        // RichTextBox derives from TextBoxBase, so the single textBox field can
                        // hold either kind, and this cast tells them apart.
                        if (rtb != null)
                        {
                            // Passing true also lists formats the data object can convert to, so a
                            // format that is reachable only through conversion still counts.
                            string[] formats = cbData.GetFormats(true);
                            // Stops at the first format the rich text box accepts. If the format
                            // array is empty, the loop body never runs and the result stays false.
                            foreach (string format in formats)
                                if (rtb.CanPaste(DataFormats.GetFormat(format)))
                                {
                                    retval = true;
                                    break;
                                }
                        }
                        else
                        {
                            // A plain text box pastes only text, so anything else on the
                            // clipboard, an image for example, leaves paste disabled.
                            retval = cbData.GetDataPresent(DataFormats.Text);
                        }
                    }
                }
                return retval;
            }
        }

        /// <inheritdoc />
        public bool CanSelectAll
        {
            get
            {
                // A text box needs focus and at least one character. The browser clause mirrors
                // CanCopy but asks the document about SelectAll instead of Copy.
                return (supportEdit != null && supportEdit.CanSelectAll) ||
                    (textBox != null && textBox.Focused && textBox.Text.Length > 0) ||
                    (browser != null &&
                     browser.ReadyState == WebBrowserReadyState.Complete &&
                     browser.Document != null &&
                     browser.Document.DomDocument != null &&
                     ((IHTMLDocument2)browser.Document.DomDocument).queryCommandEnabled("SelectAll") &&
                     browser.Document.Body != null &&
                     browser.Document.Body.All != null &&
                     browser.Document.Body.All.Count > 0);
            }
        }

        /// <inheritdoc />
        public void Cut()
        {
            // The guard repeats the availability checks, so calling Cut while it is disabled does
            // nothing instead of failing. No browser branch is needed because CanCut is never true
            // for a browser.
            if (CanCut)
            {
                if (supportEdit != null)
                    supportEdit.Cut();
                else if (textBox != null)
                    textBox.Cut();
            }
        }

        /// <inheritdoc />
        public void Copy()
        {
            // Each branch matches the clause of CanCopy that made it true. Only one field can be
            // set, so only one branch can apply.
            if (CanCopy)
            {
                // The browser copy uses the managed HtmlDocument.ExecCommand with no UI and no
                // value, not the COM interface that the availability check used.
                if (supportEdit != null)
                    supportEdit.Copy();
                else if (textBox != null)
                    textBox.Copy();
                else if (browser != null &&
                     browser.Document != null)
                    browser.Document.ExecCommand("Copy", false, null);
            }
        }

        /// <inheritdoc />
        public void Delete()
        {
            // CanDelete is true only for an ISupportEdit target or a focused, writable text box
            // with a selection, so those are the only two branches.
            if (CanDelete)
            {
                if (supportEdit != null)
                {
                    supportEdit.Delete();
                }
                else if (textBox != null)
                {
                    // Saved before the text is replaced, because assigning Text replaces the
                    // content and with it the current selection.
                    int selStart = textBox.SelectionStart;
                    StringBuilder result = new StringBuilder(textBox.Text);
                    // Removes exactly the selected range. For Text "abcdef" with SelectionStart 2
                    // and SelectionLength 3, the result is "abf".
                    result.Remove(textBox.SelectionStart, textBox.SelectionLength);
                    // The whole edited text is written back in a single assignment.
                    textBox.Text = result.ToString();
                    // Puts the caret where the selection began. In the example it sits at index 2,
                    // between "ab" and "f", with nothing selected.
                    textBox.SelectionStart = selStart;
                    textBox.SelectionLength = 0;
                }
            }
        }

        /// <inheritdoc />
        public void Paste()
        {
            // Relies on CanPaste, so a text box pastes only when the clipboard holds a format it
            // accepts. A browser target never pastes.
            if (CanPaste)
            {
                if (supportEdit != null)
                    supportEdit.Paste();
                else if (textBox != null)
                    textBox.Paste();
            }
        }

        /// <inheritdoc />
        public void SelectAll()
        {
            // Select all works for all three kinds of target. For a browser it runs the document's
            // SelectAll command, but only once the page is loaded and has a non-empty body.
            if (CanSelectAll)
            {
                if (supportEdit != null)
                    supportEdit.SelectAll();
                else if (textBox != null)
                    textBox.SelectAll();
                else if (browser != null &&
                     browser.Document != null)
                    browser.Document.ExecCommand("SelectAll", false, null);
            }
        }

        /// <inheritdoc />
        public void Undo()
        {
            // Only an ISupportEdit target or a focused text box can undo. For a text box, the
            // control's own undo buffer decides what is reverted.
            if (CanUndo)
            {
                // Mirrors the branches of CanUndo. There is no browser branch, which matches the
                // browser's CanUndo of false.
                if (supportEdit != null)
                    supportEdit.Undo();
                else if (textBox != null)
                    textBox.Undo();
            }
        }
        #endregion
    }
}
