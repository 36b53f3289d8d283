/*
 * Parses the command line into PlayerOptions, optionally starts the content server and points both
 * URLs at it, then runs the frame loop. A background thread queues standard-input lines. The loop
 * runs at most one queued command per frame, and only while no earlier command is still busy. Bad
 * arguments exit with 2, and a server that can't start exits with 1.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the app without Unity: starts the content server (unless --no-server), builds the scene and runs the frame
/// loop in real time. Commands are read from standard input, one a line (see PlayerConsole); when the input ends the
/// app runs one more second. Application.Quit or the quit command ends it.
/// </summary>
public static class Program
{
    /// <summary>
    /// Used only when the content folder has no api folder or that folder has no subfolders.
    /// </summary>
    const string DefaultGuid = "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f";
    const string Usage =
        "Usage: Player [--data DIR] [--server ADDRESS] [--no-server] [--guid GUID] [--boot-first] [--tablet] [--no-gyro]\n" +
        "              [--language NAME] [--packaged-video-splash] [--zenvodex-splash] [--mobile-data]\n" +
        "              [--throttle BYTES_PER_SECOND]\n" +
        "Commands on standard input: show | tap NAME | type NAME TEXT | key escape | tilt portrait|landscape |\n" +
        "              swipe left|right | look NAME | drag NAME FRACTION | magnet | notify | wait SECONDS | quit";

    public static int Main(string[] args)
    {
        // No argument changes contentFolder, so the server and the default account always read the
        // same folder.
        string contentFolder = ContentServer.Program.DefaultContentFolder;
        string address = ContentServer.Program.DefaultAddress;
        bool startServer = true;
        int bytesPerSecond = 0;
        PlayerOptions options = new PlayerOptions
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "vr-viewer-player"),
            AccountGUID = DefaultAccountGuid(contentFolder)
        };

        try
        {
            // Arguments are applied in order, so a repeated option keeps its last value; Value
            // moves i past the value it consumes.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": options.DataFolder = Path.GetFullPath(Value(args, ref i)); break;
                    case "--server": address = Value(args, ref i); break;
                    case "--no-server": startServer = false; break;
                    case "--guid": options.AccountGUID = Value(args, ref i); break;
                    case "--boot-first": options.BootToFirstContent = true; break;
                    case "--tablet": options.Tablet = true; break;
                    case "--no-gyro": options.Gyroscope = false; break;
                    // Case is ignored; an unknown name throws ArgumentException, which ends in
                    // exit code 2.
                    case "--language": options.Language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), Value(args, ref i), true); break;
                    case "--packaged-video-splash": options.PackagedVideoSplash = true; break;
                    case "--zenvodex-splash": options.ZenvoDexSplash = true; break;
                    case "--mobile-data": options.MobileData = true; break;
                    // Parsed with the invariant culture; text or too large a number throws, giving
                    // exit code 2, while the default 0 is still passed to the server.
                    case "--throttle": bytesPerSecond = int.Parse(Value(args, ref i), CultureInfo.InvariantCulture); break;
                    case "--help":
                    case "-h":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        throw new ArgumentException("Unknown argument " + args[i]);
                }
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
        {
            // Code 2 marks a usage error, apart from 1 for a server that can't start.
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine(Usage);
            return 2;
        }

        options.BaseURL = "http://" + address + "/";
        options.WebRequestURL = "http://" + address + ContentServer.Server.ApiPath + "?request=";

        ContentServer.Server server = null;
        if (startServer)
        {
            server = new ContentServer.Server(address, contentFolder) { BytesPerSecond = bytesPerSecond };
            try
            {
                server.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Can't start the content server on " + address + ":" + ContentServer.Server.Port + ": " + e.Message);
                return 1;
            }
            // A started server's own URLs replace the ones built from the address.
            options.BaseURL = server.BaseURL;
            options.WebRequestURL = server.WebRequestURL;
        }

        Console.WriteLine("Player: data {0}, BaseURL {1}, WebRequestURL {2}, account {3}{4}", options.DataFolder, options.BaseURL,
            options.WebRequestURL, options.AccountGUID, startServer ? string.Empty : " (no content server started)");

        try
        {
            Run(options);
        }
        finally
        {
            // Runs even when Run throws, so the server is stopped on every exit from the loop.
            if (server != null)
                server.Stop();
        }
        return 0;
    }

    static void Run(PlayerOptions options)
    {
        // The commands are read on their own thread and run on the frame loop's
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // Set only after the last line is queued, and the loop reads the queue first, so every
        // line runs before the one-second end begins.
        bool inputEnded = false;
        Thread reader = new Thread(() =>
        {
            try
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Enqueue(line);
            }
            catch (IOException)
            {
            }
            Volatile.Write(ref inputEnded, true);
        });
        // A background thread, so a ReadLine still blocked on open input doesn't keep the process
        // alive.
        reader.IsBackground = true;

        // The scene exists before any command can be read and run.
        SceneBuilder.Build(options);
        PlayerConsole console = new PlayerConsole(Console.Out);
        float endTime = -1f;
        reader.Start();

        EngineHost.Run(() =>
        {
            if (!console.Busy)
            {
                // Only the frame that finds the queue empty after the input ended sets endTime,
                // and only once.
                if (lines.TryDequeue(out string line))
                    console.Execute(line);
                else if (Volatile.Read(ref inputEnded) && endTime < 0f)
                    endTime = Time.time + 1f;
            }
            else
            {
                // While busy, no new line is taken; Step advances the command already running.
                console.Step();
            }

            // E.g. input ends at 3.2 s, so endTime is 4.2; the loop stops on the first frame at or
            // past 4.2 with nothing busy or queued.
            return !console.QuitRequested && (endTime < 0f || Time.time < endTime || console.Busy || !lines.IsEmpty);
        });

        // Saved once, after the loop has ended.
        PlayerPrefs.Save();
        Console.Out.Flush();
    }

    static string Value(string[] args, ref int i)
    {
        // An option given last without its value, e.g. a trailing --guid, gives "--guid needs a
        // value".
        if (i + 1 >= args.Length)
            throw new ArgumentException(args[i] + " needs a value");
        return args[++i];
    }

    /// <summary>The account of the sample content: the one customer of the content server's API folder.</summary>
    static string DefaultAccountGuid(string contentFolder)
    {
        string api = Path.Combine(contentFolder, "api");
        if (Directory.Exists(api))
        {
            // Sorting by ordinal order makes the choice the same on every platform when there are
            // several folders.
            string first = Directory.GetDirectories(api).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).FirstOrDefault();
            if (first != null)
                return first;
        }
        return DefaultGuid;
    }
}
