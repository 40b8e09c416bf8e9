using Xunit;

namespace Tests
{
    /// <summary>Issue 6's jobs, run from the start program as a user would.</summary>
    [Collection("app")]
    public class SignInJobTests
    {
        [Fact]
        public void UsernameAndPasswordSignInShowsTheMainPageWithTheUsersName()
        {
            using var app = new AppSession();
            Assert.Contains("[Google]", app.Screen);
            Assert.Contains("[Facebook]", app.Screen);
            app.Do($"tap {app.Line("[Username/Password]")}");
            app.Do($"type {app.Line("(Username)")} alice");
            app.Do($"type {app.Line("(Password)")} alice-pass");
            app.Do($"tap {app.Line("[Sign In]")}");
            app.WaitFor("Online Things");
            app.Do($"tap {app.Line("menu")}");
            Assert.Contains("alice", app.Screen);
        }
    }
}
