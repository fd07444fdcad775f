/*
 * Runs the language-list download and error reporting against a ProxyListener, checking which
 * requests are made, their bodies, and what the code returns or keeps.
 */
using System;
using System.Linq;
using Xunit;

namespace WPFExplorer.Tests
{
    // One class, so the tests that set the process-wide proxy never run at the same time.
    public class WebServiceTests
    {
        [Fact]
        public void languageListIsReadFromTheService()
        {
            // Language entries are given in fr, de order to show the list keeps document order
            // instead of sorting.
            string xml = "<?xml version=\"1.0\"?><languages><language name=\"fr\" displayname=\"Français\" /><language name=\"de\" displayname=\"Deutsch\" /></languages>";
            using (ProxyListener server = new ProxyListener((method, address) => xml))
            {
                Assert.True(LanguageUtils.getLanguageList());
                // Exactly one GET for the list file is expected.
                Assert.Equal("GET www.app-vendor.example/immersive_explorer/languages/List.xml", server.requests.Single());
            }
            // The list is static state, so it can still be read after the server is disposed.
            Assert.Equal(new[] { "fr", "de" }, LanguageUtils.languageList.Select(l => l.Code));
            Assert.Equal(new[] { "Français", "Deutsch" }, LanguageUtils.languageList.Select(l => l.FullName));
            // Entries read from the service start out as not installed.
            Assert.All(LanguageUtils.languageList, l => Assert.False(l.Installed));
        }

        [Fact]
        public void languageListFailsWithoutTheService()
        {
            // A null answer becomes a 404, which getLanguageList must report as false instead of
            // throwing.
            using (ProxyListener server = new ProxyListener((method, address) => null))
            {
                Assert.False(LanguageUtils.getLanguageList());
            }
        }

        [Fact]
        public void reportIsPostedOnlyAfterSend()
        {
            // GET requests get "SEND" and every other method gets "OK", so a second request
            // happens only when the first reply allows it.
            using (ProxyListener server = new ProxyListener((method, address) => method == "GET" ? "SEND" : "OK"))
            {
                VersionCheck.SendReport("crash details");
                // Counting right after SendReport returns expects both requests to have finished
                // by then.
                Assert.Equal(2, server.requests.Count);
                Assert.StartsWith("GET www.vendor-updates.example/immersive_explorer/ErrorReporting/?uiculture=", server.requests[0]);
                Assert.StartsWith("POST www.vendor-updates.example/immersive_explorer/ErrorReporting/", server.requests[1]);
                Version os = Environment.OSVersion.Version;
                // The posted body starts with the OS major and minor version, e.g. "Win6.1, App"
                // on version 6.1, and ends with the report text after a space and CRLF.
                Assert.StartsWith("Win" + os.Major + "." + os.Minor + ", App", server.bodies[1]);
                Assert.EndsWith(" \r\ncrash details", server.bodies[1]);
            }
        }

        [Fact]
        public void noReportIsPostedWithoutSend()
        {
            // Any reply other than "SEND", here "NO", must stop the report after the first GET.
            using (ProxyListener server = new ProxyListener((method, address) => "NO"))
            {
                VersionCheck.SendReport("crash details");
                Assert.Equal(new[] { "GET" }, server.requests.Select(r => r.Split(' ')[0]));
            }
        }
    }
}
