/*
 * End-to-end tests of a supervisor's work on activated plans, driven through a Session that signs
 * in, taps and types on the rendered screen text and exposes the server's Store. SignInAndActivate
 * and Open are the shared setup: the first turns templates into active plans through their card
 * switches and leaves the app on the active-plan list, and the second opens one plan from that
 * list. Every read or change of s.Store in this file happens inside lock (s.Store). Assertions
 * check both the screen text and the status numbers the Store holds.
 */
using System;
using System.Linq;
using Xunit;

namespace zenvevan.Tests
{
    public class ActivePlanTests
    {
        /// <summary>Signs in as the supervisor and activates the templates on the home page; ends on the active plans.</summary>
        static void SignInAndActivate(Session s, params string[] templates)
        {
            // Waiting for "Fire drill" makes sure the template list has loaded before the loop
            // looks up template names on it.
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Fire drill");
            foreach (var name in templates)
            {
                // The switch to tap is found from the template's name with s.After, not by a fixed
                // position, so with two templates each one's own switch is tapped.
                s.Do($"tap {s.After(name, "Switch off")}");
                s.Tap("[ACTIVAR]");
                // Each activation is confirmed and its dialog closed before the next template's
                // switch is looked up, so every lookup runs on the home page again.
                s.WaitFor("Plan activado correctamente");
                s.Tap("[CERRAR]");
            }
            // The loop ends on the active-plan list; "Activado por" appears once that list has
            // loaded, which Open relies on.
            s.Tap("Planes activos (tap)");
            s.WaitFor("Activado por");
        }

        /// <summary>
        /// Callers must already be on the active-plan list: this taps the [&gt;] that follows the
        /// plan's name and returns the plan's page once its "Completar plan" action is shown.
        /// </summary>
        static string Open(Session s, string plan)
        {
            s.Do($"tap {s.After(plan, "[>]")}");
            return s.WaitFor("Completar plan");
        }

        [Fact]
        public void SupervisorCompletesOnePlanAndCancelsAnotherWithAReason()
        {
            using var s = new Session();
            SignInAndActivate(s, "Opening routine", "Fire drill");

            // Completing takes two taps: the "Completar plan" action, then the confirm button of
            // the same name.
            Open(s, "Opening routine");
            s.Tap("Completar plan (tap)");
            s.Tap("[Completar plan]");
            s.WaitFor("Plan completado correctamente");
            s.Tap("[CERRAR]");
            // Waiting for the other plan's name makes sure its list is shown again before Open
            // looks it up.
            s.WaitFor("Fire drill");
            // Status 2 is what a completed activated plan holds in the Store.
            lock (s.Store) Assert.Equal(2, s.Store.APlans.Single(a => a.Name == "Opening routine").Status);

            Open(s, "Fire drill");
            s.Tap("Cancelar plan (tap)");
            // Cancelling without a reason is refused with a prompt, and the next assert checks
            // that the plan kept status 1.
            Assert.Contains("Por favor escriba un motivo", s.Tap("[Cancelar plan]"));
            lock (s.Store) Assert.Equal(1, s.Store.APlans.Single(a => a.Name == "Fire drill").Status);
            // The reason editor is addressed by its placeholder text.
            s.Type("Editor (El motivo es requerido)", "Drill postponed");
            s.Tap("[Cancelar plan]");
            s.WaitFor("Plan cancelado correctamente");
            lock (s.Store)
            {
                var fire = s.Store.APlans.Single(a => a.Name == "Fire drill");
                // A cancelled plan holds status 3 together with the typed reason.
                Assert.Equal((3, "Drill postponed"), (fire.Status, fire.Reason));
            }
        }

        [Fact]
        public void SupervisorSchedulesAnInactiveTaskThenActivatesItNow()
        {
            using var s = new Session();
            SignInAndActivate(s, "Opening routine");
            Open(s, "Opening routine");
            // Clean lobby is one of the plan's tasks that were not activated, so it is on this
            // tab.
            s.Tap("[Inactive tasks]");
            s.WaitFor("Clean lobby");

            s.Tap("Activar (tap)");
            // Activating with nothing ticked shows an error instead of activating, and its dialog
            // must be closed before going on.
            Assert.Contains("No se seleccionó ninguna tarea", s.Tap("[ACTIVAR]"));
            s.Tap("[CERRAR]");

            s.Do($"tap {s.After("Clean lobby", "check box")}");
            s.Tap("Programar (tap)");
            // DateTime.Today has Kind Local, so new DateTimeOffset(day.AddHours(9.5)) below takes
            // the machine's local offset; 9.5 hours is 09:30, the time picked here.
            var day = DateTime.Today.AddDays(1);
            s.Do($"pick {s.N("Date =")} {day:yyyy-MM-dd}");
            s.Do($"pick {s.N("Time =")} 09:30");
            s.Tap("[Programar]");
            s.WaitFor("Tarea programada correctamente");
            lock (s.Store)
                Assert.Equal(new DateTimeOffset(day.AddHours(9.5)), s.Store.Tasks.Single(t => t.Title == "Clean lobby").Schedule);
            s.Tap("[CERRAR]");

            // Scheduling leaves the task on the Inactive tasks tab, so it can still be ticked and
            // activated at once.
            s.Tap("[Inactive tasks]");
            s.WaitFor("Clean lobby");
            s.Do($"tap {s.After("Clean lobby", "check box")}");
            s.Tap("Activar (tap)");
            s.Tap("[ACTIVAR]");
            s.WaitFor("Tarea activada correctamente");
            // Activating now gives the task status 2.
            lock (s.Store) Assert.Equal(2, s.Store.Tasks.Single(t => t.Title == "Clean lobby").Status);
        }

        [Fact]
        public void DashboardChartsThePlansCounts()
        {
            using var s = new Session();
            SignInAndActivate(s, "Opening routine");
            lock (s.Store)
            {
                // One task is started by user 2 and the other completed by user 3, so of the
                // plan's two active tasks one is in progress and one finished.
                s.Store.Start(s.Store.Tasks.Single(t => t.Title == "Unlock doors"), s.Store.User(2));
                s.Store.Complete(s.Store.Tasks.Single(t => t.Title == "Check alarms"), s.Store.User(3));
            }
            Open(s, "Opening routine");
            s.Tap("Tablero (tap)");
            var screen = s.WaitFor("Por vencer");
            // Each card is the status name followed by three numbered lines: the chart's value of
            // total, the percentage and the count. One finished task of two gives "1 of 2", 50 %
            // and 1/2; the space before % is optional.
            Assert.Matches(@"Terminada\n\d+\. Chart: 1 of 2\n\d+\. 50 ?%\n\d+\. 1/2", screen);
            Assert.Matches(@"Sin iniciar\n\d+\. Chart: 0 of 2\n\d+\. 0 %\n\d+\. 0/2", screen);
            Assert.Matches(@"En progreso\n\d+\. Chart: 1 of 2\n\d+\. 50 ?%\n\d+\. 1/2", screen);
            // This card counts against a total of 1, not 2, so its total comes from a different
            // set of tasks than the other cards.
            Assert.Matches(@"Por vencer\n\d+\. Chart: 0 of 1\n\d+\. 0 ?%\n\d+\. 0/1", screen);
        }

        [Fact]
        public void PlanHistoryGoesByDayGroupAndSearch()
        {
            using var s = new Session();
            SignInAndActivate(s, "Opening routine");
            lock (s.Store) s.Store.Start(s.Store.Tasks.Single(t => t.Title == "Unlock doors"), s.Store.User(2));
            Open(s, "Opening routine");
            s.Tap("Historial (tap)");
            // The history opens on today's entries, which begin with the activation.
            s.WaitFor("activated the plan Opening routine");

            // The groups are offered as soon as the history opens.
            var screen = s.Do($"pick {s.N("Picker (")} Morning shift");
            // The Morning shift group keeps user 2's start and drops the supervisor's activation;
            // the next day has nothing for it, and the previous day brings today's entries back.
            Assert.Contains("Luis Lopez started the task Unlock doors", screen);
            Assert.DoesNotContain("activated the", screen);
            Assert.DoesNotContain("activated the", s.Tap("[Día siguiente]"));
            screen = s.Tap("[Día anterior]");
            Assert.Contains("Luis Lopez started the task Unlock doors", screen);
            // Switching to Supervisors shows the activation and drops user 2's entry.
            screen = s.Do($"pick {s.N("Picker (")} Supervisors");
            Assert.Contains("activated the plan", screen);
            Assert.DoesNotContain("Luis Lopez", screen);

            s.Tap("[image search.png]");
            // The search "alarms" keeps the activation entry of Check alarms and drops every
            // Unlock doors entry.
            screen = s.Type("Search (", "alarms");
            Assert.Contains("activated the task Check alarms", screen);
            Assert.DoesNotContain("Unlock doors", screen);
        }

        [Fact]
        public void TemplateHistoryShowsItsActivatedPlans()
        {
            using var s = new Session();
            SignInAndActivate(s, "Fire drill");
            // A non-null reason cancels the activated plan, so the template's history holds both
            // the activation and the cancellation with its reason.
            lock (s.Store) s.Store.ClosePlan(s.Store.APlans.Single(), s.Store.User(1), "Drill postponed");
            s.Tap("Planes (tap)");
            s.WaitFor("Fire drill | Activar");
            s.Do($"tap {s.After("Fire drill", "[>]")}");
            s.WaitFor("[Manual tasks]");
            s.Tap("Historial (tap)");
            var screen = s.WaitFor("cancelled the plan Fire drill: Drill postponed");
            Assert.Contains("activated the plan Fire drill", screen);
            Assert.Contains("{Todos los grupos | Supervisors}", screen);

            // A template has no dashboard: Tablero leaves its history as it is.
            Assert.Contains("Drill postponed", s.Tap("Tablero"));
            // No phone notice may start with "app error", so the Tablero tap must leave the page
            // without an app error.
            Assert.DoesNotContain(s.Phone.Notices, n => n.StartsWith("app error"));
        }

        [Fact]
        public void FinishedPlansAreListedSearchedAndOpenedWithTheirTasks()
        {
            using var s = new Session();
            SignInAndActivate(s, "Opening routine", "Fire drill");
            lock (s.Store)
            {
                // A null reason completes a plan and a reason cancels it, so the two plans land on
                // the completed and cancelled lists.
                s.Store.ClosePlan(s.Store.APlans.Single(a => a.Name == "Opening routine"), s.Store.User(1), null);
                s.Store.ClosePlan(s.Store.APlans.Single(a => a.Name == "Fire drill"), s.Store.User(1), "Drill postponed");
            }

            s.Do("menu");
            s.Tap("Planes completados");
            var screen = s.WaitFor("Completado por Sara Soler");
            Assert.Contains("Opening routine", screen);
            Assert.DoesNotContain("Fire drill", screen);
            s.Tap("[image search.png]");
            // Search ignores case: "fire" finds no completed plan, and "open" finds Opening
            // routine again.
            Assert.DoesNotContain("Opening routine", s.Type("Search (", "fire"));
            s.Type("Search (", "open");
            s.Do($"tap {s.After("Opening routine", "[>]")}");
            // A finished plan opens onto its tasks, and tapping a task shows its details.
            s.WaitFor("Check alarms");
            s.Tap("Unlock doors");
            s.WaitFor("Unlock the main and side doors");

            s.Do("menu");
            s.Tap("Planes cancelados");
            s.WaitFor("Cancelado por Sara Soler");
            s.Do($"tap {s.After("Fire drill", "[>]")}");
            s.WaitFor("Sound the alarm");
            s.Tap("Sound the alarm");
            // Sound the alarm has no location, so its page shows the no-location text.
            s.WaitFor("Esta tarea no tiene ubicación");
        }

        [Fact]
        public void ACompletedPlansTabsAndDoneFilterSplitItsTasksByState()
        {
            using var s = new Session();
            SignInAndActivate(s, "Opening routine");
            lock (s.Store)
            {
                var unlock = s.Store.Tasks.First(t => t.Title == "Unlock doors");
                // Unlock doors is started and completed by user 2 before the plan is completed,
                // leaving Check alarms unfinished.
                s.Store.Start(unlock, s.Store.User(2));
                s.Store.Complete(unlock, s.Store.User(2));
                s.Store.ClosePlan(s.Store.APlans.Single(), s.Store.User(1), null);
            }
            s.Do("menu");
            s.Tap("Planes completados");
            s.WaitFor("Completado por Sara Soler");
            s.Do($"tap {s.After("Opening routine", "[>]")}");
            var screen = s.WaitFor("Check alarms");
            Assert.Contains("Unlock doors", screen);
            Assert.DoesNotContain("Clean lobby", screen);

            // The Terminada filter keeps only the finished task.
            screen = s.Tap("Terminada");
            Assert.Contains("Unlock doors", screen);
            Assert.DoesNotContain("Check alarms", screen);

            // On a finished plan this tab lists the task that was not activated, Clean lobby, and
            // not the finished Unlock doors.
            screen = s.Tap("[Completed tasks]");
            Assert.Contains("Clean lobby", screen);
            Assert.DoesNotContain("Unlock doors", screen);
        }
    }
}
