/*
 * Tests a task's page end to end: starting and completing, assistance, edits, repetition, users,
 * groups and history. The tests sign in through a Session, tap and type by screen text, and check
 * both the screen and the Store the session serves, locking the store for each direct access.
 * Helpers find an activated task by title and walk the supervisor to an active or a template task,
 * relying on waits for screen text rather than fixed delays. WatchGroup joins the server's chat
 * hub as an extra client so a test can see group broadcasts. Eventually polls for about ten
 * seconds for results that arrive asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using zenvevan.Models;
using zenvevan.Server;
using zenvevan.ViewModels.ManageTaskUsers;

namespace zenvevan.Tests
{
    // J18-J24: a task's page, its start and completion, assistance, edits, repetition, users and history.
    public class TaskTests
    {
        /// <summary>The activated task of that title (not a repetition's instance).</summary>
        static TaskItem TaskOf(Session s, string title)
        {
            // First fails when no matching row exists. Skipping RepetitiveInstance rows returns
            // the repeating task itself rather than one of its copies.
            lock (s.Store) return s.Store.Tasks.First(t => t.Title == title && !t.RepetitiveInstance);
        }

        /// <summary>The supervisor opens a task of the active plan: active plans, the plan, the task's row.</summary>
        static string OpenAsSupervisor(Session s, string task, string loaded)
        {
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Fire drill");
            s.Tap("Planes activos (tap)");
            s.WaitFor("Activado por");
            // Opens the first active plan's arrow, which these tests rely on being the plan they
            // activated.
            s.Tap("[>]");
            s.WaitFor(task + " |");
            s.Tap(task + " |");
            // Returns the screen once the loaded text appears, so callers pass text that only the
            // finished task page shows.
            return s.WaitFor(loaded);
        }

        /// <summary>The supervisor opens a template task of "Fire drill": its manual tasks, the task.</summary>
        static string OpenPlannedTask(Session s)
        {
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Fire drill");
            // After picks the arrow that follows the "Fire drill" row, not the first arrow on the
            // screen.
            s.Do($"tap {s.After("Fire drill", "[>]")}");
            s.WaitFor("[Manual tasks]");
            s.Tap("[Manual tasks]");
            s.WaitFor("Count staff");
            s.Tap("Count staff");
            return s.WaitFor("Meeting point");
        }

        /// <summary>What reaches the task's chat group: a hub client of the server's chat functions.</summary>
        static List<string> WatchGroup(Session s, string group)
        {
            // The hub handler adds to this list under a lock on it, and callers lock it the same
            // way when reading.
            var seen = new List<string>();
            using var http = new HttpClient { BaseAddress = new Uri(s.Api) };
            var negotiate = new HttpRequestMessage(HttpMethod.Get, "api/negotiate");
            // The principal id names this client "watcher". The next call adds that same id to the
            // group, so the hub delivers the group's messages to it.
            negotiate.Headers.Add("x-ms-client-principal-id", "watcher");
            // The negotiate response provides the hub url and access token used to build the
            // connection below.
            var info = JsonDocument.Parse(http.Send(negotiate).Content.ReadAsStringAsync().Result).RootElement;
            // Fails fast if the server refuses to add the watcher to the group.
            http.PostAsync($"api/group/{group}/add/watcher", null).Result.EnsureSuccessStatusCode();
            var hub = new HubConnectionBuilder()
                .WithUrl(info.GetProperty("url").GetString(), o => o.AccessTokenProvider = () => System.Threading.Tasks.Task.FromResult(info.GetProperty("accessToken").GetString()))
                .Build();
            // Registered before StartAsync so no message arriving right after the start is missed.
            hub.On<JsonElement>("newMessage", m => { lock (seen) seen.Add(m.ToString()); });
            hub.StartAsync().Wait();
            // The connection stays open after return, so the list keeps filling while the test
            // runs.
            return seen;
        }

        static void Eventually(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart, for about ten seconds in all. The final
            // assertion checks once more, so a late success still passes and a timeout fails as an
            // assertion.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void SupervisorActivatesAPlanAndOpensATaskWithItsTimeTagsAssigneesAndPin()
        {
            using var s = new Session();
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Opening routine");
            s.Tap("Switch off");
            s.Tap("[ACTIVAR]");
            s.WaitFor("Plan activado correctamente");
            s.Tap("[CERRAR]");
            s.Tap("Planes activos (tap)");
            s.WaitFor("Activado por");
            s.Tap("[>]");
            s.WaitFor("Unlock doors |");
            s.Tap("Unlock doors |");

            // The map line with the coordinates is the last thing waited for. The map button
            // tapped below must open those same coordinates.
            var screen = s.WaitFor("Map: \"\" Main entrance (40.4168,-3.7038)");
            Assert.Contains("Por completar", screen);
            Assert.Contains("00:10:00", screen);
            Assert.Contains("security", screen);
            Assert.Contains("[image no_pic.png] (tap)", screen);
            s.Tap("Ver mapa (tap)");
            // The tap leaves a notice on the phone carrying those coordinates.
            Assert.Contains("opened map: 40.4168,-3.7038", s.Phone.Notices);
        }

        [Fact]
        public void UserOpensATaskFromTheHomePageAndFromTheInbox()
        {
            using var s = new Session();
            s.Activate(21);
            var lobby = TaskOf(s, "Clean lobby");
            // Manual activation in the store makes the task appear on the user's home page.
            lock (s.Store) s.Store.ManualActivate(lobby, s.Store.User(1));
            s.SignIn(Session.User2, "user123");
            s.WaitFor("Clean lobby");
            s.Tap("Clean lobby");

            var screen = s.WaitFor("Esta tarea no tiene ubicación");
            Assert.Contains("Sweep and mop the lobby", screen);
            Assert.Contains("cleaning", screen);
            Assert.Contains("lobby-checklist.pdf", screen);
            Assert.Contains("00:30:00", screen);
            lock (s.Store) Assert.Contains(3, lobby.Confirmed);

            s.Do("back");
            // The mail icon opens the inbox, where a new-task entry for another task of the plan
            // must lead to that task's page.
            s.Tap("[image mail.png]");
            s.WaitFor("Check alarms | New task in Opening routine");
            s.Tap("Check alarms | New task in Opening routine");
            Assert.Contains("maintenance", s.WaitFor("Check the alarm panel"));
        }

        [Fact]
        public void SupervisorStartsATaskAndCompletesIt()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            OpenAsSupervisor(s, "Unlock doors", "Main entrance");

            s.Tap("[Iniciar tarea]");
            s.Tap("[Iniciar tarea]");
            s.WaitFor("Tarea iniciada correctamente");
            s.Tap("[CERRAR]");
            s.WaitFor("Restante");
            // The stored status after starting is 3. After completing it must be 4, with
            // CompletedBy set to the signed-in supervisor's id 1.
            lock (s.Store) Assert.Equal(3, task.Status);

            s.Tap("[Terminada]");
            s.Tap("[Terminada]");
            s.WaitFor("Tarea completada correctamente");
            s.Tap("[CERRAR]");
            Assert.Contains("Completada", s.WaitFor("Completada"));
            // The ?? 0 turns a missing CompletedBy into 0, so the comparison fails as a mismatch
            // instead of throwing.
            lock (s.Store) Assert.Equal((4, 1), (task.Status, task.CompletedBy ?? 0));
        }

        [Fact]
        public void AUserStartsATaskThenUnassignedGetsTheServersRefusalAndThePageCloses()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            s.SignIn(Session.User1, "user123");
            s.WaitFor("Unlock doors");
            s.Tap("Unlock doors");
            s.WaitFor("Main entrance");

            s.Tap("[Iniciar tarea]");
            s.Tap("[Iniciar tarea]");
            s.WaitFor("Tarea iniciada correctamente");
            s.Tap("[CERRAR]");
            s.WaitFor("[Terminada]");
            // InProgressBy holds the user who started the task.
            lock (s.Store) Assert.Equal((3, 2), (task.Status, task.InProgressBy ?? 0));

            // Changes the assignment behind the open page. The next completion then gets the
            // server's refusal, the page closes back to the user's home, and the status keeps its
            // started value.
            lock (s.Store) s.Store.Assign(task, s.Store.User(1), new[] { 2 }, false);
            s.Tap("[Terminada]");
            s.Tap("[Terminada]");
            s.WaitFor("You are not assigned to this task");
            s.Tap("[CERRAR]");
            Assert.Contains("Mis tareas", s.WaitFor("Mis tareas"));
            lock (s.Store) Assert.Equal(3, task.Status);
        }

        [Fact]
        public void SupervisorAsksForAssistanceWithAChatAndAGroupMessage()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            // The task is started in the store first, so the supervisor's page opens with the
            // finish button the helper waits for.
            lock (s.Store) s.Store.Start(task, s.Store.User(2));
            // The group name is built from the active plan id and the task id. The watcher joins
            // before the request so the broadcast cannot pass before it listens.
            var group = WatchGroup(s, $"group-{task.APlanId}-{task.Id}");
            OpenAsSupervisor(s, "Unlock doors", "[Terminada]");

            s.Tap("Requiere asistencia (tap)");
            s.WaitFor("Esta tarea requiere asistencia");
            lock (s.Store)
            {
                Assert.True(task.Assistance);
                // The request also writes a chat message by the supervisor carrying the same text
                // that must reach the group.
                Assert.Contains(s.Store.Chat, m => m.TaskId == task.Id && m.UserId == 1 && m.Message == "Esta tarea requiere asistencia");
            }
            // Hub delivery is asynchronous, so the check polls instead of asserting once.
            Eventually(() => { lock (group) return group.Any(m => m.Contains("Esta tarea requiere asistencia")); });
            s.Tap("[CERRAR]");
            // After the dialog closes, the send icon shows that the chat page is open.
            s.WaitFor("[image send.png]");
        }

        [Fact]
        public void UserWithdrawsTheAssistanceRequest()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            // Assistance is already on, raised by user 2, so the tap below turns it off. The
            // withdrawal message is then recorded under that same user.
            lock (s.Store) { s.Store.Start(task, s.Store.User(2)); s.Store.Assistance(task, s.Store.User(2), true); }
            s.SignIn(Session.User1, "user123");
            s.WaitFor("Unlock doors");
            s.Tap("Unlock doors");
            s.WaitFor("Main entrance");

            s.Tap("Requiere asistencia (tap)");
            s.WaitFor("Esta tarea ya no requiere asistencia");
            lock (s.Store)
            {
                Assert.False(task.Assistance);
                Assert.Contains(s.Store.Chat, m => m.TaskId == task.Id && m.UserId == 2 && m.Message == "Esta tarea ya no requiere asistencia");
            }
        }

        [Fact]
        public void SupervisorEditsAnActiveTasksDescriptionAndPicksItsLocationOnTheMap()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            OpenAsSupervisor(s, "Unlock doors", "Main entrance");

            s.Tap("Editar (tap)");
            // "Editor (" matches the description editor by prefix, whatever its caption continues
            // with.
            s.Type("Editor (", "Unlock every door");
            s.Tap("[Actualizar]");
            s.WaitFor("Descripción actualizada correctamente");
            s.Tap("[CERRAR]");
            lock (s.Store) Assert.Equal("Unlock every door", task.Description);

            // The edit button following "Main entrance" is the location's, not the description's.
            s.Do($"tap {s.After("Main entrance", "Editar (tap)")}");
            s.Do($"tap {s.N("Map:")} 40.42,-3.71");
            s.Tap("[Nueva ubicación]");
            // After a point is tapped on the map, the address is still required, so the first
            // update only shows the field error.
            Assert.Contains("Campo requerido", s.Tap("[Actualizar]"));
            s.Type("Entry (Dirección)", "Back door");
            s.Tap("[Actualizar]");
            s.WaitFor("Map: \"\" Back door (40.42,-3.71)");
            // The casts to double? make the expected tuple's types match the nullable coordinate
            // properties.
            lock (s.Store) Assert.Equal(("Back door", (double?)40.42, (double?)-3.71), (task.Location, task.Latitude, task.Longitude));
        }

        [Fact]
        public void SupervisorDeletesAPlannedTasksLocation()
        {
            using var s = new Session();
            OpenPlannedTask(s);

            s.Do($"tap {s.After("Meeting point", "Editar (tap)")}");
            s.Tap("[Quitar]");
            s.WaitFor("Esta tarea no tiene ubicación");
            // Removing the location clears the template task's stored Latitude.
            lock (s.Store) Assert.Null(s.Store.PlannedTask(36).Latitude);
        }

        [Fact]
        public void SupervisorStopsAndRestartsARepetitiveTask()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Water plants");
            lock (s.Store) s.Store.ManualActivate(task, s.Store.User(1));
            var screen = OpenAsSupervisor(s, "Water plants", "Detener repetición (tap)");
            // The repetition's days and time and the next-activation note appear while the
            // repetition is on.
            Assert.Contains("Lu, Mi, Vi a las 08:00", screen);
            Assert.Contains("La repetición se activará", screen);

            s.Tap("Detener repetición (tap)");
            s.Tap("[Detener repetición]");
            screen = s.WaitFor("Activar repetición (tap)");
            // Once stopped, the next-activation note disappears and RepeatEnabled is cleared.
            // Activating again sets it back.
            Assert.DoesNotContain("La repetición se activará", screen);
            lock (s.Store) Assert.False(task.RepeatEnabled);

            s.Tap("Activar repetición (tap)");
            s.Tap("[ACTIVAR]");
            s.WaitFor("Detener repetición (tap)");
            lock (s.Store) Assert.True(task.RepeatEnabled);

            // The pending repetition shows its days, but the repetition is turned on and off on
            // the repetitive task only.
            s.Do("back");
            s.Tap("[Inactive tasks]");
            s.Tap("Water plants |");
            screen = s.WaitFor("Esta tarea se activará");
            Assert.Contains("Lu, Mi, Vi a las 08:00", screen);
            // The pending copy shows the schedule but offers no stop or activate control.
            Assert.DoesNotContain("repetición (tap)", screen);
        }

        [Fact]
        public void SupervisorAddsAndRemovesUsersAndAddsAGroupOnAnActiveTask()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Check alarms");
            OpenAsSupervisor(s, "Check alarms", "Check the alarm panel");
            s.Tap("Usuarios (tap)");
            // The initially assigned user is listed with the remove button available.
            Assert.Contains("Marta Mora", s.WaitFor("[QUITAR USUARIOS]"));

            s.Tap("[Usuarios]");
            s.WaitFor("Luis Lopez");
            s.Tap("Luis Lopez");
            s.Tap("[AGREGAR USUARIOS]");
            s.WaitFor("Usuarios asignados correctamente");
            s.Tap("[CERRAR]");
            lock (s.Store) Assert.Contains(2, task.Users);

            s.Tap("[Usuarios asignados]");
            s.Tap("Marta Mora");
            s.Tap("[QUITAR USUARIOS]");
            s.WaitFor("Usuarios eliminados correctamente");
            s.Tap("[CERRAR]");
            lock (s.Store) Assert.DoesNotContain(3, task.Users);

            s.Tap("[Grupos]");
            s.WaitFor("Morning shift");
            s.Do($"tap {s.After("Morning shift", "Agregar (tap)")}");
            s.WaitFor("Grupo agregado correctamente");
            // Adding the group brings the user set to exactly 2 and 3, so the user removed above
            // returns through the group.
            lock (s.Store) Assert.Equal(new[] { 2, 3 }, task.Users.OrderBy(u => u));
        }

        [Fact]
        public void SupervisorRemovesAGroupFromAPlannedTask()
        {
            using var s = new Session();
            OpenPlannedTask(s);
            s.Tap("Usuarios (tap)");
            s.WaitFor("[Grupos asignados]");
            s.Tap("[Grupos asignados]");
            s.WaitFor("Morning shift");
            s.Tap("Quitar (tap)");
            s.WaitFor("Grupo eliminado correctamente");
            // Removing the group empties the template task's Groups.
            lock (s.Store) Assert.Empty(s.Store.PlannedTask(36).Groups);
        }

        [Fact]
        public void AFinishedTasksUsersAreReadOnly()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            // Completing in the store before opening makes the users page list the assignees
            // without add or remove controls.
            lock (s.Store) s.Store.Complete(task, s.Store.User(2));
            OpenAsSupervisor(s, "Unlock doors", "Ver mapa (tap)");
            s.Tap("Usuarios (tap)");
            var screen = s.WaitFor("Luis Lopez");
            Assert.Contains("[Usuarios asignados]", screen);
            Assert.DoesNotContain("[QUITAR USUARIOS]", screen);
            Assert.DoesNotContain("[Usuarios]", screen);
        }

        [Fact]
        public void RemovingAGroupFromAnActiveTaskRemovesTheGroupsUsers()
        {
            using var s = new Session();
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Fire drill");
            s.Activate(21);
            var task = TaskOf(s, "Check alarms");
            lock (s.Store) Assert.Contains(3, task.Users);

            // Drives the view model directly, with every access going through Phone.Invoke, and
            // awaits Init before using its groups.
            var vm = s.Phone.Invoke(() => new ManageUsersPageViewModel("Check alarms", PlanStatus.Active, task.Id));
            s.Phone.Invoke(() => vm.Init()).Wait();
            var maintenance = s.Phone.Invoke(() => vm.Groups.Single(g => g.GroupsUsers.NameGroup == "Maintenance"));
            s.Phone.Invoke(() => vm.RemoveGroupCommand.Execute(maintenance));
            // The command finishes asynchronously, so the test polls for the success flag before
            // checking that the group's user left the task.
            Eventually(() => s.Phone.Invoke(() => vm.IsSuccessVisible));
            lock (s.Store) Assert.DoesNotContain(3, task.Users);
        }

        [Fact]
        public void SupervisorReadsAnActiveTasksHistoryByDayGroupAndSearchAndGoesToItsChat()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            // Here the supervisor raises assistance, so the history holds one entry by a user and
            // one by the supervisor.
            lock (s.Store) { s.Store.Start(task, s.Store.User(2)); s.Store.Assistance(task, s.Store.User(1), true); }
            OpenAsSupervisor(s, "Unlock doors", "Main entrance");
            s.Tap("Historial (tap)");
            var screen = s.WaitFor("Luis Lopez started the task Unlock doors");
            Assert.Contains("Sara Soler asked for assistance", screen);
            Assert.Contains("Opening routine", screen);

            s.Do($"pick {s.N("Picker (")} Morning shift");
            s.WaitFor("Picker (Seleccione un grupo) = \"Morning shift\"");
            // The list refreshes after the picker shows its value, so the test polls until the
            // supervisor's entry is gone while the user's start stays.
            Eventually(() => !s.Screen.Contains("Sara Soler asked"));
            Assert.Contains("Luis Lopez started", s.Screen);

            s.Do($"pick {s.N("Picker (")} Todos los grupos");
            s.WaitFor("Sara Soler asked");
            s.Tap("[image search.png]");
            // The search keeps only the assistance entry.
            s.Type("Search (", "assistance");
            screen = s.Screen;
            Assert.Contains("Sara Soler asked for assistance", screen);
            Assert.DoesNotContain("Luis Lopez started", screen);
            s.Tap("[Día siguiente]");
            // The next day has no entries, yet the group filter still shows all groups. Going back
            // a day restores the list.
            Eventually(() => s.Screen.Contains("List: (empty)"));
            Assert.Contains("{Todos los grupos}", s.Screen);
            s.Tap("[Día anterior]");
            s.WaitFor("Luis Lopez started the task");

            s.Tap("Chat (tap)");
            s.WaitFor("[image send.png]");
            s.Do("back");
            s.WaitFor("Main entrance");
        }

        [Fact]
        public void UserReadsATasksHistoryAndGoesBackToTheTask()
        {
            using var s = new Session();
            s.Activate(21);
            // Adds a document to the task before the user opens it, so the Documentos page has an
            // image to show.
            lock (s.Store) TaskOf(s, "Unlock doors").Docs.Add(44);
            s.SignIn(Session.User1, "user123");
            s.WaitFor("Unlock doors");
            s.Tap("Unlock doors");
            s.WaitFor("Main entrance");
            s.Tap("Documentos");
            s.WaitFor("meeting.png");
            s.Do("back");
            s.Tap("Historial (tap)");
            Assert.Contains("Opening routine", s.WaitFor("Sara Soler activated the task Unlock doors"));
            s.Tap("Tarea (tap)");
            s.WaitFor("Main entrance");

            // Offline, the task's images are still those it loaded, though its history loaded after them.
            s.Do("offline");
            // Offline, the documents page still lists the image loaded online.
            s.Tap("Documentos");
            s.WaitFor("meeting.png");
        }

        [Fact]
        public void SupervisorReadsAPlannedTasksHistory()
        {
            using var s = new Session();
            // Changing the description through the store gives the template task a history entry,
            // and a document is added as well.
            lock (s.Store) { s.Store.SetDescription(s.Store.PlannedTask(36), s.Store.User(1), "Count everyone twice"); s.Store.PlannedTask(36).Docs.Add(44); }
            OpenPlannedTask(s);
            s.Tap("Documentos");
            s.WaitFor("meeting.png");
            s.Do("back");
            s.Tap("Historial (tap)");
            var screen = s.WaitFor("Sara Soler changed the description of the task Count staff");
            Assert.Contains("Fire drill", screen);
            s.Do("back");

            // A template that is gone meanwhile shows the error and leaves its history.
            lock (s.Store) s.Store.Plans.Remove(s.Store.Plan(22));
            s.Tap("Historial (tap)");
            s.WaitFor("Ocurrió un error");
            // Dismissing the error dialog returns to the task page instead of opening the history.
            s.Do("answer Cerrar");
            s.WaitFor("Meeting point");

            // Offline, the task's images are still those it loaded, though its history loaded after them.
            s.Do("offline");
            s.Tap("Documentos");
            s.WaitFor("meeting.png");
        }

        [Fact]
        public void SupervisorReadsTheHistoryOfACompletedPlansTaskFromTheInbox()
        {
            using var s = new Session();
            s.Activate(21);
            var task = TaskOf(s, "Unlock doors");
            lock (s.Store)
            {
                s.Store.Start(task, s.Store.User(2));
                s.Store.Assistance(task, s.Store.User(2), true);
                // The plan is closed after assistance was raised, yet the inbox entry still opens
                // the task and its history.
                s.Store.ClosePlan(s.Store.APlan(task.APlanId), s.Store.User(1), null);
            }
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Fire drill");
            s.Do("menu");
            s.Tap("Notificaciones");
            s.WaitFor("Luis Lopez needs assistance");
            s.Tap("Luis Lopez needs assistance");
            s.WaitFor("Historial (tap)");
            s.Tap("Historial (tap)");
            var screen = s.WaitFor("Luis Lopez asked for assistance on the task Unlock doors");
            Assert.Contains("Opening routine", screen);
            s.Tap("Tarea (tap)");
            // "Tarea (tap)" leads from the history back to the task page, shown by its users
            // button.
            s.WaitFor("Usuarios (tap)");
        }
    }
}
