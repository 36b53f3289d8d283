/*
 * Drives the whole app through App and checks what downloads, caching and settings leave on disk,
 * in PlayerPrefs, in the printed output and on screen. Each test builds a fresh App with its own
 * data folder and copy of the server content, mostly through Menu, then taps controls by name with
 * Do and moves game time on with Wait or RunUntil. Calling Start again inside a test restarts the
 * app on the same data folder with its statics reset, so only what the app stored survives;
 * between starts, tests change the server's files. A preload button's state is read from its
 * sprite: DownloadIcon, CancelIcon while running, TrashIcon once cached.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>Downloads, cache and settings: pre-download, the settings screen, cache cleanup, connectivity, analytics and push.</summary>
    public class CacheTests
    {
        /// <summary>
        /// The account GUID that App passes as AccountGUID; the server content is kept under
        /// api/{Guid} and {Guid}, and the analytics lines print it.
        /// </summary>
        const string Guid = "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f";

        #region Jobs

        [Fact]
        public void PreloadFillsTheProgressShowsTheContentCachedAndDeletesItOnYes()
        {
            using (App app = Menu())
            {
                Open(app, "ObjectTile[2]");
                // Slows the server so that the progress fill can be seen between empty and full.
                app.Server.BytesPerSecond = 20000;
                app.Do("tap VRImageTilePreloadButton");
                app.RunUntil(() => Fill(app) > 0f);
                string screen = app.Show();
                Assert.Contains("VRImageTilePreloadButton [button] image=CancelIcon", screen);
                // The pattern needs a fill printed as 0.x with a non-zero second decimal, e.g.
                // "fill=0.37" matches while "fill=0.00" and "fill=1" do not, so the download is
                // seen partway through.
                Assert.Matches(@"VRImageTilePreloadProgress fill=0\.[0-9][1-9]", screen);

                app.RunUntil(() => Icon(app, "VRImageTilePreloadButton") != "CancelIcon");
                Assert.Contains("VRImageTilePreloadButton [button] image=TrashIcon", app.Show());
                // Object tile 2's content is saved under Data/13, and the pre-downloaded image as
                // 104_L.jpg.
                Assert.True(File.Exists(Path.Combine(app.Data, "13", "104_L.jpg")));

                app.Do("tap VRImageTilePreloadButton");
                Assert.Contains("Do you want to delete this download?", app.Show());
                app.Do("tap Yes");
                Assert.False(File.Exists(Path.Combine(app.Data, "13", "104_L.jpg")));
                Assert.Contains("VRImageTilePreloadButton [button] image=DownloadIcon", app.Show());
            }
        }

        [Fact]
        public void ARunningDownloadShowsAgainInTheReopenedListAndCancelsOnYes()
        {
            using (App app = Menu())
            {
                Open(app, "ObjectTile[2]");
                // At 100 bytes per second the video download is still running after leaving the
                // screen and opening it again.
                app.Server.BytesPerSecond = 100;
                app.Do("tap VRVideoTilePreloadButton[1]");
                // The video is in, the 3D sound and the subtitles are coming
                app.RunUntil(() => File.Exists(Path.Combine(app.Data, "13", "103_1080p_L.mp4")), 300);

                app.Do("tap VRImageBackButton");
                // Each screen change in these tests is followed by a wait so that its transition
                // can finish before the next tap.
                app.Wait(1.5f);
                Open(app, "ObjectTile[2]");
                Assert.Contains("VRVideoTilePreloadButton[1] [button] image=CancelIcon", app.Show());

                app.Do("tap VRVideoTilePreloadButton[1]");
                Assert.Contains("Do you want to cancel this download?", app.Show());
                // Answering No must leave the download running; only the second tap, answered Yes,
                // cancels it.
                app.Do("tap No");
                app.Do("tap VRVideoTilePreloadButton[1]");
                app.Do("tap Yes");
                Assert.Contains("VRVideoTilePreloadButton[1] [button] image=DownloadIcon", app.Show());
                // Cancelling clears the partial files from the temporary cache path, and may take
                // up to 200 seconds of game time.
                app.RunUntil(() => !Directory.GetFiles(Application.temporaryCachePath, "103*").Any(), 200);
                // Of video 103, only its thumbnail 103.jpg may stay in the object's folder.
                Assert.Empty(Directory.GetFiles(Path.Combine(app.Data, "13"), "103*").Select(Path.GetFileName).Where(file => file != "103.jpg"));
            }
        }

        [Fact]
        public void SettingsAreStoredAndRestoredOnTheNextStart()
        {
            using (App app = Menu())
            {
                OpenSettings(app);
                foreach (string command in new[] { "tap WifiOnlyToggle", "tap ThreeDSoundToggle", "tap SubtitlesToggle", "tap VRMenuAlwaysOnToggle",
                    "tap VideoQuality_1080p", "type CardboardScalingDropdown ZEISS VR ONE", "tap VROneDistortionToggle", "tap HeadtrackerVROne" })
                    app.Do(command);

                // Restarts the app on the same data folder with its statics reset, so each value
                // checked below must have been stored and read back.
                app.Start();
                OpenSettings(app);
                string screen = app.Show();
                foreach (string expected in new[] { "WifiOnlyToggle [toggle on]", "ThreeDSoundToggle [toggle off]", "SubtitlesToggle [toggle off]",
                    "VRMenuAlwaysOnToggle [toggle on]", "VideoQuality_960p [toggle off]", "VideoQuality_1080p [toggle on]", "VideoQuality_1440p [toggle off]",
                    "CardboardScalingDropdown [dropdown \"ZEISS VR ONE\"", "VROneDistortionToggle [toggle on]" })
                    Assert.Contains(expected, screen);
                // Checks the runtime values as well as the screen, since a toggle could show the
                // stored state without the setting taking effect.
                Assert.True(Settings.WiFiOnly && !Settings.UseThreeDSound && !Settings.UseSubtitles && Manager<Settings>.Instance.VRMenuButtonsAlwaysOn);
                Assert.Equal(TargetVideoResolutionSuffix._1080p, Manager<Settings>.Instance.VideoQualitySuffix);
                Assert.Equal(CardboardScaler.CBScalingPreset.VROne, CardboardScaler.ScalingPreset);
                Assert.True(CardboardScaler.VROneDistortion);
                Assert.Equal(CameraSwitcher.Headtracker.VROne, CameraSwitcher.CurrentHeadTracker);
            }
        }

        [Fact]
        public void ClearCacheKeepsThePreferencesAndRefreshDownloadsTheDocumentsAgain()
        {
            using (App app = Menu())
            {
                OpenSettings(app);
                app.Do("tap ClearCacheButton");
                Assert.Contains("Are you sure you want to delete all downloaded files?", app.Show());
                app.Do("tap Yes");

                // Clearing the cache empties the data folder's own files and the object folders'
                // files, while the PlayerPrefs file keeps DoneTutorial.
                Assert.Empty(Directory.GetFiles(app.Data));
                Assert.Empty(Directory.GetFiles(Path.Combine(app.Data, "12")));
                Assert.Contains("DoneTutorial", File.ReadAllText(PlayerPrefs.FilePath));

                app.Wait(1f);
                app.Do("tap RefreshButton");
                // Refresh must fetch the three documents again before the object list can be
                // filled.
                app.RunUntil(() => new[] { "vrimages.xml", "ContactDetails.xml", "AppDetails.xml" }.All(f => File.Exists(Path.Combine(app.Data, f))));
                app.Do("tap SettingsMenuButton");
                app.Wait(1f);
                app.Do("tap NavObjectsButton");
                app.Wait(1.5f);
                Assert.Contains("Villa Zonneveld", app.Show());
            }
        }

        [Fact]
        public void WithWiFiOnlyOnMobileDataOrWithTheServerStoppedTheAppUsesTheCache()
        {
            using (App app = Menu())
            {
                Open(app, "ObjectTile[2]");
                Preload(app, "VRImageTilePreloadButton");
                app.Do("tap VRImageBackButton");
                app.Wait(1.5f);
                OpenSettings(app);
                app.Do("tap WifiOnlyToggle");
                // The server's name is changed after caching, so the old name on screen proves
                // that the cached document was used.
                app.Edit(Path.Combine("api", Guid, "getobjectdata.xml"), "Villa Zonneveld", "Villa Morgenrood");

                int mark = app.Mark;
                // With Wi-Fi only on and the device on mobile data, the app counts itself as not
                // connected at start.
                app.Start(configure: o => o.MobileData = true);
                Assert.Contains("Connected at start: False", app.Since(mark));
                Assert.Contains("Villa Zonneveld", app.Show());

                mark = app.Mark;
                // Offline, App points the app at an address where no server listens.
                app.Start(online: false);
                Assert.Contains("Connected at start: False", app.Since(mark));
                Open(app, "ObjectTile[2]");
                string screen = app.Show();
                Assert.Contains("Villa Zonneveld", screen);
                Assert.Contains("VRImageTilePreloadButton [button] image=TrashIcon", screen);
                // Offline, the cached image keeps its trash icon, while the video that was never
                // cached cannot be downloaded and its button is disabled.
                Assert.Contains("VRVideoTilePreloadButton[1] [button, disabled] image=DownloadIcon", screen);
            }
        }

        [Fact]
        public void AnalyticsStartAndPingEveryTenSecondsWithTheAccount()
        {
            using (App app = new App().Start())
            {
                Assert.Contains("Analytics start: guid=" + Guid, app.Output.ToString());
                int mark = app.Mark;
                // With a ping every 10 seconds, 20.5 seconds allows exactly two, with half a
                // second to spare.
                app.Wait(20.5f);
                Assert.Equal(2, Regex.Matches(app.Since(mark), "Analytics ping: guid=" + Guid).Count);

                app.Do("tap CloseTutorialButton");
                Open(app, "ObjectTile[1]");
                mark = app.Mark;
                app.Do("tap VRImageTile[1]");
                // The start event is printed only after the image opens, so the test waits for it.
                app.RunUntil(() => app.Since(mark).Contains("Analytics vrImageStart"));
                Assert.Matches("Analytics vrImageStart: guid=" + Guid, app.Since(mark));
            }
        }

        [Fact]
        public void PushNotificationsStartWithTheAppsIdsAndReachItsHandler()
        {
            using (App app = new App().Start())
            {
                Assert.Contains("OneSignal initialised (app id \"zenvodex-vr-viewer\", sender id \"vr-viewer-sender\")", app.Output.ToString());
                // The notify command simulates an incoming notification and returns what the app
                // printed while handling it.
                Assert.Contains("calling PushNotificationManager.HandleNotification", app.Do("notify"));
            }
        }

        #endregion

        #region Rules

        [Fact]
        public void ChangedAndRemovedContentIsDeletedOnTheNextStartUnderTheNamesItWasSavedUnder()
        {
            using (App app = Menu())
            {
                // What the app saves: thumbnails, the pre-downloaded images and video with its 3D sound and subtitles,
                // the sounds of an image, the splash screen
                Open(app, "ObjectTile[2]");
                Preload(app, "VRVideoTilePreloadButton[1]");
                Preload(app, "VRImageTilePreloadButton");
                app.Do("tap VRImageBackButton");
                app.Wait(1.5f);
                Open(app, "ObjectTile[1]");
                Preload(app, "VRImageTilePreloadButton[2]");
                app.Do("tap VRImageTile[1]");
                app.RunUntil(() => File.Exists(Path.Combine(app.Data, "12", "sound_vrimage_101.mp3")));
                app.Wait(3f);
                app.Do("tap BackToMenuButton");
                app.Wait(1.5f);
                app.Do("tap VRImageTile[2]");
                app.RunUntil(() => File.Exists(Path.Combine(app.Data, "12", "sound_object_12.mp3")));
                // Every file below must exist before the server changes, so that each missing file
                // afterwards shows a deletion.
                string[] saved = { "12/12_object.jpg", "12/101.jpg", "12/101_L.jpg", "12/sound_object_12.mp3", "12/sound_vrimage_101.mp3", "12/102_L.jpg", "12/102_R.jpg",
                    "13/103.jpg", "13/103_1080p_L.mp4", "13/103.tbe", "13/103.srt", "13/104_L.jpg", "SplashScreen.jpg" };
                foreach (string file in saved)
                    Assert.True(File.Exists(Path.Combine(app.Data, file)), file);

                // The server's documents change: new timestamps for object 12, image 101 and video 103 with its subtitles
                // and 3D sound, image 104 is gone, and so is object 12's sound; a new splash screen
                string document = Path.Combine(app.Content, "api", Guid, "getobjectdata.xml");
                string xml = File.ReadAllText(document);
                // Group 1 keeps the matched prefix, and only the timestamp value that follows is
                // replaced; \s* allows the line break between the tags.
                xml = Regex.Replace(xml, @"(<object id=""12"">\s*<timestamp>)1718000000", "${1}1718000001");
                xml = Regex.Replace(xml, @"(<vrcontent id=""10[13]"">\s*<timestamp>)1718000000", "${1}1718000001");
                xml = Regex.Replace(xml, @"<(soundtimestamp|subtitletimestamp|tbesoundtimestamp)>1718000000<", "<$1>1718000001<");
                // Singleline lets .*? span lines, and the lazy match stops at the first closing
                // tag, so only content 104 is removed.
                xml = Regex.Replace(xml, @"<vrcontent id=""104"">.*?</vrcontent>", string.Empty, RegexOptions.Singleline);
                File.WriteAllText(document, xml);
                // Only the timestamp directly before the jpg extension in the app details is
                // raised.
                app.Edit(Path.Combine("api", Guid, "getappdetails.xml"), "<timestamp>1718000000</timestamp>\n    <extension>jpg",
                    "<timestamp>1718000001</timestamp>\n    <extension>jpg");
                // New bytes for the server's splash screen, so the comparison at the end tells the
                // new file from the old one.
                File.Copy(Path.Combine(app.Content, Guid, "menubackground.jpg"), Path.Combine(app.Content, Guid, "splashscreen.jpg"), true);

                // Stops as soon as the dataset update is printed, before the menu, to check the
                // deletions made at start.
                app.Start(until: () => app.Output.ToString().Contains("TILEDOC: Successfully updated dataset"));
                // Everything changed or removed is gone, including object 12's thumbnail and its
                // sound; image 102 was not changed, so its files stay.
                foreach (string file in saved.Where(f => !f.Contains("102_") && f != "SplashScreen.jpg"))
                    Assert.False(File.Exists(Path.Combine(app.Data, file)), file);
                Assert.True(File.Exists(Path.Combine(app.Data, "12", "102_L.jpg")) && File.Exists(Path.Combine(app.Data, "12", "102_R.jpg")));

                app.RunUntil(() => Manager<AppInitialization>.Instance == null);
                app.Wait(1f);
                // Once start-up ends, the stored splash screen holds the server's new bytes.
                Assert.Equal(File.ReadAllBytes(Path.Combine(app.Content, Guid, "splashscreen.jpg")), File.ReadAllBytes(Path.Combine(app.Data, "SplashScreen.jpg")));
            }
        }

        [Fact]
        public void ARemovedObjectLosesItsFolderOnTheNextStart()
        {
            using (App app = Menu())
            {
                Open(app, "ObjectTile[2]");
                Preload(app, "VRImageTilePreloadButton");
                string document = Path.Combine(app.Content, "api", Guid, "getobjectdata.xml");
                // Object 13 is removed from the server's document entirely.
                File.WriteAllText(document, Regex.Replace(File.ReadAllText(document), @"<object id=""13"">.*?</object>", string.Empty, RegexOptions.Singleline));

                app.Start();
                // The removed object's whole folder goes, while object 12's files stay, and the
                // object no longer shows in the list.
                Assert.False(Directory.Exists(Path.Combine(app.Data, "13")));
                Assert.True(File.Exists(Path.Combine(app.Data, "12", "12_object.jpg")));
                Assert.DoesNotContain("Harbour tour", app.Show());
            }
        }

        [Fact]
        public void ChoosingAVideoQualityCancelsRunningDownloadsAndTheTileShowsThemNotCached()
        {
            using (App app = Menu())
            {
                Open(app, "ObjectTile[2]");
                app.Server.BytesPerSecond = 100;
                app.Do("tap VRVideoTilePreloadButton[1]");
                app.Wait(0.5f);

                OpenSettings(app);
                // Switching to 960p while the 1080p video is downloading.
                app.Do("tap VideoQuality_960p");
                app.Do("tap SettingsMenuButton");
                app.Wait(1f);
                app.Do("tap NavObjectsButton");
                app.Wait(1.5f);
                Open(app, "ObjectTile[2]");
                // The file under way comes in and is thrown away
                app.RunUntil(() => Icon(app, "VRVideoTilePreloadButton[1]") != "CancelIcon", 300);
                Assert.Contains("VRVideoTilePreloadButton[1] [button] image=DownloadIcon", app.Show());
                Assert.Empty(Directory.GetFiles(Path.Combine(app.Data, "13"), "103_*"));

                app.Server.BytesPerSecond = 0;
                Preload(app, "VRVideoTilePreloadButton[1]");
                // After the throttle is set back to 0, a new preload saves the video under the
                // 960p suffix.
                Assert.True(File.Exists(Path.Combine(app.Data, "13", "103_960p_L.mp4")));
            }
        }

        [Fact]
        public void AFailedDownloadShowsTheDownloadErrorOrWithoutConnectionTheConnectionError()
        {
            using (App app = Menu())
            {
                // Removing the file from the server makes the image download fail, which shows the
                // download error.
                File.Delete(Path.Combine(app.Content, Guid, "13", "104_L.jpg"));
                Open(app, "ObjectTile[2]");
                app.Do("tap VRImageTilePreloadButton");
                app.RunUntil(() => Icon(app, "VRImageTilePreloadButton") != "CancelIcon");
                string screen = app.Show();
                Assert.Contains("Download Error", screen);
                Assert.Contains("VRImageTilePreloadButton [button] image=DownloadIcon", screen);
                app.Do("tap WindowOkButton");
                app.Wait(1f);

                // The connection is lost while the video downloads
                app.Server.BytesPerSecond = 100;
                app.Do("tap VRVideoTilePreloadButton[1]");
                app.Wait(0.5f);
                // Marking the connection as lost and stopping the server mid-download makes the
                // app report "Device not connected" instead of a download error, and disables the
                // button.
                Settings.LastConnectionSuccessful = false;
                app.Server.Stop();
                app.Server = null;
                app.RunUntil(() => Icon(app, "VRVideoTilePreloadButton[1]") != "CancelIcon");
                screen = app.Show();
                Assert.Contains("Device not connected", screen);
                Assert.DoesNotContain("Download Error", screen);
                Assert.Contains("VRVideoTilePreloadButton[1] [button, disabled] image=DownloadIcon", screen);
            }
        }

        #endregion

        #region Helpers

        /// <summary>A first start, past the tutorial, at the object tiles.</summary>
        static App Menu()
        {
            // Start runs frames until the menu is reached; closing the tutorial leaves the object
            // tiles showing.
            App app = new App().Start();
            app.Do("tap CloseTutorialButton");
            return app;
        }

        static void Open(App app, string objectTile)
        {
            app.Do("tap " + objectTile);
            // Leaves 1.5 seconds for the object screen to open before the next command.
            app.Wait(1.5f);
        }

        static void OpenSettings(App app)
        {
            app.Do("tap MenuButton");
            app.Wait(1f);
            app.Do("tap NavSettingsButton");
            app.Wait(1.5f);
        }

        static void Preload(App app, string button)
        {
            app.Do("tap " + button);
            // A preload counts as done only when the button shows the trash icon, i.e. the content
            // is cached.
            app.RunUntil(() => Icon(app, button) == "TrashIcon");
        }

        static string Icon(App app, string button)
        {
            // Reads the button's current icon from the name of its Image sprite.
            return PlayerConsole.Find(button).GetComponent<Image>().sprite.name;
        }

        static float Fill(App app)
        {
            // The image preload progress as the Image fill, which the stub clamps to the range 0
            // to 1.
            return PlayerConsole.Find("VRImageTilePreloadProgress").GetComponent<Image>().fillAmount;
        }

        #endregion
    }
}
