/*
 * Tests notification templates, sending, the sent history and the inbox by driving the app through
 * a Session with text commands and waits on screen text. The tests also seed or read the session's
 * Store directly, locking it for each access. The helpers sign a role in and open a menu page,
 * send the seeded answer-expecting template straight through the store, and fetch one user's inbox
 * row for a send. Each test builds its own Session in a using block. Any store setup runs before
 * sign-in so that the pages load it.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using zenvevan.Server;

namespace zenvevan.Tests
{
    // J27–J30: notification templates, sending them, the sent history and the inbox.
    public class NotificationTests
    {
        /// <summary>
        /// Waiting for the home text before opening the menu, and for the page text afterwards,
        /// keeps taps from landing before a page has loaded.
        /// </summary>
        static void SignInAndOpen(Session s, string email, string password, string home, string menuItem, string shown)
        {
            s.SignIn(email, password);
            s.WaitFor(home);
            s.Do("menu");
            s.Tap(menuItem);
            s.WaitFor(shown);
        }

        static void Supervisor(Session s, string menuItem, string shown) =>
            SignInAndOpen(s, Session.Supervisor, "super123", "Planes activos", menuItem, shown);

        static void User1Inbox(Session s, string shown) =>
            SignInAndOpen(s, Session.User1, "user123", "Mis tareas", "Notificaciones", shown);

        // The seeded "Safety meeting" template (expects an answer) sent by the supervisor to users.
        static int SendSafetyMeeting(Session s, params int[] users)
        {
            // Sends without the UI, so the test starts with a send already in place. It returns
            // the new send's Id so Item can look up its inbox rows; Single fails if the seeded
            // template is missing or duplicated.
            lock (s.Store)
                return s.Store.SendNotification(s.Store.Notifications.Single(n => n.Title == "Safety meeting"), s.Store.User(1), 2, 2, users, []).Id;
        }

        static Inbox Item(Session s, int sendId, int user)
        {
            // Fails the test when the user has no row for that send, or more than one.
            lock (s.Store) return s.Store.Inbox.Single(i => i.SendId == sendId && i.UserId == user);
        }

        static string TapBefore(Session s, string label) => s.Do($"tap {s.N(label) - 1}");

        [Fact]
        public void J27_SupervisorCreatesATemplateWithAnImageAndEditsIt()
        {
            using var s = new Session();
            Supervisor(s, "Administrar notificaciones", "Safety meeting");
            // The first tap opens the empty form. The second submits it with no title and must
            // show the required-title message.
            s.Tap("[CREAR]");
            s.WaitFor("Entry (Título)");
            s.Tap("[CREAR]");
            s.WaitFor("El título es requerido");

            // A unique temp name keeps runs from colliding. The finally block deletes the file
            // even when a wait inside fails.
            var image = Path.Combine(Path.GetTempPath(), "zenvevan-test-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(image, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            try
            {
                s.Type("Entry (Título)", "Fire alarm test");
                s.Type("Editor (Mensaje)", "The alarm rings at noon. Did you hear it?");
                TapBefore(s, "Sí");
                s.Tap("Seleccionar imagen");
                // Supplies the file path to the picker that the tap above opened.
                s.Do("answer " + image);
                s.WaitFor("[image remove.png]");
                s.Tap("[CREAR]");
                s.WaitFor("Notificación creada correctamente");
            }
            finally { File.Delete(image); }
            s.Tap("[CERRAR]");
            // The new list row must show an image whose source starts with http, not the local
            // temp path.
            Assert.Contains("Fire alarm test | [image http", s.WaitFor("Fire alarm test"));

            s.Tap("Editar");
            s.WaitFor("[Actualizar]");
            s.Type("Entry (Título)", "Fire alarm drill");
            s.Tap("[Actualizar]");
            s.WaitFor("Notificación actualizada correctamente");
            // After editing only the title, the template must still expect an answer and hold its
            // single document.
            lock (s.Store)
            {
                var n = s.Store.Notifications.Single(x => x.Title == "Fire alarm drill");
                Assert.True(n.WithResponse);
                Assert.Single(n.Docs);
            }
        }

        [Fact]
        public void J28_SupervisorSendsATemplateThatExpectsAnAnswerToAChosenUser()
        {
            using var s = new Session();
            Supervisor(s, "Administrar notificaciones", "Safety meeting");
            s.Tap("Enviar (tap)");
            var popup = s.WaitFor("[ENVIAR]");
            // For this template the send popup leaves out the app-only option, which the next test
            // shows for a template created without WithResponse.
            Assert.DoesNotContain("Solo por la aplicación", popup);
            s.Tap("Marta Mora");
            s.Tap("[ENVIAR]");
            s.WaitFor("Notificación enviada correctamente");
            lock (s.Store)
            {
                var send = s.Store.Sends.Single();
                // Checks the Method and To the UI records when users are picked individually. The
                // next line checks that exactly one inbox row exists, for the tapped user.
                Assert.Equal((2, 2), (send.Method, send.To));
                Assert.Equal(new[] { 3 }, s.Store.Inbox.Where(i => i.SendId == send.Id).Select(i => i.UserId));
            }
        }

        [Fact]
        public void J28_ToAllByAppAndEMailReachesEveryUser_NobodyChosenSendsNothing()
        {
            using var s = new Session();
            lock (s.Store)
                s.Store.Notifications.Add(new Notification { Id = s.Store.NewId(), ClientId = 1, CreatorId = 1, Code = Store.Code(), Title = "Canteen closed", Message = "Closed today." });
            Supervisor(s, "Administrar notificaciones", "Canteen closed");

            s.Tap("Enviar (tap)");
            s.WaitFor("[ENVIAR]");
            // Sending with nobody chosen must fail and leave Sends empty.
            s.Tap("[ENVIAR]");
            s.WaitFor("Ocurrió un error");
            lock (s.Store) Assert.Empty(s.Store.Sends);
            s.Tap("[CERRAR]");

            s.Tap("Enviar (tap)");
            s.WaitFor("Solo por la aplicación");
            TapBefore(s, "Ambos");
            TapBefore(s, "Todos");
            s.Tap("[ENVIAR]");
            s.WaitFor("Notificación enviada correctamente");
            lock (s.Store)
            {
                var send = s.Store.Sends.Single();
                Assert.Equal((1, 1), (send.Method, send.To));
                // All three user ids receive a row. The ids are sorted because inbox order is not
                // part of the check.
                Assert.Equal(new[] { 1, 2, 3 }, s.Store.Inbox.Where(i => i.SendId == send.Id).Select(i => i.UserId).OrderBy(u => u));
            }
        }

        [Fact]
        public void J29_SentHistoryShowsWhoAnswered_FilteredByAnswerAndGroup()
        {
            using var s = new Session();
            int send = SendSafetyMeeting(s, 2, 3);
            lock (s.Store)
            {
                var answered = s.Store.Inbox.Single(i => i.SendId == send && i.UserId == 2);
                (answered.Response, answered.ResponseDate, answered.ReadDate) = (true, s.Store.Now, s.Store.Now);
            }
            Supervisor(s, "Administrar notificaciones", "Safety meeting");
            s.Tap("[HISTORIAL]");
            s.WaitFor("Historial de notificaciones");
            s.Tap("Historial de notificaciones");
            var screen = s.WaitFor("Luis Lopez answered yes");
            Assert.Contains("Marta Mora received the notification", screen);

            // Filtering on the yes answer must hide the recipient who did not answer.
            s.Do($"pick {s.N("Picker (Respuesta)")} Sí");
            Assert.DoesNotContain("Marta Mora", s.Screen);
            // Resets the answer filter and picks a group that only the other recipient belongs to.
            s.Do($"pick {s.N("Picker (Respuesta)")} Todas");
            s.Do($"pick {s.N("Picker (Seleccione un grupo)")} Maintenance");
            screen = s.WaitFor("Marta Mora received the notification");
            Assert.DoesNotContain("Luis Lopez", screen);
        }

        [Fact]
        public void J30_UserReadsAndAnswersANotification()
        {
            using var s = new Session();
            int send = SendSafetyMeeting(s, 2);
            User1Inbox(s, "Safety meeting");
            s.Tap("Safety meeting");
            s.WaitFor("[ENVIAR]");
            // Opening the notification alone sets ReadDate, before any answer is sent.
            Assert.NotNull(Item(s, send, 2).ReadDate);
            TapBefore(s, "Sí");
            s.Tap("[ENVIAR]");
            s.WaitFor("| Sí |");
            // The answer chosen on screen is stored as true on the same inbox row.
            Assert.True(Item(s, send, 2).Response);
        }

        [Fact]
        public void J30_UserOpensTheTaskOfANotification_OnlyWhileTheTaskIsOpen()
        {
            using var s = new Session();
            s.Activate(21);
            User1Inbox(s, "Unlock doors");
            s.Tap("Unlock doors");
            s.WaitFor("[Iniciar tarea]");

            // Completes the task behind the open page. Returning and tapping the same entry must
            // then refuse to open it.
            lock (s.Store) s.Store.Complete(s.Store.Tasks.Single(t => t.Title == "Unlock doors"), s.Store.User(2));
            s.Do("back");
            s.WaitFor("Unlock doors");
            s.Tap("Unlock doors");
            s.WaitFor("La tarea ya no está disponible");
        }

        [Fact]
        public void J30_SupervisorOpensTheTaskThatNeedsAssistance()
        {
            using var s = new Session();
            lock (s.Store)
            {
                s.Store.ActivatePlan(s.Store.Plans.Single(p => p.Name == "Opening routine"), s.Store.User(1), null);
                // Raising assistance as a user creates the entry the supervisor's inbox is
                // expected to show.
                s.Store.Assistance(s.Store.Tasks.Single(t => t.Title == "Unlock doors"), s.Store.User(2), true);
            }
            Supervisor(s, "Notificaciones", "Luis Lopez needs assistance");
            s.Tap("Luis Lopez needs assistance");
            var screen = s.WaitFor("Unlock the main and side doors");
            // The supervisor gets the task page with editing enabled.
            Assert.Contains("Editar (tap)", screen);

            // Offline, the inbox shows the day it loaded, not the templates loaded after it.
            s.Do("back");
            s.Do("menu");
            s.Tap("Administrar notificaciones");
            s.WaitFor("Safety meeting");
            // From here the session is offline, so the inbox opened next can only come from what
            // was cached while online.
            s.Do("offline");
            s.Do("menu");
            s.Tap("Notificaciones");
            s.WaitFor("Luis Lopez needs assistance");
        }
    }
}
