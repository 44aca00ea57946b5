// What ./start does, for one test: the server replacement in this process on 127.0.0.1 (a free
// port, fresh seeded data) and a Phone against it with a fresh data folder.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using zenvevan.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zenvevan.Tests
{
    public sealed class Session : IDisposable
    {
        public const string Supervisor = "supervisor@zenvevan.local", User1 = "user1@zenvevan.local", User2 = "user2@zenvevan.local";
        public readonly WebApplication Server;
        public readonly string Api, Data;
        public Phone.Phone Phone { get; private set; }
        public Store Store => Server.Services.GetRequiredService<Store>();

        public Session()
        {
            Server = zenvevan.Server.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            Server.StartAsync().Wait();
            Api = Server.Urls.First();
            Data = Path.Combine(Path.GetTempPath(), "zenvevan-test-" + Guid.NewGuid().ToString("N"));
            Phone = global::Phone.Phone.Start("--api", Api, "--data", Data);
        }

        /// <summary>Quits the phone and starts it again on the same data, as a second start does
        /// (more Phone options, e.g. "--action", "notification" for a start from a tapped push).</summary>
        public void Restart(params string[] options)
        {
            Phone.Stop();
            Phone = global::Phone.Phone.Start(new[] { "--api", Api, "--data", Data }.Concat(options).ToArray());
        }

        public string Screen => Phone.Screen;

        /// <summary>The number the screen gives the first element whose line holds the text.</summary>
        public int N(string text, string screen = null)
        {
            foreach (var line in (screen ?? Phone.Screen).Split('\n'))
            {
                var m = Regex.Match(line, @"^\s*(\d+)\. (.*)$");
                if (m.Success && m.Groups[2].Value.Contains(text)) return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException($"'{text}' is not on the screen:\n{screen ?? Phone.Screen}");
        }

        /// <summary>The number of the first element holding text, on or after the line holding anchor.</summary>
        public int After(string anchor, string text)
        {
            bool seen = false;
            foreach (var line in Phone.Screen.Split('\n'))
            {
                seen |= line.Contains(anchor);
                var m = Regex.Match(line, @"^\s*(\d+)\. (.*)$");
                if (seen && m.Success && m.Groups[2].Value.Contains(text)) return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException($"'{text}' after '{anchor}' is not on the screen:\n{Phone.Screen}");
        }

        /// <summary>The supervisor activates the plan templates, on the server.</summary>
        public void Activate(params int[] plans)
        {
            lock (Store)
                foreach (var id in plans)
                    Store.ActivatePlan(Store.Plan(id), Store.User(1), null);
        }

        public string Do(string command) => Phone.Do(command);
        public string Tap(string text) => Do($"tap {N(text)}");
        public string Type(string field, string value) => Do($"type {N(field)} {value}");
        public string WaitFor(string text, double seconds = 30) => Phone.WaitFor(text, seconds);

        public string SignIn(string email, string password)
        {
            WaitFor("Entry (E-mail)");
            Type("Entry (E-mail)", email);
            Type("Entry (Password)", password);
            return Tap("[LOG IN]");
        }

        public void Dispose()
        {
            Phone?.Stop();
            Server.StopAsync().Wait();
            Server.DisposeAsync().AsTask().Wait();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
