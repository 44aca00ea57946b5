/*
 * Tests of a task's chat and of document downloads, played through the app on one side and through
 * direct HTTP calls to the server's API on the other. Activate seeds an active plan straight into
 * the Store, OpenChat signs in as the task's user and opens its chat, and SupervisorSays plays the
 * other party. Popup, Error and Download read and dismiss the page's popups; Download also
 * compares the saved file with the stored document's bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace zenvevan.Tests
{
    // J25 task chat and J26 documents. The chat's other party is the server's own API driven from
    // the test; chat files go to Azurite on 127.0.0.1:10000.
    public class ChatTests
    {
        /// <summary>Activates "Opening routine" as the supervisor; returns the activated plan and its task "Unlock doors" (user1's).</summary>
        static (int Plan, int Task) Activate(Session s)
        {
            lock (s.Store)
            {
                var ap = s.Store.ActivatePlan(s.Store.Plan(21), s.Store.User(1), null);
                return (ap.Id, s.Store.Tasks.Single(t => t.APlanId == ap.Id && t.Title == "Unlock doors").Id);
            }
        }

        /// <summary>What the supervisor's app does on send: posts the message, then passes it to the task's group.</summary>
        static void SupervisorSays(Session s, int plan, int task, string text)
        {
            // The group name is built from both ids; for example, plan 5 and task 9 give
            // group-5-9.
            string group = $"group-{plan}-{task}";
            // Polls up to 100 times at 100 ms, about 10 seconds, for any entry of UserGroups to
            // contain the group; if none does, the loop just ends and the posts are still sent.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                lock (s.Store) if (s.Store.UserGroups.Values.Any(g => g.Contains(group))) break;
            using var http = new HttpClient { BaseAddress = new Uri(s.Api) };
            // A new token for user 1 authorizes both posts.
            lock (s.Store) http.DefaultRequestHeaders.Add("Authorization", "Bearer " + s.Store.NewToken(s.Store.User(1)));
            // .Result blocks until the call returns, and EnsureSuccessStatusCode throws on a
            // non-success status, failing the test.
            http.PostAsJsonAsync("chat", new { message = text, task = new { id = task }, user = new { id = 1 } }).Result.EnsureSuccessStatusCode();
            http.PostAsJsonAsync("api/sendMessage/group/" + group, new { idUser = 1, name = "Sara Soler", text, dateMessage = DateTime.UtcNow }).Result.EnsureSuccessStatusCode();
        }

        static void OpenChat(Session s)
        {
            s.SignIn(Session.User1, "user123");
            s.WaitFor("Unlock doors");
            s.Tap("Unlock doors");
            s.WaitFor("Chat (tap)");
            s.Tap("Chat (tap)");
            s.WaitFor("[image send.png]");
        }

        [Fact]
        public async Task UserChatsLiveWithTheSupervisorAndSharesAPdf()
        {
            using var s = new Session();
            var (plan, task) = Activate(s);
            OpenChat(s);

            SupervisorSays(s, plan, task, "Are the doors open?");
            // A received message is shown as sender | text.
            s.WaitFor("Sara Soler | Are the doors open?");

            s.Type("Editor (", "Opening them now");
            s.Tap("[image send.png]");
            s.WaitFor("Opening them now");
            // The user's own message is stored against the task with user id 2.
            lock (s.Store) Assert.Contains(s.Store.Chat, m => m.TaskId == task && m.UserId == 2 && m.Message == "Opening them now");

            // The first 8 hex digits of a new GUID keep the file name unique across runs.
            string name = "report-" + Guid.NewGuid().ToString("N")[..8] + ".pdf", pdf = Path.Combine(s.Data, name);
            File.WriteAllText(pdf, "%PDF-1.1\n%%EOF\n");
            s.Tap("[image attach.png]");
            // The path is given as the answer to the picker that the attach tap opened.
            s.Do("answer " + pdf);
            s.WaitFor(name + " (tap)");
            string url;
            // The upload is checked at the storage side by fetching the URL of the document the
            // stored chat message points to.
            lock (s.Store) url = s.Store.FileUrl(s.Store.Chat.Single(m => m.TaskId == task && m.DocId != null).DocId);
            using (var http = new HttpClient())
                Assert.Equal(File.ReadAllBytes(pdf), await http.GetByteArrayAsync(url));

            s.Tap(name + " (tap)");
            // Waits up to 5 seconds, 50 times 100 ms, for the notification that the file was
            // saved.
            for (int i = 0; i < 50 && !s.Phone.Notices.Any(n => n.StartsWith("notification:")); i++) Thread.Sleep(100);
            var saved = s.Phone.Notices.First(n => n.StartsWith("notification:"));
            // Single requires the zenvevan folder under the Personal folder to hold just this one
            // saved file.
            var file = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "zenvevan")).Single();
            Assert.Contains(file, saved);
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(file));
        }

        /// <summary>Returns the page's popup (the lines above the page title) after tapping its first button.</summary>
        static string Popup(Session s)
        {
            var popup = s.WaitFor("--- popup ---").Split("===")[0];
            // The regex takes the number of the first numbered line whose text starts with "[" but
            // not "[image", that is, the first text button; for example, "7. [CERRAR]" gives 7.
            s.Do("tap " + Regex.Match(popup, @"(\d+)\. \[(?!image)").Groups[1].Value);
            return popup;
        }

        static string Error(Session s)
        {
            // Requires the popup to be gone after its button is tapped, and returns its text for
            // the caller's checks.
            var popup = Popup(s);
            Assert.DoesNotContain("--- popup ---", s.Screen);
            return popup;
        }

        /// <summary>Taps the download popup's button; the saved file holds the document's bytes and a local notification names it.</summary>
        static void Download(Session s, int doc)
        {
            // Counting the notices first lets the wait below spot the one new notice the download
            // adds.
            int shown = s.Phone.Notices.Count;
            Popup(s);
            for (int i = 0; i < 50 && s.Phone.Notices.Count == shown; i++) Thread.Sleep(100);
            var notice = s.Phone.Notices.Skip(shown).First();
            Assert.StartsWith("notification:", notice);
            // The saved path is taken from the notice, starting where the data folder's path
            // begins, so the notice must contain that path.
            var file = notice.Substring(notice.IndexOf(s.Data));
            lock (s.Store) Assert.Equal(s.Store.DocOrNull(doc).Data, File.ReadAllBytes(file));
            Popup(s); // "downloaded"
        }

        [Fact]
        public void SupervisorDownloadsThePlansAndATasksDocuments()
        {
            using var s = new Session();
            Activate(s);
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Fire drill");
            s.Tap("Planes activos");
            // Taps the line numbered one after the line N finds for "Opening routine" on the
            // listed screen.
            s.Do($"tap {s.N("Opening routine", s.WaitFor("Opening routine")) + 1}");
            s.Tap("Documentos");
            s.WaitFor("floor-plan.png");
            s.Tap("floor-plan.png");
            Download(s, 42);
            // Images and PDFs are on separate tabs, so the PDF tab must be opened before a PDF can
            // be tapped.
            s.Tap("[tab] PDF");
            s.WaitFor("opening-guide.pdf");
            s.Tap("opening-guide.pdf");
            Download(s, 41);

            s.Do("back");
            // An inactive task's documents can be downloaded too.
            s.Tap("[Inactive tasks]");
            s.Tap("Clean lobby");
            s.Tap("Documentos");
            s.Tap("[tab] PDF");
            s.WaitFor("lobby-checklist.pdf");
            s.Tap("lobby-checklist.pdf");
            Download(s, 43);
        }

        [Fact]
        public void FailedSendsShowThePageErrorAndStoreNothing()
        {
            using var s = new Session();
            var (plan, task) = Activate(s);
            OpenChat(s);

            // A file of a type the chat does not take is not uploaded.
            string txt = Path.Combine(s.Data, "notes.txt");
            File.WriteAllText(txt, "notes");
            s.Tap("[image attach.png]");
            s.Do("answer " + txt);
            // The chat refuses this file type with a popup, which Error taps away and requires to
            // close.
            Error(s);

            // The server refuses: the supervisor completed the plan meanwhile.
            lock (s.Store) s.Store.ClosePlan(s.Store.APlan(plan), s.Store.User(1), null);
            s.Type("Editor (", "Doors are open");
            s.Tap("[image send.png]");
            // The popup carries the server's refusal text.
            Assert.Contains("The plan is not active", Error(s));

            // Offline, the send fails in the app with a popup.
            s.Do("offline");
            s.Type("Editor (", "Anyone there?");
            s.Tap("[image send.png]");
            Error(s);

            // None of the three failed attempts left a chat message for the task.
            lock (s.Store) Assert.DoesNotContain(s.Store.Chat, m => m.TaskId == task);
        }
    }
}
