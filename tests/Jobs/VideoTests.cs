/*
 * Tests VR video end to end: stereo and mono eye textures, subtitles, 3D sound kept on the video's
 * clock, magnet and on-screen controls, auto-proceed, playback errors and video splash screens,
 * plus direct checks of Subtitle parsing and lookup. Each test gets its App from NewApp, which
 * stores it in current so Dispose can unload the VideoManager and dispose the App afterwards.
 * Media and document paths are built from the Guid constant under app.Content, and tests rewrite
 * or corrupt those files before Start. The helpers Play, Position and SplashPlaying drive taps and
 * read state from the screen text or the managers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>VR videos with subtitles and 3D sound, their controls, and the video splash screens.</summary>
    public class VideoTests : IDisposable
    {
        /// <summary>
        /// Folder segment under app.Content that holds the served media and the api documents these
        /// tests use.
        /// </summary>
        const string Guid = "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f";

        /// <summary>
        /// NewApp overwrites this, so only the most recently created App is disposed.
        /// </summary>
        App current;

        App NewApp()
        {
            return current = new App();
        }

        /// <summary>
        /// xUnit makes a new class instance for each test and calls this afterwards: the
        /// VideoManager is unloaded when one exists, then the App is disposed.
        /// </summary>
        public void Dispose()
        {
            if (Manager<VideoManager>.Instance != null)
                Manager<VideoManager>.Instance.Unload();
            current?.Dispose();
        }

        /// <summary>
        /// Path of a served file in content folder 13; for example, Media(app, "103.srt") gives
        /// app.Content/&lt;Guid&gt;/13/103.srt.
        /// </summary>
        static string Media(App app, string file)
        {
            return Path.Combine(app.Content, Guid, "13", file);
        }

        /// <summary>
        /// Served tile document listing the objects and their vrcontent entries; tests rewrite it
        /// to change autoproceed or to add objects.
        /// </summary>
        static string TileDocument(App app)
        {
            return Path.Combine(app.Content, "api", Guid, "getobjectdata.xml");
        }

        /// <summary>Opens the object's content list and taps the video; runs until it plays.</summary>
        static void Play(App app, string objectName, string video)
        {
            // The tutorial is closed only when it is on screen, so Play also works on later starts
            // where it is absent.
            if (app.Show().Contains("CloseTutorialButton"))
                app.Do("tap CloseTutorialButton");
            app.Do("tap " + objectName);
            // Gives the object's content list one second to appear before the video is tapped by
            // its description.
            app.Wait(1);
            app.Do("tap " + video);
            // Returns once the video manager is activated and the panorama manager is no longer
            // loading content.
            app.RunUntil(() => Manager<VideoManager>.Instance.Activated && !Manager<PanoramaManager>.Instance.IsLoadingContent);
        }

        /// <summary>
        /// Reads the current millisecond from the "video: N /" text; for "video: 4210 / 8000 ms" it
        /// returns 4210, and int.Parse throws when no match is found.
        /// </summary>
        static int Position(string screen)
        {
            return int.Parse(Regex.Match(screen, @"video: (\d+) /").Groups[1].Value);
        }

        #region Jobs

        [Fact]
        public void VideoTilePlaysOnTheEyesWithSubtitlesAndThreeDSoundOnTheVideosClock()
        {
            App app = NewApp().Start();
            Play(app, "Harbour tour", "Harbour by boat");

            // Quality 1440p in the settings, at most 1080p in the document
            foreach (string file in new[] { "103_1080p_L.mp4", "103.srt", "103.tbe" })
                Assert.True(File.Exists(Path.Combine(app.Data, "13", file)), file);
            string screen = app.Show();
            Assert.Contains("eyes: left 103_1080p_L.mp4, right 103_1080p_L.mp4 (content 103 \"Harbour by boat\")", screen);
            Assert.Contains("subtitle: \"Welcome aboard the harbour tour.\"", screen);
            // Video position and 3D sound position come from one screen, and their difference must
            // be 0 to 100 ms; for example, video 1530 with sound 1480 gives 50.
            Match sound = Regex.Match(screen, @"video: (\d+) / 8000 ms, playing; sound: video 0, 3D 1 at (\d+) ms");
            Assert.True(sound.Success, screen);
            Assert.InRange(int.Parse(sound.Groups[1].Value) - int.Parse(sound.Groups[2].Value), 0, 100);

            // After two more seconds the position must lie between 3000 and 5000, and the subtitle
            // must have moved on to a later line.
            app.Wait(2);
            screen = app.Show();
            Assert.InRange(Position(screen), 3000, 5000);
            Assert.Contains("subtitle: \"On the left, the old lighthouse.\"", screen);

            // Offline on the next start: all three from the cache
            app.Start(online: false);
            Play(app, "Harbour tour", "Harbour by boat");
            screen = app.Show();
            Assert.Contains("eyes: left 103_1080p_L.mp4, right 103_1080p_L.mp4", screen);
            Assert.Contains("subtitle: \"Welcome aboard the harbour tour.\"", screen);
            Assert.Contains("sound: video 0, 3D 1 at", screen);
        }

        [Fact]
        public void ControlsPauseMuteScrubAndShowInSingleScreenMode()
        {
            App app = NewApp().Start();
            Play(app, "Harbour tour", "Harbour by boat");
            // In the default two-eye mode no control panel is on screen.
            Assert.DoesNotContain("VideoControls", app.Show());

            // The magnet pauses, so the position read right away must be unchanged one second
            // later; a tap on CardboardTapButton resumes playback.
            app.Do("magnet");
            int paused = Position(app.Show());
            app.Wait(1);
            Assert.Contains("video: " + paused + " / 8000 ms, paused", app.Show());
            app.Do("tap CardboardTapButton");
            app.Wait(0.5f);
            Assert.Contains(", playing;", app.Show());

            // Cardboard off is single-screen mode: the control icons appear, and subtitles move
            // from the per-eye canvases to a centre canvas.
            app.Do("tap CardboardToggleOff");
            string screen = app.Show();
            Assert.Contains("PauseIcon image=PauseIcon", screen);
            Assert.Contains("SubtitleCenterCanvas", screen);
            Assert.DoesNotContain("SubtitleLeftEyeCanvas", screen);
            // The fill is a fraction of the 8000 ms length, parsed with the invariant culture so
            // the decimal point works in any locale; for example, fill 0.25 must meet a position
            // of 1900 to 2100.
            float fill = float.Parse(Regex.Match(screen, @"VideoProgress fill=([\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(fill * 8000 - Position(screen), -100, 100);

            app.Do("tap MuteButton");
            Assert.Contains("sound: video 0, 3D 0 at", app.Show());

            // Dragging to 0.75 seeks to 6000 of 8000 ms, and the range up to 6200 allows for time
            // played since; playback goes on after the seek.
            app.Do("drag VideoProgress 0.75");
            screen = app.Show();
            Assert.InRange(Position(screen), 6000, 6200);
            Assert.Contains("subtitle: \"Enjoy the view!\"", screen);
            Assert.Contains(", playing;", screen);

            app.Do("tap PlayPauseButton");
            app.Wait(0.1f);
            Assert.Contains("PlayIcon image=PlayIcon", app.Show());
        }

        [Fact]
        public void AtItsEndAnAutoProceedVideoLoadsTheNextContentAnotherVideoStays()
        {
            App app = NewApp().Start();
            Play(app, "Harbour tour", "Harbour by boat");
            // Waits up to 12 for auto-proceed to load content 104 after the 8000 ms video ends;
            // 104 is an image, shown by its left-eye jpg.
            app.RunUntil(() => Manager<PanoramaManager>.Instance.CurrentTile.VrContentID == 104 && !Manager<PanoramaManager>.Instance.IsLoadingContent, 12);
            app.Wait(0.1f);
            Assert.Contains("eyes: left {data}/13/104_L.jpg", app.Show());

            // On to the next video through the switch: its own setting holds, not the one before
            app.Do("tap NextPanoramaButton");
            app.RunUntil(() => Manager<VideoManager>.Instance.Activated);
            // Eight seconds cover this 6000 ms video, which has no auto-proceed and so stays at
            // its end.
            app.Wait(8);
            string screen = app.Show();
            Assert.Contains("(content 106 \"Sunset cruise\")", screen);
            Assert.Contains("video: 6000 / 6000 ms, at its end", screen);
            // Content 106 holds both eyes in one frame: each eye gets half the height through a uv
            // scale of 1,0.5, the left eye at offset 0.5 and the right at offset 0.
            Assert.Contains("106_1440p_L.mp4 (uv scale 1,0.5 offset 0,0.5), right 106_1440p_L.mp4 (uv scale 1,0.5 offset 0,0)", screen);

            // The tap button at the end plays it again
            app.Do("magnet");
            app.Wait(1.5f);
            // The magnet at the end restarts playback, so 1.5 seconds later the position is
            // between 1 and 1500 ms.
            Assert.InRange(Position(app.Show()), 1, 1500);

            // When it can no longer be played, the restart ends with the error
            app.RunUntil(() => app.Show().Contains(", at its end"), 8);
            // Overwriting the cached file makes the restart fail, and IsRestarting must be cleared
            // once the error window shows.
            File.WriteAllText(Path.Combine(app.Data, "13", "106_1440p_L.mp4"), "no movie");
            app.Do("magnet");
            app.RunUntil(() => app.Output.ToString().Contains("Video Error"));
            app.Wait(1);
            Assert.Contains("WindowHeaderText \"Error while playing video\"", app.Show());
            Assert.False(Manager<VideoManager>.Instance.IsRestarting);
        }

        [Fact]
        public void UnplayableVideoShowsTheErrorAndReturnsToTheMenu()
        {
            App app = NewApp();
            // The served 1440p file is corrupted before the first start.
            File.WriteAllText(Media(app, "106_1440p_L.mp4"), "no movie");
            app.Start();
            app.Do("tap CloseTutorialButton");
            app.Do("tap Harbour tour");
            app.Wait(1);
            app.Do("tap Sunset cruise");
            app.RunUntil(() => app.Output.ToString().Contains("Video Error"));
            app.Wait(0.5f);
            string screen = app.Show();
            Assert.Contains("WindowHeaderText \"Error while playing video\"", screen);
            // After the error the app is back in portrait on the content list, and no eye textures
            // remain on screen.
            Assert.Contains("orientation: Portrait", screen);
            Assert.Contains("VRVideoTileDescription[2] \"Sunset cruise\"", screen);
            Assert.DoesNotContain("eyes: left", screen);

            // The next video plays as it should: mono, and one tap pauses it
            app.Do("tap WindowOkButton");
            app.Wait(1);
            app.Do("tap Harbour by boat");
            app.RunUntil(() => Manager<VideoManager>.Instance.Activated);
            // A single magnet press pausing here shows that the failed video left no playback
            // state behind.
            app.Do("magnet");
            app.Wait(0.5f);
            screen = app.Show();
            Assert.Contains(", paused;", screen);
            Assert.Contains("eyes: left 103_1080p_L.mp4, right 103_1080p_L.mp4 (content 103", screen);
        }

        [Fact]
        public void PackagedVideoSplashPlaysFirstAfterTheZenvoDexMovieAndSkipEndsIt()
        {
            App app = NewApp();
            // Start returns once SplashPlaying is true, so the splash is checked while its 3000 ms
            // movie plays.
            app.Start(configure: o => o.PackagedVideoSplash = true, until: SplashPlaying);
            Assert.Contains("SplashVideo [button] [movie", app.Show());
            Assert.Contains("/ 3000 ms, PLAYING] texture=SplashScreen.mp4", app.Show());
            app.RunUntil(() => Manager<AppInitialization>.Instance == null, 10);
            Assert.Contains("TutorialOverlay", app.Show());

            // With the second splash option also on, a full-screen movie is logged first, and a
            // tap on SplashVideo stops the splash at once.
            app.Start(configure: o => { o.PackagedVideoSplash = true; o.ZenvoDexSplash = true; }, until: SplashPlaying);
            Assert.Contains("PlayFullScreenMovie: ZenvoDexVideoSplash.mp4", app.Output.ToString());
            app.Do("tap SplashVideo");
            Assert.False(SplashPlaying());
            app.RunUntil(() => Manager<AppInitialization>.Instance == null, 10);
            Assert.Contains("TutorialOverlay", app.Show());
        }

        [Fact]
        public void DownloadedMovieSplashPlaysOnTheNextStart()
        {
            App app = NewApp();
            string appDetails = Path.Combine(app.Content, "api", Guid, "getappdetails.xml");
            // Changing the splash extension in app details from jpg to mp4 and serving a copy of a
            // test video makes the first start save SplashScreen.mp4.
            File.WriteAllText(appDetails, File.ReadAllText(appDetails).Replace("<extension>jpg</extension>", "<extension>mp4</extension>"));
            File.Copy(Media(app, "103_1080p_L.mp4"), Path.Combine(app.Content, Guid, "splashscreen.mp4"), true);
            app.Start();
            app.RunUntil(() => File.Exists(Path.Combine(app.Data, "SplashScreen.mp4")));

            // Only the next start plays the saved movie; its 8000 ms matches the copied 103 video.
            app.Start(until: SplashPlaying);
            Assert.Contains("/ 8000 ms, PLAYING] texture=SplashScreen.mp4", app.Show());
        }

        static bool SplashPlaying()
        {
            // False while no SplashManager exists; otherwise it reads the field named
            // videoSplashCtrl through Inspector and checks whether it is in the PLAYING state.
            return Manager<SplashManager>.Instance != null &&
                Inspector.Get<MediaPlayerCtrl>(Manager<SplashManager>.Instance, "videoSplashCtrl").GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING;
        }

        #endregion

        #region Rules

        [Fact]
        public void AutoProceedWrapsAroundToTheFirstContentAndRestartsTheOnlyVideo()
        {
            App app = NewApp();
            string document = File.ReadAllText(TileDocument(app));
            // String.Replace turns autoproceed on for every content and appends object 15 with the
            // single mono 960p video 107 before the closing customer tag; its media is copied from
            // folder 13.
            document = document.Replace("<autoproceed>false</autoproceed>", "<autoproceed>true</autoproceed>").Replace("  </customer>",
                "    <object id=\"15\"><timestamp>1</timestamp><description>Solo ride</description>" +
                "<vrcontent id=\"107\"><timestamp>1</timestamp><stereoscopic>false</stereoscopic><extension>mp4</extension>" +
                "<maxresolution>960p</maxresolution><description>Solo video</description><autoproceed>true</autoproceed></vrcontent></object>\n  </customer>");
            File.WriteAllText(TileDocument(app), document);
            Directory.CreateDirectory(Path.Combine(app.Content, Guid, "15"));
            File.Copy(Media(app, "106_960p_L.mp4"), Path.Combine(app.Content, Guid, "15", "107_960p_L.mp4"));
            File.Copy(Media(app, "13_object.jpg"), Path.Combine(app.Content, Guid, "15", "15_object.jpg"));
            File.Copy(Media(app, "106.jpg"), Path.Combine(app.Content, Guid, "15", "107.jpg"));
            app.Start();

            Play(app, "Harbour tour", "Sunset cruise");
            // From Sunset cruise, auto-proceed wraps around to 103, the object's first content,
            // within 10.
            app.RunUntil(() => Manager<PanoramaManager>.Instance.CurrentTile.VrContentID == 103 && !Manager<PanoramaManager>.Instance.IsLoadingContent, 10);
            Assert.Contains("(content 103 \"Harbour by boat\")", app.Show());

            app.Do("tap BackToMenuButton");
            app.Wait(1);
            app.Do("tap VRImageBackButton");
            app.Wait(1);
            Play(app, "Solo ride", "Solo video");
            // When an object has only one video, its end starts a restart: the test waits for
            // IsRestarting to turn on and then off, and the position must then be 1 to 200 ms.
            app.RunUntil(() => Manager<VideoManager>.Instance.IsRestarting, 8);
            app.RunUntil(() => !Manager<VideoManager>.Instance.IsRestarting);
            string screen = app.Show();
            Assert.Contains("(content 107 \"Solo video\")", screen);
            Assert.InRange(Position(screen), 1, 200);
        }

        [Fact]
        public void SubtitlesParseWithBomAndCrlfFromTheCacheAndTheWebAndAreLookedUpByTime()
        {
            App app = NewApp().Start();
            string local = Path.Combine(app.Data, "sub.srt");
            // Written with a UTF-8 byte order mark and CRLF line ends; the second cue starts at
            // 00:01:00,500, which is 60500 ms.
            File.WriteAllText(local, "1\r\n00:00:01,000 --> 00:00:02,000\r\nFirst\r\nsecond line\r\n\r\n2\r\n00:01:00,500 --> 00:01:01,000\r\nLast\r\n\r\n",
                new UTF8Encoding(true));
            Subtitle cached = new Subtitle(null, local);
            // DownloadLocal rewrites the cached file without carriage returns.
            cached.DownloadLocal();
            Assert.True(cached.IsValid);
            Assert.DoesNotContain("\r", File.ReadAllText(local));
            // Cue bounds are inclusive: 1000 and 2000 both return the two lines joined by \n, 2001
            // gives null, and 60700 falls in the 60500 to 61000 cue; a negative time gives an
            // empty string, not null.
            Assert.Equal("First\nsecond line", cached.GetTextAtMilliseconds(1000));
            Assert.Equal("First\nsecond line", cached.GetTextAtMilliseconds(2000));
            Assert.Null(cached.GetTextAtMilliseconds(2001));
            Assert.Equal("Last", cached.GetTextAtMilliseconds(60700));
            Assert.Null(cached.GetTextAtMilliseconds(61001));
            Assert.Equal(string.Empty, cached.GetTextAtMilliseconds(-1));

            string saved = Path.Combine(app.Data, "103.srt");
            Subtitle web = new Subtitle(Settings.Instance.BaseURL + Guid + "/13/103.srt", saved);
            bool done = false;
            // DownloadWeb is a coroutine; Done wraps it so a flag is set when it finishes, and
            // RunUntil can wait on that flag.
            Master.Instance.StartCoroutine(Done(web.DownloadWeb(), () => done = true));
            app.RunUntil(() => done);
            Assert.Equal("Welcome aboard the harbour tour.", web.GetTextAtMilliseconds(500));
            Assert.Equal("Enjoy the view!", web.GetTextAtMilliseconds(7500));
            Assert.StartsWith("1\n00:00:00,500", File.ReadAllText(saved));

            // A missing server file leaves the subtitle invalid and writes nothing to disk.
            Subtitle missing = new Subtitle(Settings.Instance.BaseURL + Guid + "/13/999.srt", Path.Combine(app.Data, "999.srt"));
            done = false;
            Master.Instance.StartCoroutine(Done(missing.DownloadWeb(), () => done = true));
            app.RunUntil(() => done);
            Assert.False(missing.IsValid);
            Assert.False(File.Exists(Path.Combine(app.Data, "999.srt")));
        }

        /// <summary>
        /// Yields the routine as a nested coroutine, so done is called only after the inner routine
        /// completes.
        /// </summary>
        static System.Collections.IEnumerator Done(System.Collections.IEnumerator routine, Action done)
        {
            yield return Master.Instance.StartCoroutine(routine);
            done();
        }

        [Fact]
        public void SettingsBelowTheMaximumQualityWithoutSubtitlesOr3DSoundPlayJustThatVideo()
        {
            App app = NewApp().Start();
            app.Do("tap CloseTutorialButton");
            app.Do("tap MenuButton");
            app.Wait(1);
            app.Do("tap NavSettingsButton");
            app.Wait(2);
            // Picks 960p quality and taps both toggles, which turns off subtitles and 3D sound;
            // both are on in the first test's default settings.
            foreach (string toggle in new[] { "VideoQuality_960p", "SubtitlesToggle", "ThreeDSoundToggle" })
                app.Do("tap " + toggle);
            app.Do("tap MenuButton");
            app.Wait(1);
            app.Do("tap NavObjectsButton");
            app.Wait(2);
            Play(app, "Harbour tour", "Harbour by boat");
            app.Wait(1);

            string screen = app.Show();
            Assert.Contains("eyes: left 103_960p_L.mp4, right 103_960p_L.mp4", screen);
            Assert.DoesNotContain("subtitle:", screen);
            // With 3D sound off, the sound part shows only the video source at 1 and then the line
            // ends; \r? accepts either line ending.
            Assert.Matches(@"video: \d+ / 8000 ms, playing; sound: video 1\r?\n", screen);
            // When a setting is off, neither its subtitle file nor its 3D sound file is
            // downloaded.
            Assert.False(File.Exists(Path.Combine(app.Data, "13", "103.srt")));
            Assert.False(File.Exists(Path.Combine(app.Data, "13", "103.tbe")));
        }

        #endregion
    }
}
