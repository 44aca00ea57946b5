/*
 * Tests of the supervisor's plan templates and active plans as shown in the app: listing,
 * searching and refreshing them, activating all or some of a template's tasks, and browsing tasks
 * by tab, tag and status filter. Supervisor signs in and waits for the given home text,
 * OpenActivePlan then opens the first active plan, and Filter taps a filter and returns the
 * screen. Some tests seed the Store before signing in, through s.Activate or Store calls, so the
 * app loads that state.
 */
using System.Linq;
using Xunit;

namespace zenvevan.Tests
{
    public class PlanTemplateTests
    {
        /// <summary>
        /// First, not Single, returns the earliest match for a repeated title instead of throwing.
        /// </summary>
        static Server.TaskItem Task(Session s, string title) => s.Store.Tasks.First(t => t.Title == title);

        /// <summary>
        /// When the home list is expected to differ, pass other text, for example "List: (empty)"
        /// once every template is active.
        /// </summary>
        static string Supervisor(Session s, string home = "Fire drill")
        {
            s.SignIn(Session.Supervisor, "super123");
            return s.WaitFor(home);
        }

        static string OpenActivePlan(Session s)
        {
            Supervisor(s);
            s.Tap("Planes activos");
            s.WaitFor("Activado por");
            // Taps the first [>] on the list, so with several active plans it opens the first one.
            s.Tap("[>]");
            // Waits for the plan page's task count text, for example "2 tareas".
            return s.WaitFor("tareas");
        }

        static string Filter(Session s, string name)
        {
            s.Tap(name);
            // Returns the screen text right after the tap.
            return s.Screen;
        }

        [Fact]
        public void J8_HomeListsThePlanTemplatesSearchesAndRefreshes()
        {
            using var s = new Session();
            var screen = Supervisor(s);
            // A template card reads name | Activar | description.
            Assert.Contains("Opening routine | Activar | Open the building for the day", screen);

            s.Tap("[image search.png]");
            // Search ignores case: "FIRE" finds Fire drill.
            screen = s.Type("Search (Buscar)", "FIRE");
            Assert.Contains("Fire drill", screen);
            Assert.DoesNotContain("Opening routine", screen);

            // Activating template 22 (Fire drill) in the Store takes it off the home list at the
            // next refresh, leaving Opening routine.
            s.Activate(22);
            screen = s.Do($"refresh {s.N("List:")}");
            Assert.Contains("Opening routine", screen);
            Assert.DoesNotContain("Fire drill", screen);
        }

        [Fact]
        public void J9_TickedTasksActivateThePlanWithJustThose()
        {
            using var s = new Session();
            Supervisor(s);
            s.Do($"tap {s.After("Opening routine", "[>]")}");
            s.WaitFor("[Manual tasks]");
            s.Tap("[Manual tasks]");
            s.WaitFor("Clean lobby");
            // The row whose text includes 00:30:00 is ticked; the asserts below show it is Clean
            // lobby.
            s.Do($"tap {s.After("00:30:00", "check box")}");
            s.Tap("Switch off");
            s.Tap("[ACTIVAR]");
            s.WaitFor("Plan activado correctamente");
            s.Tap("[CERRAR]");

            var screen = s.WaitFor("Fire drill");
            Assert.DoesNotContain("Opening routine", screen);
            // The activated plan has status 1, and among its tasks only the ticked Clean lobby
            // reaches status 2.
            var plan = s.Store.APlans.Single(a => a.PlanId == 21 && a.Status == 1);
            var active = s.Store.Tasks.Where(t => t.APlanId == plan.Id && t.Status == 2).Select(t => t.Title);
            Assert.Equal(new[] { "Clean lobby" }, active);
            s.Tap("Planes activos");
            // The activated template leaves the home list and shows among the active plans.
            Assert.Contains("Opening routine", s.WaitFor("Activado por"));
        }

        [Fact]
        public void TheCardSwitchAsksFirstAndActivatesTheWholePlan()
        {
            using var s = new Session();
            Supervisor(s);
            s.Do($"tap {s.After("Fire drill", "Switch off")}");
            // Cancelling the confirmation leaves the card as it was and creates no activated plan.
            s.Tap("[CANCELAR]");
            Assert.Contains("Fire drill | Activar | Evacuation practice", s.Screen);
            Assert.Empty(s.Store.APlans);

            s.Do($"tap {s.After("Fire drill", "Switch off")}");
            s.Tap("[ACTIVAR]");
            s.WaitFor("Plan activado correctamente");
            Assert.DoesNotContain("Fire drill", s.Tap("[CERRAR]"));
            // After a card activation, Sound the alarm holds status 2, the value an activated task
            // gets, while Count staff holds 1.
            Assert.Equal(2, Task(s, "Sound the alarm").Status);
            Assert.Equal(1, Task(s, "Count staff").Status);
        }

        [Fact]
        public void J10_BrowsingATemplateShowsItsTasksByTabAndTagAndEachTasksDetails()
        {
            using var s = new Session();
            Supervisor(s);
            s.Do($"tap {s.After("Opening routine", "[>]")}");
            var screen = s.WaitFor("Unlock doors");
            // Only the first tab's tasks show; Clean lobby is on the Manual tasks tab.
            Assert.Contains("Check alarms | Check the alarm panel | 1", screen);
            Assert.DoesNotContain("Clean lobby", screen);

            // The maintenance tag keeps only tagged tasks, tapping the description opens a popup,
            // and tapping the tag again clears the filter.
            screen = s.Tap("maintenance");
            Assert.DoesNotContain("Unlock doors", screen);
            Assert.Contains("Check alarms", screen);
            Assert.Contains("--- popup ---", s.Tap("Open the building"));
            s.Tap("[CERRAR]");
            Assert.Contains("Unlock doors", s.Tap("maintenance"));

            s.Tap("Unlock doors");
            screen = s.WaitFor("Map:");
            Assert.Contains("Unlock the main and side doors", screen);
            // A task's location is shown as name (latitude,longitude).
            Assert.Contains("Main entrance (40.4168,-3.7038)", screen);
            s.Tap("Usuarios");
            Assert.Contains("Luis Lopez", s.WaitFor("Luis Lopez"));
            // Two backs leave the users page and then the task page, returning to the template.
            s.Do("back");
            s.Do("back");

            s.WaitFor("[Manual tasks]");
            s.Tap("[Manual tasks]");
            s.WaitFor("Water plants");
            s.Tap("Water plants");
            // A weekly repeat is shown as day abbreviations with the time.
            Assert.Contains("Lu, Mi, Vi a las 08:00", s.WaitFor("Water the plants on each floor"));
            s.Do("back");
            s.WaitFor("[Manual tasks]");
            s.Tap("[Manual tasks]");
            s.WaitFor("Clean lobby");
            s.Tap("Clean lobby");
            // The task's attached document is listed on its detail page.
            Assert.Contains("lobby-checklist.pdf", s.WaitFor("Sweep and mop the lobby"));
        }

        [Fact]
        public void J11_MenuPlansListsTheActivePlansSearchesAndRefreshes()
        {
            using var s = new Session();
            s.Activate(21, 22);
            // With both templates active, the home list is empty, so the wait is for that text
            // instead of a template name.
            Supervisor(s, "List: (empty)");
            s.Do("menu");
            s.Tap("Planes");
            var screen = s.WaitFor("Activado por");
            Assert.Contains("Opening routine", screen);
            Assert.Contains("Fire drill", screen);

            s.Tap("[image search.png]");
            screen = s.Type("Search (Buscar)", "open");
            Assert.DoesNotContain("Fire drill", screen);

            // Closing Opening routine on the server drops it from the list at the next refresh.
            lock (s.Store) s.Store.ClosePlan(s.Store.APlans.Single(a => a.PlanId == 21), s.Store.User(1), null);
            screen = s.Do($"refresh {s.N("List:")}");
            Assert.Contains("Fire drill", screen);
            Assert.DoesNotContain("Opening routine", screen);
        }

        [Fact]
        public void J12_AnActivePlanShowsItsActiveAndInactiveTasksByTagAndOpensATask()
        {
            using var s = new Session();
            s.Activate(21);
            var screen = OpenActivePlan(s);
            // Opening routine activates two tasks by itself, Unlock doors and Check alarms; Clean
            // lobby stays inactive.
            Assert.Contains("2 tareas", screen);
            Assert.Contains("Unlock doors", screen);
            Assert.Contains("Check alarms", screen);
            Assert.DoesNotContain("Clean lobby", screen);

            screen = s.Tap("maintenance");
            Assert.DoesNotContain("Unlock doors", screen);

            s.Tap("[Inactive tasks]");
            screen = s.WaitFor("Clean lobby");
            Assert.DoesNotContain("Check alarms", screen);
            // Inactive tasks carry no status label such as Sin iniciar.
            Assert.DoesNotContain("Sin iniciar", screen);

            s.Tap("[Active tasks]");
            s.WaitFor("Sin iniciar");
            s.Tap("Unlock doors");
            // An active task's page offers Chat.
            Assert.Contains("Chat", s.WaitFor("Unlock the main and side doors"));
        }

        [Fact]
        public void TheStatusFiltersListOnlyActivatedTasksInThatState()
        {
            using var s = new Session();
            lock (s.Store)
            {
                // Seeds one task in each state: Clean lobby activated by hand and not started,
                // Unlock doors started, and Check alarms completed; Water plants is never
                // activated.
                s.Store.ActivatePlan(s.Store.Plan(21), s.Store.User(1), null);
                s.Store.Start(Task(s, "Unlock doors"), s.Store.User(2));
                s.Store.Complete(Task(s, "Check alarms"), s.Store.User(3));
                s.Store.ManualActivate(Task(s, "Clean lobby"), s.Store.User(1));
            }
            OpenActivePlan(s);

            var screen = Filter(s, "Sin iniciar");
            Assert.Contains("Clean lobby", screen);
            Assert.DoesNotContain("Water plants", screen);
            Assert.DoesNotContain("Unlock doors", screen);

            screen = Filter(s, "En progreso");
            Assert.Contains("Unlock doors", screen);
            Assert.DoesNotContain("Clean lobby", screen);
            Assert.DoesNotContain("Unlock doors", Filter(s, "Sin iniciar"));
            Filter(s, "En progreso");

            screen = Filter(s, "Terminada");
            Assert.Contains("Check alarms", screen);
            Assert.DoesNotContain("Unlock doors", screen);

            // Tapping Terminada a second time clears the filter, listing every activated task
            // (Unlock doors, Clean lobby) but still not the inactive Water plants.
            screen = Filter(s, "Terminada");
            Assert.Contains("Unlock doors", screen);
            Assert.Contains("Clean lobby", screen);
            Assert.DoesNotContain("Water plants", screen);
        }
    }
}
