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
            var screen = s.WaitFor("Opening routine");
            Assert.Contains("Fire drill", screen);
        }
    }
}
