using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using EvroRia.Help;
using Xunit;

namespace EvroRia.Tests
{
    public class HelpTests
    {
        /// <summary>
        /// MapStart opens the document with its schema location and the links element, and ReadMap
        /// closes both, so each test passes only its link elements.
        /// </summary>
        private const string MapStart = "<DrumrollXmlDocument xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"linkmap_1.xsd\"><links>";

        private static LinkCollection ReadMap(string links)
        {
            // The map goes in as UTF-8 bytes because Deserialize reads a stream. The stream is
            // disposed once the collection has been returned.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(MapStart + links + "</links></DrumrollXmlDocument>")))
            {
                return LinkMapDocument.Deserialize(stream);
            }
        }

        [Fact]
        public void LocalizedFoldersAreTheUiCulturesOwn()
        {
            // Under LANG=C the UI culture is the invariant one, named "", and a localized folder is its root itself.
            string troubleshooting = EvroRia.Common.Directories.LocalizedTroubleshooting(System.Globalization.CultureInfo.CurrentUICulture);
            // The last folder is the culture's name and its parent is Troubleshooting, so the path
            // ends in Troubleshooting/en-US.
            Assert.Equal("en-US", Path.GetFileName(troubleshooting));
            Assert.Equal("Troubleshooting", Path.GetFileName(Path.GetDirectoryName(troubleshooting)));
        }

        [Fact]
        public void LinkMapIsCheckedAgainstItsEmbeddedSchema()
        {
            LinkCollection links = ReadMap(
                "<link id=\"home\"><name>Home</name><description>Home page</description><target><url>http://localhost/home</url></target></link>" +
                "<link id=\"manual\"><description>Manual</description><name>Manual</name><target><pdf>manual.pdf</pdf><destination>intro</destination></target></link>");
            Assert.Equal(2, links.Count);
            Assert.Equal(new Uri("http://localhost/home"), links["home"].TargetUri);

            // A link without its id fails the schema and is reported, not read.
            LinkException error = Assert.Throws<LinkException>(() => ReadMap("<link><name>Home</name><description>Home page</description></link>"));
            // Exceptions gathers every error the read met. The schema failure need only be among
            // them.
            Assert.Contains(error.Exceptions.ToArray(), e => e is XmlSchemaValidationException);
        }

        [Fact]
        public void DitaTopicEntitiesResolveThroughTheEmbeddedEntityFile()
        {
            // GetTempFileName creates the file, and the finally block deletes it even when an
            // assertion fails.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<?xml version=\"1.0\"?><!DOCTYPE concept PUBLIC \"-//OASIS//DTD DITA Concept//EN\" \"concept.dtd\">" +
                    "<concept id=\"c\"><title>A&nbsp;B &mdash; &copy; &lt;</title></concept>");
                XDocument topic = DitaHelper.Load(path);
                // &nbsp;, &mdash; and &copy; get their values only from the entity file, while
                // &lt; is XML's own.
                Assert.Equal("A\u00a0B \u2014 \u00a9 <", topic.Root.Element("title").Value);

                // An entity the topic declares itself, with the CDATA keyword XML does not allow there, resolves too.
                File.WriteAllText(path, "<?xml version=\"1.0\"?><!DOCTYPE concept PUBLIC \"-//OASIS//DTD DITA Concept//EN\" \"concept.dtd\" [<!ENTITY variant CDATA \"\" >]>" +
                    "<concept id=\"c\"><title>Oil&variant; check</title></concept>");
                // The empty entity leaves just the one space between "Oil" and "check".
                Assert.Equal("Oil check", DitaHelper.Load(path).Root.Element("title").Value);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private sealed class Page : IHtmlPage
        {
            public Page(string title) { Title = title; }
            public string Identifier { get { return Title; } }
            public string Title { get; private set; }
            public string Html { get { return "<html><body><h1>" + Title + "</h1><a href=\"#next\">next</a></body></html>"; } }
            public bool CanProvideHtml { get { return true; } }
            public string ToHtml() { return Html; }
            public string StyleSheet { get { return "h1 { color: red; }"; } }
        }

        [Fact]
        public void ViewerShowsPagesKeepsHistoryAndSummarisesIt()
        {
            using (HtmlViewer viewer = new HtmlViewer())
            {
                Page a = new Page("A"), b = new Page("B"), c = new Page("C"), d = new Page("D");
                viewer.NavigateTo(a);
                Assert.Equal(a.Html, viewer.ToHtml());
                Assert.Equal("h1 { color: red; }", viewer.StyleSheet);
                Assert.False(viewer.CanGoBack);

                viewer.NavigateTo(b);
                viewer.NavigateTo(c);
                Assert.Equal("A > B > C", viewer.BreadCrumbSummary);
                viewer.NavigateTo(d);
                // With four pages the summary keeps the first and the last two and elides the
                // rest: "A ... > C > D".
                Assert.Equal("A ... > C > D", viewer.BreadCrumbSummary);

                // Going back two steps from D lands on B and leaves C then D as the forward
                // history.
                viewer.NavigateBack(2);
                Assert.Same(b, viewer.CurrentPage);
                Assert.Equal(new IHtmlPage[] { c, d }, viewer.ForwardHistory.ToArray());
                // A new page drops the forward history, and B, the page just left, heads the back
                // history.
                viewer.NavigateTo(a);
                Assert.False(viewer.CanGoForward);
                Assert.Equal("B", viewer.BackHistory.First().Title);

                // A handler may refuse a page.
                viewer.PageChanging += (s, e) => e.Cancel = true;
                viewer.NavigateTo(d);
                // The refused change leaves A as the current page.
                Assert.Same(a, viewer.CurrentPage);
            }
        }
    }
}
