/*
 * Drives the app through the App harness to check the VR image views: loading each eye's texture,
 * download and offline errors, moving between images, hotspots, ambient sound, camera modes, the
 * magnet-driven button menu and the gaze-driven object browser. Open closes the tutorial and taps
 * through to one content. View then waits until the PanoramaManager has finished loading and the
 * centre loading screen is hidden, so assertions see the settled view. Analytics and OpenURL lines
 * are read from the output, often only since a Mark, and server files are edited or deleted under
 * app.Content before a start to shape what the app downloads.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>The VR image jobs: panoramas, switches, hotspots, ambient sound, camera modes, the VR button menu, the object browser.</summary>
    public class PanoramaTests
    {
        /// <summary>
        /// Object data served to the app; Edit rewrites it before a start to add hotspots or
        /// objects.
        /// </summary>
        const string ObjectData = "api/0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f/getobjectdata.xml";

        /// <summary>
        /// Shortcut to the single PanoramaManager, read after every View to check the loaded
        /// content.
        /// </summary>
        static PanoramaManager Panorama
        {
            get { return Manager<PanoramaManager>.Instance; }
        }

        /// <summary>Opens the object's list and the VR content with that description, and waits until it shows.</summary>
        static string Open(App app, string obj, string content)
        {
            // Assumes a first start: the tutorial close button is tapped without checking that it
            // is on screen.
            app.Do("tap CloseTutorialButton");
            app.Do("tap " + obj);
            app.Wait(1);
            return View(app, "tap " + content);
        }

        /// <summary>Runs the command and waits until the content it opens is loaded and the loading screen is gone.</summary>
        static string View(App app, string command)
        {
            app.Do(command);
            // The short wait lets the command start a load before RunUntil checks; otherwise the
            // not-loading condition could hold right away and return the previous view.
            app.Wait(0.2f);
            // Both conditions are needed: loading can end while the loading screen is still fading
            // out.
            app.RunUntil(() => !Panorama.IsLoadingContent && !Manager<VRLoadingScreenManager>.Instance.CenterLoadingScreen.ParentObject.activeSelf);
            return app.Show();
        }

        #region Jobs

        [Fact]
        public void ViewingAnImageDownloadsItAndShowsEachEyeTurnedToItsFocus()
        {
            using (App app = new App().Start())
            {
                app.Do("tap CloseTutorialButton");
                // Object 12, whose list holds Living room (content 101) and Garden (content 102,
                // the stereo image).
                app.Do("tap Villa Zonneveld");
                app.Wait(1);
                app.Do("tap Living room");
                app.Wait(0.2f);
                Assert.Contains("CenterLoadingDescription", app.Show());

                // A plain wait command is passed so View only waits out the load already started
                // by the tap above.
                string screen = View(app, "wait 0.1");
                Assert.Contains("orientation: LandscapeLeft", screen);
                // Content 101 is not stereo, so both eyes get the same left texture.
                Assert.Contains("eyes: left {data}/12/101_L.jpg, right {data}/12/101_L.jpg (content 101 \"Living room\")", screen);
                Assert.DoesNotContain("LoadingPanel", screen);
                Assert.Contains("vrImageStart: guid=0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f, imgid=101", app.Output.ToString());
                // The sphere is turned so the image's focus is ahead; the yaw is compared to one
                // decimal place.
                Assert.Equal(90f, Panorama.SphereParent.transform.eulerAngles.y, 1);

                // The stereo image: one texture for each eye, downloaded into the cache
                screen = View(app, "tap NextPanorama");
                // The stereo image loads a separate right texture, which must also be cached.
                Assert.Contains("eyes: left {data}/12/102_L.jpg, right {data}/12/102_R.jpg", screen);
                Assert.True(File.Exists(Path.Combine(app.Data, "12", "102_R.jpg")));
            }
        }

        [Fact]
        public void ImageThatCannotBeDownloadedShowsItsErrorWindowAndReturnsToTheMenu()
        {
            using (App app = new App().Start())
            {
                // Removing the right-eye file from the server content makes the Garden download
                // fail.
                File.Delete(Path.Combine(app.Content, "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f", "12", "102_R.jpg"));
                app.Do("tap CloseTutorialButton");
                app.Do("tap Villa Zonneveld");
                app.Wait(1);
                app.Do("tap Garden");
                app.RunUntil(() => app.Show().Contains("\"Download Error\""));
                string screen = app.Show();
                // After the error the view returns to the portrait menu with both eyes off.
                Assert.Contains("orientation: Portrait", screen);
                Assert.Contains("eyes: off", screen);

                // Offline, with the image not cached
                app.Start(online: false);
                app.Do("tap CloseTutorialButton");
                app.Do("tap Villa Zonneveld");
                app.Wait(1);
                app.Do("tap Living room");
                // Offline, with content 101 never cached in this data folder, a different error
                // appears and no tile stays current.
                app.RunUntil(() => app.Show().Contains("\"Device not connected\""));
                screen = app.Show();
                Assert.Contains("orientation: Portrait", screen);
                Assert.Null(Panorama.CurrentTile);
            }
        }

        [Fact]
        public void SwitchesMoveToTheNeighboursAndWrapAndTheBackKeysReturnToTheMenu()
        {
            using (App app = new App().Start())
            {
                Open(app, "Villa Zonneveld", "Living room");
                // Each switch logs the analytics line for the image being left, so 101 is reported
                // when moving to 102.
                Assert.Contains("content 102", View(app, "tap NextPanorama"));
                Assert.Contains("imgid=101, navigation_method=NextHotspot", app.Output.ToString());

                // Past the ends, the other end
                Assert.Contains("content 101", View(app, "tap NextPanorama"));
                // Previous from 101 wraps to 102, the last image.
                Assert.Contains("content 102", View(app, "tap PreviousPanorama"));
                Assert.Contains("imgid=101, navigation_method=PrevHotspot", app.Output.ToString());

                int mark = app.Mark;
                app.Do("tap BackToMenuButton");
                app.Wait(1);
                // The on-screen back button and the hardware back key report different navigation
                // methods.
                Assert.Contains("navigation_method=BackUIButton", app.Since(mark));
                Assert.Contains("orientation: Portrait", app.Show());

                View(app, "tap Living room");
                mark = app.Mark;
                app.Do("key escape");
                app.Wait(1);
                Assert.Contains("imgid=101, navigation_method=BackHardwareButton", app.Since(mark));
                Assert.Contains("eyes: off", app.Show());

                // Home: the object browser, its tile ahead looked at opens the first content again
                View(app, "tap Garden");
                app.Do("tap Home");
                // Home opens the object browser; the tile straight ahead is object 12, whose first
                // content 101 opens on its own after the gaze dwell.
                app.RunUntil(() => Manager<ObjectBrowser>.Instance.IsBrowserActive, 5);
                Assert.Contains("imgid=102, navigation_method=MainMenuHotspot", app.Output.ToString());
                app.RunUntil(() => Panorama.CurrentTile.VrContentID == 101 && !Panorama.IsLoadingContent, 10);

                // Gazing past the dwell time
                mark = app.Mark;
                app.Do("look NextPanorama");
                // Only gazing, with no tap, moves to 102 once the dwell time passes.
                app.RunUntil(() => Panorama.CurrentTile.VrContentID == 102, 10);
                Assert.Contains("imgid=101, navigation_method=NextHotspot", app.Since(mark));
            }
        }

        [Fact]
        public void HotspotsStandWhereTheirDataPutsThemAndActOnGazeMagnetAndTap()
        {
            using (App app = new App())
            {
                // An extra hotspot whose target 999 does not exist is inserted before hotspot 3;
                // it must be dropped and logged rather than shown.
                app.Edit(ObjectData, "<hotspot id=\"3\">",
                    "<hotspot id=\"4\"><positionx>10</positionx><positiony>0</positiony><depth>10</depth><targetid>999</targetid></hotspot><hotspot id=\"3\">");
                app.Start();
                string screen = Open(app, "Villa Zonneveld", "Living room");
                Assert.Contains("Target tile ID 999 doesn't exist. Hotspot text is empty.", app.Output.ToString());
                // Hotspot positions are given as yaw and pitch taken from the data; the dropped
                // one leaves only three.
                Assert.Contains("Hotspot(Clone)[1] [gaze target] at yaw 30 pitch 0", screen);
                Assert.Contains("Hotspot(Clone)[2] [gaze target] at yaw 110 pitch -20", screen);
                Assert.Contains("Hotspot(Clone)[3] [gaze target] at yaw 210 pitch 10", screen);
                Assert.DoesNotContain("Hotspot(Clone)[4]", screen);
                // Hotspot text starts fully transparent and fades in under gaze.
                Assert.Contains("HotspotContent[2] alpha=0", screen);

                // Gazing fades the text in
                app.Do("look Hotspot(Clone)[2]");
                app.Wait(1);
                Assert.Matches("HotspotContent\\[2\\]\\r?\\n\\s+HotspotText\\[2\\] \"Marble floor throughout\"", app.Show());

                // The magnet opens the URL of the hotspot looked at
                app.Do("look Hotspot(Clone)[3]");
                app.Wait(0.2f);
                int mark = app.Mark;
                // The magnet acts on the hotspot under gaze, opening its URL.
                app.Do("magnet");
                Assert.Contains("OpenURL: https://www.zonneveld.example/villa/floorplan", app.Since(mark));

                // A tap on the warp hotspot opens its target
                mark = app.Mark;
                app.Do("tap Hotspot(Clone)[1]");
                app.RunUntil(() => Panorama.CurrentTile.VrContentID == 102);
                // A warp hotspot's analytics line carries both the image left and its target.
                Assert.Contains("imgid=101, navigation_method=Hotspot, to_imgid=102", app.Since(mark));
            }
        }

        [Fact]
        public void AmbientSoundIsCachedAndStopsForAnImageWithoutSound()
        {
            using (App app = new App().Start())
            {
                Open(app, "Villa Zonneveld", "Living room");
                // Content 101 has its own sound file, which is cached under the object's data
                // folder.
                app.RunUntil(() => app.Show().Contains("sound: sound_vrimage_101.mp3 playing"), 10);
                Assert.True(File.Exists(Path.Combine(app.Data, "12", "sound_vrimage_101.mp3")));

                // The image without its own sound plays the object's
                View(app, "tap NextPanorama");
                // Content 102 has no sound of its own, so the object's sound plays.
                app.RunUntil(() => app.Show().Contains("sound: sound_object_12.mp3 playing"), 10);
                Assert.True(File.Exists(Path.Combine(app.Data, "12", "sound_object_12.mp3")));

                // The next time from the cache, even with the server lacking it
                File.Delete(Path.Combine(app.Content, "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f", "12", "sound_vrimage_101.mp3"));
                app.Do("tap BackToMenuButton");
                app.Wait(3);
                // Returning to the menu stops the sound.
                Assert.DoesNotContain("sound:", app.Show());
                View(app, "tap Living room");
                // With the server copy deleted, the cached sound still plays.
                app.RunUntil(() => app.Show().Contains("sound: sound_vrimage_101.mp3 playing"), 10);

                // No sound for this object: the sound stops
                app.Do("tap BackToMenuButton");
                app.Wait(1);
                app.Do("tap VRImageBackButton");
                app.Wait(1);
                app.Do("tap Harbour tour");
                app.Wait(1);
                View(app, "tap Harbour quay");
                app.Wait(3);
                // Object 13 has no sound at all, so nothing plays in its image.
                Assert.DoesNotContain("sound:", app.Show());
            }
        }

        [Fact]
        public void CardboardAndGyroTogglesSwitchTheCamerasAndKeepTheView()
        {
            using (App app = new App().Start())
            {
                // A phone starts in the Cardboard mode with the duo renderer.
                Assert.Contains("camera: DuoScreen (PanoRendererDuo)", Open(app, "Villa Zonneveld", "Living room"));
                app.Do("look Hotspot(Clone)[2]");
                app.Do("tap CardboardToggleOff");
                app.Wait(1);
                // Turning Cardboard off switches to the gyro-driven single renderer and keeps the
                // direction the viewer was looking, here the yaw and pitch of hotspot 2.
                Assert.Contains("camera: SingleScreen (PanoRendererSingleGyro), looking yaw 110 pitch -20", app.Show());
                Assert.Contains("camModeChanged: guid=0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f, from=DuoScreen, to=SingleScreen, imgid=101", app.Output.ToString());

                app.Do("tap ToggleGyroButton");
                app.Wait(1);
                // With the gyro off, the simple renderer takes over, and a swipe turns the view by
                // hand.
                Assert.Contains("camera: SingleScreen (PanoRendererSingleSimple), looking yaw 110 pitch -20", app.Show());
                app.Do("swipe left");
                app.Wait(1);
                string yaw = Angles(app.Show());
                Assert.NotEqual("yaw 110 pitch -20", yaw);

                app.Do("tap CardboardToggleOn");
                app.Wait(0.5f);
                // Turning Cardboard back on keeps the angle set by the swipe.
                Assert.Contains("camera: DuoScreen (PanoRendererDuo), looking " + yaw, app.Show());
            }
        }

        /// <summary>
        /// Returns the text after ", looking " on the first screen line starting with "camera:";
        /// First throws when no such line exists.
        /// </summary>
        static string Angles(string screen)
        {
            return screen.Split('\n').First(l => l.StartsWith("camera:")).Split(", looking ")[1].Trim();
        }

        [Fact]
        public void MagnetLookingAtNothingTogglesTheVRButtonMenu()
        {
            using (App app = new App().Start())
            {
                Open(app, "Villa Zonneveld", "Living room");
                Animator animator = Manager<PanoramaManager>.Instance.PanoramaUI.GetComponentInChildren<VRButtonMenu>().GetComponent<Animator>();
                // Compares the base layer's current state against the hash of its full path, so
                // the state name must include its layer prefix.
                System.Func<string, bool> inState = name => animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer." + name);
                Assert.True(inState("Inactive"));
                Assert.DoesNotContain("VRButtonMenuButtons", app.Show());

                app.Do("magnet");
                app.Wait(0.1f);
                // Each magnet press with no gaze target goes through a fade state before settling;
                // a press while it is active fades it out.
                Assert.True(inState("FadeIn"));
                app.RunUntil(() => inState("Active"), 3);
                Assert.Contains("VRMenuBackButton [button] \"Back\"", app.Show());

                app.Do("magnet");
                app.Wait(0.1f);
                Assert.True(inState("FadeOut"));
                app.RunUntil(() => inState("Inactive"), 3);
                Assert.DoesNotContain("VRButtonMenuButtons", app.Show());

                // Its buttons act
                app.Do("magnet");
                app.RunUntil(() => inState("Active"), 3);
                app.Do("tap VRMenuBackButton");
                app.Wait(1);
                Assert.Contains("orientation: Portrait", app.Show());

                // The menu was disabled with the content: the next content opens with it inactive, and a magnet opens it
                Assert.DoesNotContain("VRButtonMenuButtons", View(app, "tap Living room"));
                Assert.True(inState("Inactive"));
                app.Do("magnet");
                app.Wait(0.1f);
                Assert.True(inState("FadeIn"));
            }
        }

        [Fact]
        public void ObjectBrowserShowsRowsOfTilesMovesBetweenThemAndOpensATile()
        {
            using (App app = new App())
            {
                StringBuilder more = new StringBuilder();
                // Adds objects 20 to 49, each with one non-stereo content whose id is the object
                // id followed by "00", except object 49, which gets none.
                for (int i = 20; i < 50; i++)
                    more.AppendFormat("<object id=\"{0}\"><timestamp>1</timestamp><description>House {0}</description>" + (i == 49 ? string.Empty : "<vrcontent id=\"{0}00\"><timestamp>1</timestamp>" +
                        "<stereoscopic>false</stereoscopic><extension>jpg</extension><description>Hall {0}</description></vrcontent>") + "</object>", i);
                app.Edit(ObjectData, "</customer>", more + "</customer>");
                string house29 = Path.Combine(app.Content, "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f", "29");
                Directory.CreateDirectory(house29);
                // Only House 29 gets a server image, a copy of 101_L.jpg, so its content 2900 can
                // be downloaded when opened.
                File.Copy(Path.Combine(house29, "..", "12", "101_L.jpg"), Path.Combine(house29, "2900_L.jpg"));
                app.Start();
                app.Do("tap CloseTutorialButton");
                // Holding the phone portrait while in the menu brings up the gaze-driven object
                // browser.
                app.Do("tilt portrait");
                app.Wait(0.1f);
                app.Do("look NextRowButton");
                ObjectBrowser browser = Manager<ObjectBrowser>.Instance;
                Assert.True(browser.IsBrowserActive);

                // 32 tiles: rows of ten and the rest; the next row stands above the middle one, the previous row below
                Assert.Equal(new[] { 10, 10, 10, 2 }, Enumerable.Range(0, 4).Select(id => browser.GetRowByID(id).RowTileList.Count));
                // The checks place row 1 well above and row 3, the last, well below.
                Assert.True(browser.GetRowByID(1).RowGO.transform.position.y > 100f);
                Assert.True(browser.GetRowByID(3).RowGO.transform.position.y < -100f);
                string screen = app.Show();
                Assert.Matches("BrowserTileDescription\\[\\d+\\] \"Villa Zonneveld / € 250.000,-\"", screen);
                Assert.Contains("NextRowText \"Current Row: 1\"", screen);
                app.RunUntil(() => app.Show().Contains("texture={data}/12/12_object.jpg"), 5);

                // The head turns every camera: no eye's gaze opens a tile on the way
                app.Wait(2.5f);
                Assert.Contains("NextRowText \"Current Row: 2\"", app.Show());
                app.Do("look PreviousRowButton");
                app.Wait(2.5f);
                Assert.Contains("NextRowText \"Current Row: 1\"", app.Show());
                Assert.Null(Panorama.CurrentTile);

                app.Do("tilt landscape");
                app.Wait(0.2f);
                // Turning back to landscape closes the browser and shows the portrait menu again.
                Assert.False(browser.IsBrowserActive);
                Assert.Contains("orientation: Portrait", app.Show());

                app.Do("tilt portrait");
                app.Wait(0.1f);
                Assert.True(browser.IsBrowserActive);
                Assert.Contains("looking at BrowserTile", app.Do("look House 29"));
                app.RunUntil(() => Panorama.CurrentTile != null && !Panorama.IsLoadingContent, 10);
                Assert.Contains("content 2900", app.Show());

                // A house without VR content opens nothing
                app.Start();
                app.Do("tap CloseTutorialButton");
                app.Do("tilt portrait");
                app.Wait(0.1f);
                int mark = app.Mark;
                // House 49 has no content, so looking at it must neither open a view nor throw.
                Assert.Contains("looking at BrowserTile", app.Do("look House 49"));
                app.Wait(3);
                Assert.Null(Panorama.CurrentTile);
                Assert.DoesNotContain("NullReferenceException", app.Since(mark));
            }
        }

        #endregion

        #region Rules

        [Fact]
        public void StereoNeedsAPhoneWithEnoughMemoryAndTheDeviceChoosesTheCamera()
        {
            // A tablet gets the gyro single-screen camera and the stereo Garden image as mono: the
            // right-eye file is never downloaded.
            using (App app = new App().Start(configure: o => o.Tablet = true))
            {
                string screen = Open(app, "Villa Zonneveld", "Garden");
                Assert.Contains("camera: SingleScreen (PanoRendererSingleGyro)", screen);
                Assert.Contains("eyes: left {data}/12/102_L.jpg, right {data}/12/102_L.jpg", screen);
                Assert.False(File.Exists(Path.Combine(app.Data, "12", "102_R.jpg")));
            }
            using (App app = new App().Start(configure: o => o.Gyroscope = false))
            {
                // Set after start but before opening, the low memory value makes the stereo image
                // load as mono as well.
                SystemInfo.systemMemorySize = 128;
                string screen = Open(app, "Villa Zonneveld", "Garden");
                // Without a gyroscope the simple renderer is used, starting straight ahead and
                // turned only by swipes.
                Assert.Contains("camera: SingleScreen (PanoRendererSingleSimple), looking yaw 0 pitch 0", screen);
                Assert.Contains("eyes: left {data}/12/102_L.jpg, right {data}/12/102_L.jpg", screen);
                app.Do("swipe right");
                app.Wait(1);
                Assert.DoesNotContain("looking yaw 0 pitch 0", app.Show());
            }
        }

        #endregion
    }
}
