/*
 * Runs each sign-in flow end to end. Every test builds its own Session, which gives it a server
 * with fresh seeded data and a phone with an empty data folder. The test acts on the phone's text
 * screen through SignIn, Tap, Type and Do, then checks both that screen and the server's Store.
 * Restart reuses the data folder, so it shows what a later start does with a stored session. Reads
 * and changes of Store lists sit under lock(s.Store), the same lock Session.Activate takes.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace zenvevan.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SupervisorSignsInToThePlanTemplates()
        {
            using var s = new Session();
            s.SignIn(Session.Supervisor, "super123");
            // WaitFor returns the whole screen once one seeded template shows, so a second
            // template can be checked on that same screen.
            var screen = s.WaitFor("Opening routine");
            Assert.Contains("Fire drill", screen);
        }

        [Fact]
        public void SignInShowsTheFormsRulesThenTheServersMessage()
        {
            using var s = new Session();
            s.WaitFor("[LOG IN]");
            // Tapping with both fields empty shows the form's own messages on the screen that Tap
            // returns, with no wait for the server.
            var screen = s.Tap("[LOG IN]");
            Assert.Contains("E-mail is required", screen);
            Assert.Contains("Password is required", screen);

            s.Type("Entry (E-mail)", Session.User1);
            // The screen returned by Type already lacks the password message, so the rule is
            // checked again on each edit.
            screen = s.Type("Entry (Password)", "wrong");
            Assert.DoesNotContain("Password is required", screen);
            s.Tap("[LOG IN]");
            // A wrong password is refused by the server, so its message is awaited rather than
            // read from Tap's screen.
            s.WaitFor("The e-mail or the password is not correct");
        }

        [Fact]
        public void UserSignsInAndTheNextStartsSignInFromTheStoredSession()
        {
            using var s = new Session();
            // The user is looked up once, and the later Password change is made through this same
            // entry.
            var user = s.Store.Users.First(u => u.Email == Session.User1);
            s.SignIn(Session.User1, "user123");
            Assert.Contains("Cerrar sesión", s.WaitFor("[menu]") + s.Do("menu"));
            // Signing in leaves a push registration tagged "userId-" plus this user's id.
            lock (s.Store) Assert.Contains(s.Store.Registrations, r => r.Tags.Contains("userId-" + user.Id));

            // The registration is still there, so the restarted phone opens the menu from the
            // stored session.
            s.Restart();
            var screen = s.WaitFor("[menu]") + s.Do("menu");
            Assert.Contains("Luis Lopez", screen);
            Assert.Contains("Cerrar sesión", screen);

            // Without the push registration the splash page signs in with the stored password.
            int tokens;
            // The token count is read in the same lock that clears the registrations, so the +1
            // below means exactly one new sign-in with the stored password.
            lock (s.Store) { s.Store.Registrations.Clear(); tokens = s.Store.Tokens.Count; }
            s.Restart();
            s.WaitFor("[menu]");
            lock (s.Store) Assert.Equal(tokens + 1, s.Store.Tokens.Count);

            // A stored password the server no longer takes leads to the login page.
            lock (s.Store) { s.Store.Registrations.Clear(); user.Password = "changed"; }
            s.Restart();
            // The stored password no longer matches, so the phone falls back to the login page.
            s.WaitFor("[INICIAR SESIÓN]");
        }

        [Fact]
        public void EnglishChosenOnTheLoginPageTranslatesTheApp()
        {
            using var s = new Session();
            var screen = s.WaitFor("[LOG IN]");
            // The "[x]" box is numbered just before "Español", which marks Spanish as chosen, so
            // the English box is the number before the "English" label.
            Assert.Contains("[x] check box\n" + s.N("Español", screen) + ". Español", screen);
            s.Do("tap " + (s.N("English", screen) - 1));
            s.SignIn(Session.Supervisor, "super123");
            screen = s.WaitFor("Opening routine");
            // After the switch, the page's labels are in English only.
            Assert.Contains("Activate", screen);
            Assert.DoesNotContain("Activar", screen);
        }

        [Fact]
        public void ForgottenPasswordIsReplacedByATemporaryOneSentByMail()
        {
            using var s = new Session();
            s.WaitFor("[LOG IN]");
            s.Tap("Forgot your password?");
            s.Type("Entry (Correo electrónico)", "nobody@zenvevan.local");
            // An unknown address keeps the form open and sends no mail.
            Assert.Contains("[ENVIAR]", s.Tap("[ENVIAR]"));
            Assert.Empty(s.Store.Mails);

            s.Type("Entry (Correo electrónico)", Session.User2);
            s.Tap("[ENVIAR]");
            s.WaitFor("[INICIAR SESIÓN]");
            var user = s.Store.Users.First(u => u.Email == Session.User2);
            Assert.True(user.MustChangePassword);
            // The single mail pairs the address with the text holding the password now stored for
            // the user.
            Assert.Equal((Session.User2, "Your temporary password is " + user.Password), Assert.Single(s.Store.Mails));
        }

        [Fact]
        public void ATemporaryPasswordMustBeChangedBeforeTheHomePage()
        {
            using var s = new Session();
            var user = s.Store.Users.First(u => u.Email == Session.User2);
            // The flag is set straight on the seeded user, so the first sign-in leads to the
            // change page.
            user.MustChangePassword = true;
            s.SignIn(Session.User2, "user123");
            s.WaitFor("[CAMBIAR CONTRASEÑA]");
            s.Type("Entry (Nueva contraseña)", "x");
            // Emptying the new password shows its required message right away.
            Assert.Contains("La contraseña es requerida", s.Type("Entry (Nueva contraseña)", ""));

            // A repeat that differs, or a wrong current password, changes nothing.
            s.Type("Entry (Contraseña actual)", "user123");
            s.Type("Entry (Nueva contraseña)", "fresh1");
            s.Type("Entry (Repetir nueva contraseña)", "fresh2");
            // The repeat differs, so the server refuses the change.
            Assert.Contains("No se pudo cambiar la contraseña", s.Tap("[CAMBIAR CONTRASEÑA]"));
            s.Type("Entry (Contraseña actual)", "wrong");
            s.Type("Entry (Repetir nueva contraseña)", "fresh1");
            // A wrong current password keeps the form open.
            Assert.Contains("[CAMBIAR CONTRASEÑA]", s.Tap("[CAMBIAR CONTRASEÑA]"));
            Assert.Equal("user123", user.Password);

            // The new password and its repeat already hold "fresh1", so only the current password
            // is corrected.
            s.Type("Entry (Contraseña actual)", "user123");
            s.Tap("[CAMBIAR CONTRASEÑA]");
            s.WaitFor("[menu]");
            Assert.Equal("fresh1", user.Password);
            Assert.False(user.MustChangePassword);

            // The next start goes on from the new session, not to the change again.
            s.Restart();
            Assert.DoesNotContain("[CAMBIAR CONTRASEÑA]", s.WaitFor("[menu]"));
        }

        [Fact]
        public void SigningOutForgetsTheSession()
        {
            using var s = new Session();
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Opening routine");
            s.Do("menu");
            s.Tap("Cerrar sesión");
            s.WaitFor("[INICIAR SESIÓN]");
            // Signing out removes the supervisor's registration, the supervisor being user 1 as in
            // Session.Activate.
            lock (s.Store) Assert.DoesNotContain(s.Store.Registrations, r => r.Tags.Contains("userId-1"));

            // The network coming back does not reopen the signed-out supervisor's pages.
            s.Type("Entry (Correo electrónico)", Session.Supervisor);
            s.Do("offline");
            var screen = s.Do("online");
            // After offline and online, the login page is still shown with the typed e-mail kept
            // in its field.
            Assert.Contains($"= \"{Session.Supervisor}\"", screen);
            Assert.DoesNotContain("Opening routine", screen);

            s.Restart();
            s.WaitFor("[INICIAR SESIÓN]");
        }

        [Fact]
        public void ProfileChangesNameAndPhotoAndTheMenuShowsThem()
        {
            using var s = new Session();
            var user = s.Store.Users.First(u => u.Email == Session.User1);
            var photo = Path.Combine(s.Data, "me.jpg");
            // The bytes start with the JPEG start marker and are followed by filler.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            s.SignIn(Session.User1, "user123");
            s.WaitFor("[menu]");
            s.Do("menu");
            s.Tap("Perfil");
            var screen = s.WaitFor("Agregar foto");
            Assert.Contains("Usuario", screen);

            // A blank name is refused.
            s.Type("Entry (Nombre)", "");
            s.Tap("[Actualizar perfil]");
            s.WaitFor("Por favor complete los campos requeridos");
            // The refused update leaves the stored name as seeded.
            Assert.Equal("Luis", user.Name);

            s.Type("Entry (Nombre)", "Luisa");
            s.Tap("Agregar foto");
            // This answers the prompt that "Agregar foto" opened with the file's path.
            s.Do("answer " + photo);
            s.Tap("[Actualizar perfil]");
            s.WaitFor("Perfil actualizado correctamente");
            // The server stores exactly the file's bytes.
            Assert.Equal(File.ReadAllBytes(photo), s.Store.DocOrNull(user.PhotoDocId).Data);
            screen = s.Do("menu");
            Assert.Contains("Luisa Lopez", screen);
            // The menu shows the new name and a photo served from the server's /files/ path.
            Assert.Contains("/files/", screen);

            s.Do("menu");
            s.Tap("Quitar foto");
            s.Tap("[Actualizar perfil]");
            s.WaitFor("Agregar foto");
            Assert.Null(user.PhotoDocId);
            // With no photo, the menu falls back to the default profile image.
            Assert.Contains("[image profile.png]", s.Do("menu"));
        }

        [Fact]
        public void PushOpensTheInboxAndAStartFromThePushDoesToo()
        {
            using var s = new Session();
            // The notification is sent on the server to User1 before sign-in, so the inbox already
            // holds it.
            lock (s.Store)
                s.Store.SendNotification(s.Store.Notifications[0], s.Store.Users.First(u => u.Email == Session.Supervisor), 1, 1,
                    new[] { s.Store.Users.First(u => u.Email == Session.User1).Id }, new int[0]);
            s.SignIn(Session.User1, "user123");
            s.WaitFor("[menu]");
            s.Do("push");
            s.WaitFor("Safety meeting");

            // A start marked as coming from a tapped push opens the inbox as well.
            s.Restart("--action", "notification");
            s.WaitFor("Safety meeting");
        }
    }
}
