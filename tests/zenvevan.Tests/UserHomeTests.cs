/*
 * Checks the user's home page: plans activated on the server appear with their tasks, can be
 * filtered by status, and keep their collapsed state when the filter changes.
 */
using System.Linq;
using Xunit;

namespace zenvevan.Tests
{
    public class UserHomeTests
    {
        [Fact]
        public void UserSeesTheActivatedPlansFiltersThemByStatusAndOpensATask()
        {
            using var s = new Session();
            s.Activate(21, 22);
            // Starting one task as user 2 gives the in-progress filter a count of 1.
            lock (s.Store) s.Store.Start(s.Store.Tasks.Single(t => t.Title == "Sound the alarm"), s.Store.User(2));
            s.SignIn(Session.User1, "user123");

            var screen = s.WaitFor("Sound the alarm");
            // Only tasks of the activated plans are listed, so a task of another plan stays off
            // the page.
            Assert.Contains("Mis tareas (2)", screen);
            Assert.Contains("Opening routine", screen);
            Assert.Contains("Unlock doors", screen);
            Assert.DoesNotContain("Clean lobby", screen);
            Assert.Contains("1 | En progreso", screen);

            // The in-progress filter keeps only the started task and hides the other plan.
            screen = s.Tap("En progreso");
            Assert.Contains("Sound the alarm", screen);
            Assert.DoesNotContain("Opening routine", screen);

            s.Tap("Sound the alarm");
            screen = s.WaitFor("[back]");
            Assert.Contains("Start the drill", screen);
        }

        [Fact]
        public void ACollapsedPlanStaysCollapsedWhenTheFilterChanges()
        {
            using var s = new Session();
            s.Activate(21);
            s.SignIn(Session.User1, "user123");
            s.WaitFor("Unlock doors");

            // Tapping a plan's title collapses it and hides its tasks.
            Assert.DoesNotContain("Unlock doors", s.Tap("Opening routine"));
            s.Tap("Por hacer");
            // The filter is tapped twice, and the plan still shows the collapsed arrow afterwards.
            var screen = s.Tap("Por hacer");
            Assert.Contains("Opening routine | [image arrow_down.png]", screen);
            Assert.DoesNotContain("Unlock doors", screen);
        }
    }
}
