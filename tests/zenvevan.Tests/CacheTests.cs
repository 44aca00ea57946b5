/*
 * Tests of the app's local cache. One drives the app offline and expects it to show the template
 * list it loaded last. The other uses ZenveVanDatabase directly on a new file under the temp
 * folder to check that each saved response and the user token are keyed, and that the latest save
 * for a key replaces the older one.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using zenvevan.Data;
using zenvevan.Models;

namespace zenvevan.Tests
{
    public class CacheTests
    {
        [Fact]
        public void OfflineTheHomePageShowsTheTemplatesItLoadedLast()
        {
            using var s = new Session();
            s.SignIn(Session.Supervisor, "super123");
            s.WaitFor("Fire drill");
            // Template 22 is renamed on the server only: offline the refresh still lists the old
            // name, and online it shows the new one.
            lock (s.Store) s.Store.Plan(22).Name = "Evacuation drill";

            s.Do("offline");
            var screen = s.Do($"refresh {s.N("List:")}");
            Assert.Contains("Fire drill", screen);

            s.Do("online");
            screen = s.Do($"refresh {s.N("List:")}");
            Assert.Contains("Evacuation drill", screen);
        }

        [Fact]
        public async Task EachKeyKeepsOneRowThatTheLastSaveReplaces()
        {
            // A new GUID-named file on each run means the database starts with no rows.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db3");
            var db = new ZenveVanDatabase(path);

            Assert.Null(await db.GetResponseByIdTaskIdPlanAsync(7, 3, TypeResponse.Task));
            // Save takes the plan id before the task id while Get takes the task id first, so both
            // address task 7 of plan 3; the second save replaces "first", and task 8 is a separate
            // key.
            await db.SaveJsonResponsesTaskByPlanAsync("first", 3, 7, TypeResponse.Task);
            await db.SaveJsonResponsesTaskByPlanAsync("second", 3, 7, TypeResponse.Task);
            await db.SaveJsonResponsesTaskByPlanAsync("other task", 3, 8, TypeResponse.Task);
            Assert.Equal("second", (await db.GetResponseByIdTaskIdPlanAsync(7, 3, TypeResponse.Task)).JsonResponse);
            // The response type is part of the key: the same task and plan under another type give
            // null.
            Assert.Null(await db.GetResponseByIdTaskIdPlanAsync(7, 3, TypeResponse.GetTaskActivePlan));

            await db.SaveJsonTokenUserAsync("{token of 1}", 1);
            await db.SaveJsonTokenUserAsync("{token of 2}", 2);
            // After tokens are saved for users 1 and 2, the one returned is user 2's.
            Assert.Equal(2, (await db.GetTokenUserAsync()).IdUser);
            await db.DeleteTokenUser();
            Assert.False(await db.ExistTokenAsync());
        }
    }
}
