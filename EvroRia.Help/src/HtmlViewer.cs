/*
 * Shows help pages (IHtmlPage) in an embedded web browser and keeps back and forward history for
 * them. NavigateTo, NavigateBack and NavigateForward raise PageChanging, which handlers can
 * cancel, and then go through ChangeCurrentPage. ChangeCurrentPage updates the two history stacks,
 * closes external viewers, reloads the page HTML and raises PageChanged. Links clicked inside the
 * browser are cancelled and turned into in-page jumps that raise PageNavigating and scroll to a
 * matching element. Edit and search commands are forwarded to helper objects that are re-pointed
 * at the browser after every reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EvroRia.Collections;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms;

namespace EvroRia.Help
{
    public class HtmlViewer : UserControl, ISupportEdit, IProvideHtml, ISearchable
    {
        public HtmlViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Separates an ordinary navigation (None) from a back or forward move (Stack).
        /// NavigateStacks sets Stack before calling ChangeCurrentPage, so the page being left is
        /// not pushed onto the back history a second time and the forward history is kept.
        /// ChangeCurrentPage then resets the state to None.
        /// </summary>
        private enum NavigationState
        {
            None,
            Stack
        }

        /// <summary>
        /// Runs on every page change. It hides the shared external form without disposing it, so
        /// ShowInNewWindow can reuse it. It asks each tracked process that is still running to
        /// close its main window, then forgets all tracked processes, including ones that had
        /// already exited.
        /// </summary>
        private void HideExternalForms()
        {
            if (externalUrlForm != null)
            {
                externalUrlForm.Hide();
            }

            foreach (var process in spawnedProcesses)
            {
                if (!process.HasExited)
                {
                    process.CloseMainWindow();
                    process.Close();
                }
            }
            spawnedProcesses.Clear();
        }

        /// <summary>
        /// Addresses that ExternalUrlForm.CanDisplay accepts open in one ExternalUrlForm, created
        /// on first use and reused afterwards. Anything else goes to Process.Start, and the started
        /// process is remembered so it can be closed later. A null result, which Process.Start
        /// returns when no new process is started, is not tracked.
        /// </summary>
        protected void ShowInNewWindow(string title, string path)
        {
            if (ExternalUrlForm.CanDisplay(path))
            {
                if (externalUrlForm == null)
                {
                    externalUrlForm = new ExternalUrlForm();
                }

                externalUrlForm.Show(new Uri(path), title);
            }
            else
            {
                var process = Process.Start(path);
                if (process != null && !spawnedProcesses.Contains(process))
                {
                    spawnedProcesses.Add(process);
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IHtmlPage CurrentPage { get; private set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanGoBack
        {
            get
            {
                // Also false while navigationState is Stack, which covers the span inside
                // NavigateStacks until ChangeCurrentPage resets it.
                return backHistory.Count > 0 && navigationState == NavigationState.None;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanGoForward
        {
            get
            {
                return forwardHistory.Count > 0 && navigationState == NavigationState.None;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<IHtmlPage> BackHistory
        {
            // Returns a read-only copy in stack order, with the most recently left page first, so
            // later navigation does not alter a list already handed out.
            get { return backHistory.ToList().AsReadOnly(); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<IHtmlPage> ForwardHistory
        {
            get { return forwardHistory.ToList().AsReadOnly(); }
        }

        private static readonly object EventPageChanged = new object();

        [Category("Behavior"), Description("Signifies that the page being viewed has changed.")]
        public event EventHandler PageChanged
        {
            add
            {
                Events.AddHandler(EventPageChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventPageChanged, value);
            }
        }

        protected virtual void OnPageChanged(EventArgs args)
        {
            var eh = Events[EventPageChanged] as EventHandler;
            if (eh != null)
            {
                eh(this, args);
            }
        }

        private static readonly object EventPageChanging = new object();

        [Category("Behavior"), Description("Indicates that the current page is changing.")]
        public event EventHandler<PageChangingEventArgs> PageChanging
        {
            add
            {
                Events.AddHandler(EventPageChanging, value);
            }
            remove
            {
                Events.RemoveHandler(EventPageChanging, value);
            }
        }

        /// <summary>
        /// Raised before any page change. Setting Cancel stops NavigateTo and NavigateStacks before
        /// the history or CurrentPage is touched.
        /// </summary>
        protected virtual void OnPageChanging(PageChangingEventArgs args)
        {
            var eh = Events[EventPageChanging] as EventHandler<PageChangingEventArgs>;
            if (eh != null)
            {
                eh(this, args);
            }
        }

        private static readonly object EventPageNavigating = new object();

        [Category("Behavior"), Description("Indicates that page navigation is being requested.")]
        public event EventHandler<PageNavigatingEventArgs> PageNavigating
        {
            add
            {
                Events.AddHandler(EventPageNavigating, value);
            }
            remove
            {
                Events.RemoveHandler(EventPageNavigating, value);
            }
        }

        /// <summary>
        /// Raised for every in-page jump. The element looked up is the one named by args.Target
        /// after the handlers return.
        /// </summary>
        protected virtual void OnPageNavigating(PageNavigatingEventArgs args)
        {
            var eh = Events[EventPageNavigating] as EventHandler<PageNavigatingEventArgs>;
            if (eh != null)
            {
                eh(this, args);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // we need to navigate away when hiding the control to avoid holding a reference to our owner
            if (!Visible)
            {
                // Because the new page is null, ChangeCurrentPage also empties both history stacks
                // here. A PageChanging handler can still cancel this.
                NavigateToBlank();
            }

            base.OnHandleDestroyed(e);
        }

        public void ClearHistory()
        {
            backHistory.Clear();
            forwardHistory.Clear();
        }

        private void RefreshHtml()
        {
            if (CurrentPage != null)
            {
                // Assigning DocumentText reloads the browser, which ends in OnDocumentCompleted,
                // where any pending in-page target is applied.
                htmlView.DocumentText = CurrentPage.Html;
            }
            else
            {
                htmlView.DocumentText = string.Empty;
            }

            // force context menu handling to this page
            editSupport.SetTarget(htmlView);
            searchSupport.SetTarget(htmlView);
        }

        public void NavigateBack()
        {
            NavigateBack(1);
        }

        public void NavigateBack(int numberOfEntries)
        {
            NavigateStacks(backHistory, forwardHistory, numberOfEntries);
        }

        public void NavigateForward()
        {
            NavigateForward(1);
        }

        public void NavigateForward(int numberOfEntries)
        {
            NavigateStacks(forwardHistory, backHistory, numberOfEntries);
        }

        /// <summary>
        /// Zero throws. A count larger than the from stack, or a call while a stack move is in
        /// progress, does nothing. Example: the back stack is C, B, A (C on top), the current page
        /// is D, and NavigateBack(2) is called. The target is B. D is pushed onto the forward
        /// stack, C is popped and pushed after it, and B is popped and shown. The forward stack is
        /// now C, D with C on top, so NavigateForward() returns to C.
        /// </summary>
        private void NavigateStacks(Stack<IHtmlPage> from, Stack<IHtmlPage> to, int numberOfEntries)
        {
            if (numberOfEntries == 0)
            {
                throw new ArgumentOutOfRangeException("numberOfEntries", "Cannot navigate zero topics");
            }

            if (navigationState == NavigationState.None && numberOfEntries <= from.Count)
            {
                // Peeks at the target without popping, so the stacks stay intact if a handler
                // cancels.
                var targetPage = from.Skip(numberOfEntries - 1).First();
                var args = new PageChangingEventArgs(targetPage, true);
                OnPageChanging(args);
                if (!args.Cancel)
                {
                    navigationState = NavigationState.Stack;
                    to.Push(CurrentPage);
                    IHtmlPage retrievedPage = null;
                    for (int i = 0; i < numberOfEntries - 1; ++i)
                    {
                        retrievedPage = from.Pop();
                        to.Push(retrievedPage);
                    }

                    retrievedPage = from.Pop();
                    // Unlike NavigateTo(IHtmlPage), the page shown here is the one popped, not
                    // args.Target.
                    ChangeCurrentPage(retrievedPage);
                }
            }
        }

        public void NavigateToBlank()
        {
            NavigateTo((IHtmlPage)null);
        }

        /// <summary>
        /// Does nothing when the requested page is the same instance as the current one or has the
        /// same Identifier. Otherwise it raises PageChanging and, unless the change is cancelled,
        /// shows the page read back from args.Target.
        /// </summary>
        public void NavigateTo(IHtmlPage page)
        {
            if (CurrentPage != page)
            {
                if (CurrentPage == null || page == null || CurrentPage.Identifier != page.Identifier)
                {
                    var args = new PageChangingEventArgs(page, false);
                    OnPageChanging(args);
                    if (!args.Cancel)
                    {
                        ChangeCurrentPage(args.Target);
                    }
                }
            }
        }

        /// <summary>
        /// An ordinary navigation pushes the old page onto the back stack and drops all forward
        /// history. A stack move has already rearranged both stacks, so only the state is reset.
        /// </summary>
        private void ChangeCurrentPage(IHtmlPage page)
        {
            if (CurrentPage == null || page == null)
            {
                // navigating to blank page or setting first page -- we no longer have any history
                ClearHistory();
                navigationState = NavigationState.None;
            }
            else
            {
                switch (navigationState)
                {
                    case NavigationState.None:
                        backHistory.Push(CurrentPage);
                        forwardHistory.Clear();
                        break;

                    default:
                        navigationState = NavigationState.None;
                        break;
                }
            }

            // This order loads the new HTML and closes external viewers before PageChanged
            // handlers run, so those handlers read CurrentPage, PageTitle and BreadCrumbSummary
            // already updated.
            CurrentPage = page;    
            HideExternalForms();
            RefreshHtml();
            OnPageChanged(EventArgs.Empty);
        }

        /// <summary>
        /// When the page changes, the in-page target is stored and applied in OnDocumentCompleted
        /// once the new HTML has loaded. When the page is unchanged (same instance or same
        /// Identifier), the jump happens at once.
        /// </summary>
        public void NavigateTo(IHtmlPage page, string targetWithinPage)
        {
            if (CurrentPage != page)
            {
                if (CurrentPage == null || page == null || CurrentPage.Identifier != page.Identifier)
                {
                    inPageUriTarget = targetWithinPage;
                    NavigateTo(page);
                    return;
                }
            }

            if (CurrentPage != null && !string.IsNullOrEmpty(targetWithinPage))
            {
                NavigateTo(targetWithinPage);
            }
        }

        /// <summary>
        /// Throws when there is no current page. The element named by args.Target is looked up in
        /// the loaded document and scrolled so its top aligns with the top of the view. A name that
        /// matches nothing does nothing.
        /// </summary>
        private void NavigateTo(string uri)
        {
            if (CurrentPage == null)
            {
                throw new InvalidOperationException("Need an IHtmlPage instance first");
            }

            var args = new PageNavigatingEventArgs(uri);
            OnPageNavigating(args);
            if (!args.Cancel)
            {
                var targetElement = htmlView.Document.All[args.Target];
                if (targetElement != null)
                {
                    targetElement.ScrollIntoView(true);
                }
            }
        }

        private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // "about:blank" is issued when creating a new document context to draw the html in
            // intercept all other navigation requests and show only if final target
            if (e.Url.OriginalString != "about:blank")
            {
                // Cancelling keeps the rendered help page in place, and the requested address is
                // treated as an in-page target instead.
                e.Cancel = true;
                NavigateTo(e.Url.OriginalString);
            }
        }

        private void OnNewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // suppress new windows
            e.Cancel = true;
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // navigate to target histories from navigate actions that were triggered from other HTML
            // content
            var target = inPageUriTarget;
            // Cleared before use, so a later reload does not jump to an old target again.
            inPageUriTarget = string.Empty;
            if (CurrentPage != null && !string.IsNullOrEmpty(target))
            {
                NavigateTo(target);
            }
        }

        /// <summary>
        /// Target waiting for the next DocumentCompleted; set by NavigateTo(IHtmlPage, string) and
        /// consumed in OnDocumentCompleted.
        /// </summary>
        private string inPageUriTarget;

        private NavigationState navigationState;

        private ExternalUrlForm externalUrlForm;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string PageTitle
        {
            get
            {
                return (CurrentPage != null) ? CurrentPage.Title : string.Empty;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string BreadCrumbSummary
        {
            get
            {
                // BackHistory lists the most recent page first, so history.First() is the page
                // just left and history.Last() the oldest. Example: after visiting A, B, C and now
                // D, AtLeast(3) is true and the result is "A ... > C > D". After visiting B, C, D
                // (two back entries) it is "B > C > D". With one entry it is "C > D", and with
                // none it is only the current title.
                var summary = new StringBuilder();
                if (CanGoBack)
                {
                    var history = BackHistory;
                    if (history.AtLeast(3))
                    {
                        summary.Append(history.Last().Title);
                        summary.Append(" ... > ");
                    }
                    else if (history.Exactly(2))
                    {
                        summary.Append(history.Skip(1).First().Title);
                        summary.Append(" > ");
                    }

                    summary.Append(history.First().Title);
                    summary.Append(" > ");
                }

                if (CurrentPage != null)
                {
                    summary.Append(CurrentPage.Title);
                }

                return summary.ToString();
            }

        }

        #region ISupportEdit Implementation

        /// <summary>
        /// Each edit member forwards to editSupport, which RefreshHtml re-targets at the browser
        /// after every reload.
        /// </summary>
        [Browsable(false)]
        public bool CanCopy
        {
            get
            {
                return editSupport.CanCopy;
            }
        }

        [Browsable(false)]
        public bool CanCut
        {
            get
            {
                return editSupport.CanCut;
            }
        }

        [Browsable(false)]
        public bool CanPaste
        {
            get 
            {
                return editSupport.CanPaste;
            }
        }

        [Browsable(false)]
        public bool CanDelete
        {
            get 
            {
                return editSupport.CanDelete;
            }
        }

        [Browsable(false)]
        public bool CanSelectAll
        {
            get
            {
                return editSupport.CanSelectAll;
            }
        }

        [Browsable(false)]
        public bool CanUndo
        {
            get 
            {
                return editSupport.CanUndo;
            }
        }

        public void Copy()
        {
            editSupport.Copy();
        }

        public void Cut()
        {
            editSupport.Cut();
        }

        public void Paste()
        {
            editSupport.Paste();
        }

        public void Delete()
        {
            editSupport.Delete();
        }

        public void SelectAll()
        {
            editSupport.SelectAll();
        }

        public void Undo()
        {
            editSupport.Undo();
        }

        #endregion

        #region IProvideHtml Implementation

        /// <summary>
        /// True only when there is a current page that can itself provide HTML. ToHtml and
        /// StyleSheet return an empty string when there is no page.
        /// </summary>
        [Browsable(false)]
        public bool CanProvideHtml
        {
            get
            {
                return CurrentPage != null && CurrentPage.CanProvideHtml;
            }
        }

        [Browsable(false)]
        public string ToHtml()
        {
            return (CurrentPage != null) ? CurrentPage.ToHtml() : string.Empty;
        }

        [Browsable(false)]
        public string StyleSheet
        {
            get
            {
                return (CurrentPage != null) ? CurrentPage.StyleSheet : string.Empty;
            }
        }

        #endregion

        #region ISearchable Implementation

        [Browsable(false)]
        public bool CanSearch
        {
            get
            {
                return searchSupport.CanSearch;
            }
        }

        public bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            return searchSupport.Search(searchText, caseSensitive, direction);
        }

        #endregion

        private EditSupportHelper editSupport = new EditSupportHelper();
        private SearchableProxy searchSupport = new SearchableProxy();
        private List<Process> spawnedProcesses = new List<Process>();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (externalUrlForm != null)
                {
                    externalUrlForm.Dispose();
                }

                foreach (var process in spawnedProcesses)
                {
                    process.CloseMainWindow();
                    process.Close();
                }
                spawnedProcesses.Clear();

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Pages that NavigateBack returns to, with the most recently left page on top.
        /// ChangeCurrentPage pushes onto it and NavigateStacks moves pages between it and
        /// forwardHistory.
        /// </summary>
        private Stack<IHtmlPage> backHistory = new Stack<IHtmlPage>();

        /// <summary>
        /// Pages left by moving back, most recent on top; emptied by any ordinary navigation.
        /// </summary>
        private Stack<IHtmlPage> forwardHistory = new Stack<IHtmlPage>();

        protected HtmlDocument Document
        {
            get
            {
                return htmlView.Document;
            }
        }

        /// <summary>
        /// Creates the browser as Browser, turns off its own context menu, shortcuts, drag and drop
        /// and script error reporting, and wires the navigation handlers that keep all navigation
        /// under this control.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvroRia.Help.HtmlViewer));
            this.htmlView = new Browser();
            this.SuspendLayout();
            // 
            // htmlView
            // 
            this.htmlView.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.htmlView, "htmlView");
            this.htmlView.IsWebBrowserContextMenuEnabled = false;
            this.htmlView.MinimumSize = new System.Drawing.Size(20, 20);
            this.htmlView.Name = "htmlView";
            this.htmlView.ScriptErrorsSuppressed = true;
            this.htmlView.WebBrowserShortcutsEnabled = false;
            this.htmlView.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.OnNavigating);
            this.htmlView.NewWindow += new System.ComponentModel.CancelEventHandler(this.OnNewWindow);
            this.htmlView.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.htmlView);
            this.Name = "HtmlViewer";
            this.ResumeLayout(false);

        }

        private IContainer components;
        private WebBrowser htmlView;

        /// <summary>
        /// A refresh reloads the document; without one (Mono's browser has no engine) there is nothing to reload, and
        /// Mono's own refresh fails there, which it calls when a dialog disables the form.
        /// </summary>
        private sealed class Browser : WebBrowser
        {
            public override void Refresh()
            {
                if (Document != null)
                {
                    base.Refresh();
                }
            }
        }
    }
}
