/*
 * Calls each public operation of WebServiceClient against the seeded server and checks the result
 * against values known from the seed data. All tests in the class share one fixture, so they share
 * both the client and the server state. A change one test makes, such as a user's new email, a
 * created share or a reply, stays visible to the tests after it. The tests that need another login
 * or another server build their own client, so the shared client stays connected as the fixture
 * user.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using FilrRestLib;
using Xunit;

namespace FilrLib.Tests
{
    /// <summary>
    /// Tests of WebServiceClient, one for each of its uses, against the stand-in Filr server and its seed data.
    /// </summary>
    public class WebServiceClientTests : IClassFixture<FilrServerFixture>
    {
        private readonly FilrServerFixture server;
        private readonly WebServiceClient client;

        public WebServiceClientTests(FilrServerFixture server)
        {
            this.server = server;
            client = server.Client;
        }

        /// <summary>
        /// Finds a link by its relation and returns its href, so the tests follow the server's
        /// links instead of building URLs. It throws when no link has that relation.
        /// </summary>
        private static string Href(FilrBaseObject owner, string rel)
        {
            return owner.Links.First(link => link.Tag == rel).HREF;
        }

        [Fact]
        public void Connect()
        {
            Assert.True(client.StateOpen);
            Assert.True(client.IsValidCredentials("localhost", FilrServerFixture.User, FilrServerFixture.Password));
            Assert.False(client.IsValidCredentials("localhost", FilrServerFixture.User, "other"));
            Assert.Equal("https://localhost:" + server.Port + "/rest", client.FilrURL.ToString());

            // A second client lets the test try bad and changed hosts without touching the shared
            // client.
            var other = new WebServiceClient(() => true);
            other.initializeProxy("localhost", server.Port);
            // A host that contains a space is expected to throw, while an empty token is accepted
            // in the calls after it.
            Assert.ThrowsAny<Exception>(() => other.initializeClient("local host", server.Port, FilrServerFixture.User,
                                                                      FilrServerFixture.Password, ""));
            other.initializeClient("localhost", server.Port, FilrServerFixture.User, FilrServerFixture.Password, "");
            Assert.Equal("https", other.FilrURL.Scheme);
            // Calling initializeClient again on the same client is expected to replace the host in
            // FilrURL.
            other.initializeClient("127.0.0.1", server.Port, FilrServerFixture.User, FilrServerFixture.Password, "");
            Assert.Equal("127.0.0.1", other.FilrURL.Host);
            Assert.Equal("alice@filr.example", other.GetCurrentUserDetails().Email);
        }

        [Fact]
        public void WrongPasswordThrowsAndReturnsNothing()
        {
            var other = FilrServerFixture.Connect(server.Port, FilrServerFixture.User, "wrong", () => { });
            FilrUser user = null;
            // The call throws before the assignment runs, so user keeps its null value; this shows
            // that a failed login returns nothing.
            Assert.ThrowsAny<Exception>(() => user = other.GetCurrentUserDetails());
            Assert.Null(user);
        }

        [Fact]
        public void UntrustedServerCertificateResetsTheAccount()
        {
            ushort port;
            string certificatePath;
            // This server's certificate is never added to the trust store, so connecting to it is
            // expected to fail certificate validation.
            var untrusted = FilrServerFixture.StartServer(out port, out certificatePath);
            try
            {
                bool reset = false;
                var other = FilrServerFixture.Connect(port, FilrServerFixture.User, FilrServerFixture.Password,
                                                      () => reset = true);
                // On that failure the test expects GET to return an empty string rather than
                // throw, and expects the reset callback to have run.
                Assert.Equal(string.Empty, other.GET("/self"));
                Assert.True(reset);
            }
            finally
            {
                // The finally block kills the extra process even when an assertion fails, so it
                // does not outlive the test.
                untrusted.Kill();
            }
            // The shared fixture's callback must not have fired, because its certificate was
            // trusted.
            Assert.False(server.AccountResetCalled);
        }

        [Fact]
        public void ServerInfo()
        {
            Assert.Contains(client.GetRootLinks().Links, link => link.Tag == "folders" && link.HREF == "/folders");
            var release = client.GetFilrServerReleaseInfo();
            Assert.Equal("4.3.2", release.FilrVersion);
            Assert.Equal("2026-06-30", release.ReleaseDate);
            Assert.Equal(1, client.GetZoneConfig().Id);
        }

        [Fact]
        public void Definitions()
        {
            // The order matters here, so the titles must come back in this sequence.
            Assert.Equal(new[] {"Folder", "File entry"}, client.ListDefinitions().Items.Select(d => d.Title));
            Assert.Equal("File entry", client.GetDefinitionDetails("51").Title);
        }

        [Fact]
        public void BindersAndWorkspaces()
        {
            var binders = client.ListBinders().Items.Select(b => b.Title).ToList();
            Assert.Contains("Bob Brown", binders);
            Assert.Contains("Plans", binders);
            Assert.Equal("Projects", client.GetBinderDetails("11").Title);
            var sharedByMe = client.GetBinderBrief("shared_by_me");
            Assert.Equal("/self/shared_by_me/library_files", Href(sharedByMe, FilrStrings.ChildLibraryFilesString));
            // An empty binder name is expected to give null, not an exception.
            Assert.Null(client.GetBinderBrief(""));
            Assert.Equal(2, client.ListWorkspaces().Total);
            Assert.Equal("Alice Adams", client.GetWorkspaceDetails("4").Title);
        }

        [Fact]
        public void Users()
        {
            var me = client.GetCurrentUserDetails();
            Assert.Equal("alice@filr.example", me.Email);
            Assert.Equal(3, client.ListUsers().Total);
            Assert.Equal("Bob Brown", client.GetUserDetails("2").Title);
            Assert.Equal("carol", client.ListFilteredUsers("c*", 5).Items.Single().Name);
            // Users are expected to come first and groups after them, in this exact order.
            var principals = client.ListFilteredUsersWithGroups("*", 10, "true").Items.Select(p => p.Title);
            Assert.Equal(new[] {"Alice Adams", "Bob Brown", "Carol Clark", "Staff", "Managers"}, principals);
            Assert.Equal("Carol Clark", client.GetUsersList("3").Items.Single().Title);
            Assert.Contains("q3-report.txt", client.GetUserAttachments("1"));
            Assert.Equal("staff", client.GetUserGroups("1").Items.Single().Name);

            // UpdateUser changes the server's data for every later test, and the second read
            // checks that the change was stored and not only echoed back.
            var carol = client.GetUserDetails("3");
            carol.Email = "carol@new.example";
            Assert.Equal("carol@new.example", client.UpdateUser(carol).Email);
            Assert.Equal("carol@new.example", client.GetUserDetails("3").Email);
        }

        [Fact]
        public void Groups()
        {
            Assert.Equal(2, client.ListGroups().Total);
            Assert.Equal("staff", client.GetGroupDetails("100").Name);
            Assert.Equal("Managers", client.ListFilteredGroups("man").Items.Single().Title);
            Assert.Equal("managers", client.GetGroupList("101").Items.Single().Name);
        }

        [Fact]
        public void Browse()
        {
            Assert.Equal(new[] {"My Files", "Projects", "Reports", "Plans"}, client.ListFolders().Items.Select(f => f.Title));
            var projects = client.GetFolderDetails("11");
            // Child folders and files are reached through the hrefs of the folder's links.
            var folders = client.ListChildLibraryFolders(Href(projects, "child_library_folders"));
            Assert.Equal("Reports", folders.Items.Single().Title);
            var files = client.GetChildLibraryFiles(Href(projects, FilrStrings.ChildLibraryFilesString));
            Assert.Equal(new[] {"notes.txt", "logo.png"}, files.Items.Select(f => f.Title));
            Assert.Contains("plan.txt", client.ListFolderEntries().Items.Select(e => e.Title));
            Assert.Equal("notes.txt", client.GetFolderEntryDetails("20").Title);

            // An empty href is expected to give null from both child listings.
            Assert.Null(client.GetChildLibraryFiles(""));
            Assert.Null(client.ListChildLibraryFolders(""));
        }

        [Fact]
        public void UnknownIdSetsTheStatusAndThrows()
        {
            // For an unknown id the client is expected to record status InternalServerError while
            // its description still holds the server's 404.
            Assert.ThrowsAny<Exception>(() => client.GetFolderDetails("999"));
            Assert.Equal(HttpStatusCode.InternalServerError, client.statusCode);
            Assert.Contains("404", client.statusDescription);
        }

        [Fact]
        public void ReadShares()
        {
            Assert.Equal(2, client.GetFolderShareList("11").Items.Single().Recipient.Id);
            Assert.Equal("group", client.GetFileShareList("22").Items.Single().Recipient.Type);
            Assert.Equal("CONTRIBUTOR", client.ListSharesForDirectory("14").Items.Single().Access.Role);
            Assert.Equal(100, client.ListSharesForFile("23").Items.Single().Recipient.Id);
            var share = client.GetShareDetails("40");
            Assert.Equal("The projects for this year", share.Comment);
            Assert.Equal(11, share.SharedEntity.Id);
            // The shares made by the user and the shares made with the user are expected to be
            // different sets of ids.
            Assert.Equal(new long[] {40, 41}, client.ListSharesByUser("1").Items.Select(s => s.Id));
            Assert.Equal(new long[] {42, 43}, client.ListSharesWithUser("1").Items.Select(s => s.Id));
            // The same call reads the role on a folder or on a file, depending on the object type
            // passed in.
            Assert.Equal("CONTRIBUTOR", client.GetSharingAccess("14", FilrObjectTypes.Folder).Role);
            Assert.Equal("VIEWER", client.GetSharingAccess("23", FilrObjectTypes.File).Role);
        }

        [Fact]
        public void SharedByMe()
        {
            Assert.Equal("Projects", client.ListFoldersSharedByMe().Items.Single().Title);
            Assert.Equal("q3-report.txt", client.ListFilesSharedByMe().Items.Single().Title);
        }

        [Fact]
        public void Comments()
        {
            var entry = client.GetFolderEntryDetails("21");
            // A reply can be added to a folder entry and also to another reply; the second reply's
            // numeric id is turned into a string to look it up.
            var reply = client.AddReply(entry, new FilrReply {Title = "Nice logo"});
            Assert.Equal("Nice logo", reply.Title);
            var answer = client.AddReply(reply, new FilrReply {Title = "Thanks"});
            Assert.Equal("Thanks", client.GetReplyDetails(answer.Id.ToString()).Title);
        }

        [Fact]
        public void RawRest()
        {
            Assert.Contains("\"Reports\"", client.GET("/folders/12"));

            // The comment contains non-ASCII characters, so reading it back shows that the text
            // survives the UTF-8 round trip.
            string created = client.POST("/folder_entries/20/shares",
                                         "{\"recipient\": {\"type\": \"user\", \"id\": 3}, \"comment\": \"Grüße\"}",
                                         FilrStrings.ApplicationJsonString);
            Assert.True(client.ReplyIsSuccess(created));
            // The regex depends on the server writing a space after "id": in its JSON; if it does
            // not, Groups[1].Value is empty.
            string shareId = Regex.Match(created, "\"id\": (\\d+)").Groups[1].Value;
            Assert.Equal("Grüße", client.GetShareDetails(shareId).Comment);
            string shareUrl = "/shares/" + shareId;
            // This POST has no content type argument, and it is still expected to update the
            // comment.
            Assert.Contains("\"changed\"", client.POST(shareUrl, "{\"comment\": \"changed\"}"));
            Assert.False(client.ReplyIsSuccess(client.POST("/shares/999", "{}", FilrStrings.ApplicationJsonString)));
            Assert.True(client.DELETE(shareUrl));
            // After the DELETE, a GET of the same share is expected to return an empty string, and
            // deleting an empty URL is expected to return false.
            Assert.Equal(string.Empty, client.GET(shareUrl));
            Assert.False(client.DELETE(""));

            Assert.Contains("bob@new.example", client.PUT("/users/2", "{\"email\": \"bob@new.example\"}"));
            // GET_Image is expected to decode the seeded picture, which is 8 pixels wide.
            Assert.Equal(8, client.GET_Image("/folder_entries/21/content").Width);
        }

        [Fact]
        public void ConditionalGet()
        {
            DateTime lastModified;
            bool isException;
            // The first GET uses a date well in the past, so the body comes back along with the
            // server's last-modified time.
            Assert.Contains("Reports", client.GET("/folders/12", new DateTime(2000, 1, 1), out lastModified, out isException));
            Assert.False(isException);
            DateTime unchanged;
            // Passing that time back is expected to give an empty body without isException being
            // set, so "not modified" does not count as an error.
            Assert.Equal(string.Empty, client.GET("/folders/12", lastModified, out unchanged, out isException));
            Assert.False(isException);
        }

        [Fact]
        public void Download()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var file = new DownloadFile {url = "/folder_entries/22/content", srcPath = "q3-report.txt"};
            int calls = 0;
            // The progress callback counts its calls and always returns true, so the download runs
            // to the end.
            Assert.True(client.GET_File(path, (ref DownloadFile f) => ++calls > 0, ref file));
            byte[] expected = File.ReadAllBytes(FilrServerFixture.SeedFile("q3-report.txt"));
            Assert.Equal(expected, File.ReadAllBytes(path));
            Assert.True(calls > 0);
            using (var md5 = MD5.Create())
            {
                // The expected hash is lowercase hex without dashes; for example, the bytes 9E 10
                // become "9E-10" and then "9e10".
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(expected)).Replace("-", "").ToLowerInvariant(),
                             file.afterDownloadMD5);
            }
            File.Delete(path);
        }

        [Fact]
        public void CancelledDownloadReturnsFalseAndLeavesNoFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var file = new DownloadFile {url = "/folder_entries/22/content", srcPath = "q3-report.txt"};
            // The callback marks the download Cancelled on its first call.
            DownloadProgress cancel = (ref DownloadFile f) =>
            {
                f.downloadState = DownloadStatus.Cancelled;
                return true;
            };
            // After a cancel, GET_File is expected to return false and leave no file at the target
            // path.
            Assert.False(client.GET_File(path, cancel, ref file));
            Assert.False(File.Exists(path));
        }
    }
}
