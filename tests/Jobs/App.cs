using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Jobs
{
    /// <summary>
    /// The app as the player runs it: the player's scene, the content server on a loopback address of the tests' own
    /// (with a copy of the sample content that a test may change), frames on a fixed time step, and the player's commands.
    /// Everything the app prints (Debug.Log, OpenURL, analytics) is kept in Output.
    /// </summary>
    public sealed class App : IDisposable
    {
        /// <summary>
        /// Tests run one at a time, as the assembly attribute sets: the console, the engine and the
        /// static fields belong to the whole process. The environment variable overrides the
        /// server's loopback address.
        /// </summary>
        public static readonly string Address = Environment.GetEnvironmentVariable("TEST_SERVER_ADDRESS") ?? "127.0.0.30";
        /// <summary>
        /// Start never runs a server here, so the app's requests to it fail.
        /// </summary>
        public const string OfflineAddress = "127.0.0.31";
        /// <summary>
        /// Each frame advances game time by 50 ms.
        /// </summary>
        public const float Step = 1f / 20f;
        public const float Speed = 2f;

        public readonly string Data;
        public readonly string Content;
        public readonly StringWriter Output = new StringWriter();
        public ContentServer.Server Server;
        public PlayerOptions Options;
        PlayerConsole console;
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        float startTime;
        /// <summary>
        /// Console.Out as it was before the app's output was redirected; Dispose puts it back.
        /// </summary>
        readonly TextWriter console0 = Console.Out;

        public App()
        {
            // A fresh data folder for each App, with the content copy beside it under the suffix
            // -content.
            Data = Path.Combine(Path.GetTempPath(), "vr-viewer-test-" + Guid.NewGuid().ToString("N"));
            Content = Data + "-content";
            Copy(Path.Combine(AppContext.BaseDirectory, "content"), Content);
            Console.SetOut(Output);
        }

        /// <summary>Builds the scene and runs frames until the app reached its menu (or the given condition).</summary>
        public App Start(bool online = true, Action<PlayerOptions> configure = null, Func<bool> until = null)
        {
            // The engine and the static fields are reset before the scene is built, so a second
            // Start on the same App acts as a restart that keeps only Data and Content.
            EngineHost.Reset();
            ResetStatics();
            // The server lives across online starts, so a test's BytesPerSecond and its edits to
            // Content stay; an offline start stops it.
            if (online && Server == null)
            {
                Server = new ContentServer.Server(Address, Content);
                Server.Start();
            }
            if (!online && Server != null)
            {
                Server.Stop();
                Server = null;
            }
            string address = online ? Address : OfflineAddress;
            // AccountGUID is the id the content folders are named after, as
            // api/<id>/getobjectdata.xml.
            Options = new PlayerOptions
            {
                DataFolder = Data,
                BaseURL = "http://" + address + "/",
                WebRequestURL = "http://" + address + ContentServer.Server.ApiPath + "?request=",
                AccountGUID = "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f",
                SplashTime = 0.5f
            };
            // Runs after the defaults, so a test can change any of them, such as MobileData.
            configure?.Invoke(Options);
            SceneBuilder.Build(Options);
            console = new PlayerConsole(Output);
            // Game time and real time are counted from here together, which is what Frame paces
            // against.
            startTime = Time.time;
            clock.Restart();
            // By default the app is up once Master exists and AppInitialization is gone, within 60
            // seconds of game time.
            RunUntil(until ?? (() => Master.Instance != null && Manager<AppInitialization>.Instance == null), 60);
            return this;
        }

        /// <summary>Runs frames until the condition holds; fails after the given game time.</summary>
        public void RunUntil(Func<bool> condition, float seconds = 30)
        {
            // The limit is in game time: 30 game seconds take at least 15 real seconds at Speed 2.
            float end = Time.time + seconds;
            while (!condition())
            {
                // On a time-out the message carries the last 6000 characters the app printed.
                Assert.True(Time.time < end, "timed out; the app printed:\n" + Tail());
                Frame();
            }
        }

        public void Wait(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
                Frame();
        }

        void Frame()
        {
            // Game time runs at most Speed times as fast as real time, which leaves the loopback server time to answer
            // within the app's own time-outs
            double ahead = (Time.time - startTime) / Speed - clock.Elapsed.TotalSeconds;
            if (ahead > 0)
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            EngineHost.Frame(Step);
            console.Step();
        }

        /// <summary>Runs a player command to its end and returns what it printed.</summary>
        public string Do(string command)
        {
            // Marking the output first keeps earlier lines out of the result; frames then run
            // until the command is no longer busy.
            int start = Output.GetStringBuilder().Length;
            console.Execute(command);
            while (console.Busy)
                Frame();
            return Output.GetStringBuilder().ToString(start, Output.GetStringBuilder().Length - start);
        }

        public string Show()
        {
            return Do("show");
        }

        /// <summary>Changes a file of the server's content (a path inside Content).</summary>
        public void Edit(string file, string from, string to)
        {
            string path = Path.Combine(Content, file);
            string text = File.ReadAllText(path);
            // Fails the test when from is absent, where Replace would silently change nothing.
            Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }

        /// <summary>What the app printed since the given mark (a length of Output).</summary>
        public string Since(int mark)
        {
            return Output.GetStringBuilder().ToString(mark, Output.GetStringBuilder().Length - mark);
        }

        public int Mark
        {
            get { return Output.GetStringBuilder().Length; }
        }

        string Tail()
        {
            string all = Output.ToString();
            return all.Length > 6000 ? all.Substring(all.Length - 6000) : all;
        }

        /// <summary>
        /// Static, so the values come from the first Start in the test process and stay for every
        /// later App.
        /// </summary>
        static Dictionary<FieldInfo, (object value, object[] items)> firstValues;

        /// <summary>Each start of the app is a new process: the app's and the plugins' static fields, and the contents of their
        /// static collections, get back what they held before the first start.</summary>
        static void ResetStatics()
        {
            // Types with open generic parameters have no static values to read, and constants
            // cannot be set, so both are left out. Collection contents are copied into an array,
            // so later changes to the collection do not reach the snapshot.
            if (firstValues == null)
                firstValues = typeof(Master).Assembly.GetTypes().Concat(typeof(MediaPlayerCtrl).Assembly.GetTypes())
                    .Where(type => !type.ContainsGenericParameters)
                    .SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(field => !field.IsLiteral)
                    .ToDictionary(field => field, field => (field.GetValue(null), (field.GetValue(null) as System.Collections.IEnumerable)?.Cast<object>().ToArray()));

            foreach (KeyValuePair<FieldInfo, (object value, object[] items)> first in firstValues)
            {
                // Read-only fields keep their object; only its contents are restored below.
                if (!first.Key.IsInitOnly)
                    first.Key.SetValue(null, first.Value.value);
                // Arrays are checked first: they are ILists too, but Add throws on them. A null
                // value matches none of the cases.
                if (first.Value.value is Array array)
                    first.Value.items.CopyTo(array, 0);
                else if (first.Value.value is System.Collections.IList list)
                {
                    list.Clear();
                    foreach (object item in first.Value.items)
                        list.Add(item);
                }
                else if (first.Value.value is System.Collections.IDictionary dictionary)
                {
                    dictionary.Clear();
                    foreach (System.Collections.DictionaryEntry item in first.Value.items)
                        dictionary.Add(item.Key, item.Value);
                }
            }
        }

        static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Keeps the subfolder layout; empty folders are not copied.
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Server?.Stop();
            // Later tests print to the real console again until their own App redirects it.
            Console.SetOut(console0);
            foreach (string folder in new[] { Data, Content })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }
    }
}
