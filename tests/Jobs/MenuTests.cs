/*
 * Drives the app through an App harness to check the portrait menus: object tiles, their content
 * lists, search and password, the nav drawer, the tutorial, contact links, language texts,
 * branding and confirmation windows. Each test starts an App, often through Menu to close the
 * first-start tutorial, then issues text commands with Do, advances time with Wait and reads the
 * rendered screen with Show. Output since a Mark is read with Since, so log checks cover only what
 * the step in between printed. An App can be restarted in place with Start, which the tests use to
 * check what carries over: the file cache under app.Data and the PlayerPrefs keys.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>The menus: tiles, content lists, search, navigation, tutorial, contact details, language, branding, windows, overlays.</summary>
    public class MenuTests
    {
        /// <summary>
        /// Customer id that shows up in the server thumbnail paths, the API file paths and every
        /// analytics line asserted below.
        /// </summary>
        const string Guid = "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f";

        /// <summary>Closes the tutorial of a first start.</summary>
        static App Menu(App app)
        {
            // The tutorial overlay appears only while PlayerPrefs lacks the done flag (see
            // TutorialSlidesFollowSwipesAndClosingIsRemembered), so escape is sent only when it is
            // on screen; a blind escape would reach the menu and could close a window or request a
            // quit.
            if (app.Show().Contains("TutorialOverlay"))
                app.Do("key escape");
            // Returns the same App, so it can wrap new App().Start() inside a using statement.
            return app;
        }

        /// <summary>Opens a window from the nav drawer.</summary>
        static string Open(App app, string navButton)
        {
            // A right swipe opens the nav drawer; the one-second wait lets its slide-in finish
            // before the tap, otherwise the button may not yet be hit.
            app.Do("swipe right");
            app.Wait(1);
            app.Do("tap " + navButton);
            // Two seconds cover the window transition, so the screen returned is the new window
            // rather than the drawer.
            app.Wait(2);
            return app.Show();
        }

        /// <summary>
        /// Lists, comma-separated, the ObjectIDs of the object tiles whose GameObject is active, in
        /// tile-list order. Search hides tiles by deactivating them, so with none active the result
        /// is the empty string, and with objects 12 and 13 active it is "12, 13".
        /// </summary>
        static string ActiveObjects()
        {
            // activeSelf checks only the tile's own flag, not its parents, so a hidden parent
            // panel does not empty the result.
            return string.Join(", ", Master.Instance.TileManager.ObjectTileList.Where(t => t.gameObject.activeSelf).Select(t => t.ObjectID));
        }

        #region Jobs

        /// <summary>
        /// First start online downloads thumbnails, the second start reads them from the cache, and
        /// an offline start with one object's cache folder deleted falls back to the built-in
        /// default for that tile only.
        /// </summary>
        [Fact]
        public void TileMenuShowsDescriptionsPricesAndThumbnailsFromServerCacheOrDefault()
        {
            using (App app = new App().Start())
            {
                app.Wait(1);
                string screen = app.Show();
                // Tile descriptions join the object name and its formatted price with " / ";
                // object 13 has no price, so its description is the name alone.
                Assert.Contains("ObjectTileDescription[1] \"Villa Zonneveld / € 250.000,-\"", screen);
                Assert.Contains("ObjectTileThumbnail[1] texture={server}/" + Guid + "/12/12_object.jpg", screen);
                Assert.Contains("ObjectTileDescription[2] \"Harbour tour\"", screen);
                // Object 14 is reachable only through its search password, so it has no tile on
                // the plain menu.
                Assert.DoesNotContain("Penthouse", screen);
                Assert.Contains("MenuBackground image=menubackground.jpg", screen);
                // The thumbnail shown from the server must also be written to {data}/12/ for the
                // cached path on the next start to work.
                Assert.True(File.Exists(Path.Combine(app.Data, "12", "12_object.jpg")));

                // Quitting and starting the same App keeps app.Data, so the next start finds the
                // downloaded file.
                app.Do("quit");
                app.Start();
                app.Wait(2);
                // With a cached copy present, the thumbnail loads from {data} rather than the
                // server.
                Assert.Contains("ObjectTileThumbnail[1] texture={data}/12/12_object.jpg", app.Show());

                Directory.Delete(Path.Combine(app.Data, "12"), true);
                // With the cache for object 12 gone and no network, tile 1 has no source at all
                // while tile 2 still has its cached file.
                app.Start(online: false);
                app.Wait(2);
                screen = app.Show();
                Assert.Contains("ObjectTileThumbnail[1] texture=Default Thumbnail", screen);
                Assert.Contains("ObjectTileThumbnail[2] texture={data}/13/13_object.jpg", screen);
                // The log must never contain that trigger callback name during these menu moves.
                Assert.DoesNotContain("OnTriggerExit2D", app.Output.ToString());
            }
        }

        /// <summary>
        /// Object 13's list mixes video and image tiles, each with its own thumbnail from the
        /// server; its link buttons report an analytics click and then open the URL.
        /// </summary>
        [Fact]
        public void ObjectTileOpensItsContentListAndItsLinks()
        {
            using (App app = Menu(new App().Start()))
            {
                app.Do("tap ObjectTile[2]");
                app.Wait(2);
                string screen = app.Show();
                Assert.Contains("menu: VRImageWindow", screen);
                Assert.Contains("VRImageWindowTitle \"Harbour tour\"", screen);
                Assert.Contains("VRVideoTileDescription[1] \"Harbour by boat\"", screen);
                Assert.Contains("VRVideoTileThumbnail[1] texture={server}/" + Guid + "/13/103.jpg", screen);
                Assert.Contains("VRImageTileDescription \"Harbour quay\"", screen);
                Assert.Contains("VRImageTileThumbnail texture={server}/" + Guid + "/13/104.jpg", screen);
                Assert.Contains("VRVideoTileDescription[2] \"Sunset cruise\"", screen);

                string opened = app.Do("tap MoreInfoLink");
                Assert.Contains("Analytics linkClicked: guid=" + Guid + ", objectid=12, url=www.zonneveld.example/villa", opened);
                Assert.Contains("OpenURL: http://www.zonneveld.example/villa", opened);
                opened = app.Do("tap YoutubeLink[2]");
                // A vnd.youtube URL already has a scheme, so it is passed to OpenURL unchanged.
                Assert.Contains("objectid=13, url=vnd.youtube://aqz-KE-bpKQ", opened);
                Assert.Contains("OpenURL: vnd.youtube://aqz-KE-bpKQ", opened);

                // The back button returns to the tile menu, which no longer contains the video
                // tiles.
                app.Do("tap VRImageBackButton");
                app.Wait(2);
                Assert.DoesNotContain("VRVideoTile", app.Show());
                Assert.DoesNotContain("OnTriggerExit2D", app.Output.ToString());
            }
        }

        /// <summary>
        /// Typing narrows the visible tiles; a full password brings up the hidden object's tile in
        /// place of the others; cancelling restores the plain list and empties the field.
        /// </summary>
        [Fact]
        public void SearchHidesTilesAndThePasswordShowsItsTile()
        {
            using (App app = Menu(new App().Start()))
            {
                app.Do("tap SearchButton");
                app.Wait(1);
                app.Do("type SearchInput zonne");
                app.Wait(1);
                string screen = app.Show();
                Assert.Contains("Villa Zonneveld", screen);
                Assert.DoesNotContain("Harbour tour", screen);

                app.Do("type SearchInput penthouse");
                app.Wait(1);
                screen = app.Show();
                Assert.Contains("ObjectTileDescription \"Penthouse Skyline / € 975.000,-\"", screen);
                // The password tile's thumbnail path uses a showcase folder instead of the
                // customer id, unlike objects 12 and 13.
                Assert.Contains("ObjectTileThumbnail texture={server}/showcase/14/14_object.jpg", screen);
                Assert.DoesNotContain("Villa Zonneveld", screen);

                app.Do("tap CancelQueryButton");
                app.Wait(1);
                screen = app.Show();
                Assert.Contains("Villa Zonneveld", screen);
                Assert.Contains("Harbour tour", screen);
                Assert.DoesNotContain("Penthouse", screen);
                // Cancelling also clears the typed text, which is why object 14 drops out again.
                Assert.Contains("SearchInput [input \"\"]", screen);
            }
        }

        /// <summary>
        /// Escape steps back one level at a time: tutorial, drawer, content list, and, from a
        /// window opened by the drawer, a quit request.
        /// </summary>
        [Fact]
        public void NavigationDrawerWindowsAndEscapeInItsOrder()
        {
            using (App app = new App().Start())
            {
                // Escape here only closes the tutorial; the drawer assertions below start from a
                // plain menu.
                app.Do("key escape");
                Assert.DoesNotContain("TutorialOverlay", app.Show());

                app.Do("swipe right");
                app.Wait(1);
                Assert.Contains("menu: ObjectWindow, nav drawer open", app.Show());
                app.Do("swipe left");
                app.Wait(1);
                Assert.DoesNotContain("nav drawer open", app.Show());

                // The menu button opens the same drawer as the swipe, and escape closes it either
                // way.
                app.Do("tap MenuButton");
                app.Wait(1);
                app.Do("key escape");
                app.Wait(1);
                Assert.DoesNotContain("nav drawer open", app.Show());

                app.Do("tap ObjectTile[1]");
                app.Wait(2);
                Assert.Contains("menu: VRImageWindow", app.Show());
                app.Do("key escape");
                app.Wait(2);
                Assert.Contains("menu: ObjectWindow", app.Show());

                Assert.Contains("menu: ContactWindow", Open(app, "NavContactButton"));
                Assert.Contains("menu: SettingsWindow", Open(app, "NavSettingsButton"));
                // Opening windows from the drawer alone must not request a quit.
                Assert.False(EngineHost.QuitRequested);

                // The mark makes the regex below see only the output of the final escape.
                int mark = app.Mark;
                app.Do("key escape");
                app.Wait(1);
                Assert.True(EngineHost.QuitRequested);
                // The analytics end event must come before Application.Quit in that output;
                // carriage returns are stripped so the \n pattern matches on every platform.
                Assert.Matches("Analytics end: guid=" + Guid + ", time=[0-9.]+\\n(.*\\n)*Application.Quit", app.Since(mark).Replace("\r", ""));
            }
        }

        /// <summary>
        /// Swipes page through three slides with a dot marking the current one; a left swipe on the
        /// last slide stays there, so left, left, left, right ends on slide 2.
        /// </summary>
        [Fact]
        public void TutorialSlidesFollowSwipesAndClosingIsRemembered()
        {
            using (App app = new App().Start())
            {
                Assert.Contains("TutorialSlide1 image=TutorialSlide1", app.Show());
                app.Do("swipe left");
                app.Do("swipe left");
                Assert.Contains("TutorialSlide3 image=TutorialSlide3", app.Show());
                app.Do("swipe left");
                app.Do("swipe right");
                string screen = app.Show();
                Assert.Contains("TutorialSlide2 image=TutorialSlide2", screen);
                Assert.Contains("TutorialDot2On", screen);
                // While the tutorial is shown, a right swipe pages back instead of opening the nav
                // drawer.
                Assert.DoesNotContain("nav drawer open", screen);

                app.Do("tap CloseTutorialButton");
                Assert.DoesNotContain("TutorialOverlay", app.Show());
                // Closing stores "true" under DoneTutorial, which Menu relies on indirectly: on
                // the next start no overlay appears.
                Assert.Equal("true", PlayerPrefs.GetString("DoneTutorial"));

                app.Do("quit");
                app.Start();
                Assert.DoesNotContain("TutorialOverlay", app.Show());
            }
        }

        /// <summary>
        /// Contact details come from the app details, and each button converts its field into the
        /// matching URL form before OpenURL.
        /// </summary>
        [Fact]
        public void ContactDetailsShowTheAddressAndOpenTheirLinks()
        {
            using (App app = Menu(new App().Start()))
            {
                string screen = Open(app, "NavContactButton");
                // Address fields are joined with " / " in the order: company, contact person,
                // street, postcode, city, country.
                Assert.Contains("ContactAddress \"Zonneveld Makelaars / Anna de Vries / Oudegracht 42 / 3511 AR / Utrecht / Nederland\"", screen);
                Assert.Contains("PhoneText \"+31 30 123 4567\"", screen);
                Assert.Contains("FacebookButton [button]", screen);
                // Only buttons that have a value are shown; no Google Plus button appears here.
                Assert.DoesNotContain("GooglePlusButton", screen);

                // The phone text keeps its spaces for display, while the tel: URL has them
                // removed.
                Assert.Contains("OpenURL: tel:+31301234567", app.Do("tap PhoneButton"));
                Assert.Contains("OpenURL: mailto:info@zonneveld.example", app.Do("tap EmailButton"));
                Assert.Contains("OpenURL: http://www.zonneveld.example", app.Do("tap WebsiteButton"));
                Assert.Contains("OpenURL: https://www.facebook.com/zonneveld.example", app.Do("tap FacebookButton"));
                Assert.Contains("OpenURL: https://twitter.com/zonneveld_example", app.Do("tap TwitterButton"));

                Open(app, "NavSettingsButton");
                // The settings link gets the three UTM parameters appended, as UTMTaggedLink does
                // in LinkForms.
                Assert.Contains("OpenURL: https://www.zenvodex.example/vr-viewer?utm_source=Google_Play_Store&utm_medium=referral&utm_campaign=VR_Viewer",
                    app.Do("tap ZenvoDexLink"));
            }
        }

        /// <summary>
        /// Texts follow the device language when texts exist for it; German has none, so the
        /// default English texts appear.
        /// </summary>
        [Fact]
        public void TextsShowInTheSystemLanguageOrTheDefault()
        {
            // configure sets options for that start; here the device reports Dutch.
            using (App app = new App().Start(configure: o => o.Language = SystemLanguage.Dutch))
            {
                string screen = app.Show();
                Assert.Contains("CloseTutorialButton [button] \"Beginnen\"", screen);
                Assert.Contains("MoreInfoLink [button] \"Meer info\"", screen);

                app.Do("quit");
                app.Start(configure: o => o.Language = SystemLanguage.German);
                screen = app.Show();
                Assert.Contains("CloseTutorialButton [button] \"Start\"", screen);
                Assert.Contains("MoreInfoLink [button] \"More info\"", screen);
            }
        }

        [Fact]
        public void BrandingColoursBackgroundLogoAndSphere()
        {
            // Edit rewrites the served XML before the first Start, so the app reads the changed
            // branding on its first download.
            using (App app = new App())
            {
                string details = "api/" + Guid + "/getappdetails.xml";
                // Each Edit swaps one colour for another; the assertions below show which element
                // each one reaches: background, app bar and title text.
                app.Edit(details, "#2E2E2E", "#102030");
                app.Edit(details, "#FFFFFF", "#F0E0D0");
                app.Edit(details, "#0090B9", "#A01020");
                // With backgroundid 3, the menu background is the built-in image named Lightway
                // instead of a downloaded one.
                app.Edit(details, "<backgroundid>999", "<backgroundid>3");
                Menu(app.Start());
                app.Wait(1);

                string screen = app.Show();
                Assert.Contains("ObjectWindowBackground color=#102030", screen);
                Assert.Contains("ObjectAppBar color=#A01020", screen);
                Assert.Contains("ObjectWindowTitle \"VR Viewer\" color=#F0E0D0", screen);
                Assert.Contains("MenuBackground image=Lightway", screen);
                // The logo may come from the server or from the cache, depending on how far the
                // download got, so either path is accepted.
                Assert.Matches("AppBarLogo image=({server}/" + Guid + "|{data})/menulogo.png", screen);
                // The sphere background image goes on the left-eye pano renderer's material and is
                // also cached under app.Data.
                Assert.Equal("spherebackground.jpg", Manager<SphereBackgroundManager>.Instance.PanoRendererLeftEye.material.mainTexture.name);
                Assert.True(File.Exists(Path.Combine(app.Data, "spherebackground.jpg")));
                // The contact window uses the same background colour as the object window.
                Assert.Contains("ContactWindowBackground color=#102030", Open(app, "NavContactButton"));

                // Details without a menu background element are applied and cached on the next start
                app.Edit(details, "<menubackground>\n    <timestamp>1718000000</timestamp>\n  </menubackground>\n", string.Empty);
                // A colour change on the same restart proves the edited details were read, not the
                // cached copy.
                app.Edit(details, "#102030", "#203040");
                Menu(app.Start());
                app.Wait(1);
                Assert.Contains("ObjectWindowBackground color=#203040", app.Show());
                // The cached AppDetails.xml is rewritten from the new details, so the removed
                // element is gone from it too.
                Assert.DoesNotContain("menubackground", File.ReadAllText(Path.Combine(app.Data, "AppDetails.xml")));
            }
        }

        /// <summary>
        /// Confirmation windows take their header, body and button labels from the language texts;
        /// while one is open, taps on controls behind it are blocked.
        /// </summary>
        [Fact]
        public void WindowsOpenWithTheirLanguageTextsAndButtons()
        {
            using (App app = Menu(new App().Start()))
            {
                Open(app, "NavSettingsButton");
                app.Do("tap ClearCacheButton");
                string screen = app.Show();
                Assert.Contains("WindowHeaderText \"Clear cache\"", screen);
                Assert.Contains("WindowBodyText \"Are you sure you want to delete all downloaded files?\"", screen);
                Assert.Contains("ExpandableTextButtonLabel[1] \"Yes\"", screen);
                Assert.Contains("ExpandableTextButtonLabel[2] \"No\"", screen);
                // The Cancel downloads button lies under the open window, so the tap is refused
                // rather than acted on.
                Assert.Contains("blocked by a window", app.Do("tap CancelDownloadsButton"));
                app.Do("tap No");
                app.Wait(0.2f);
                // Answering No leaves the cached thumbnail in place.
                Assert.True(File.Exists(Path.Combine(app.Data, "12", "12_object.jpg")));

                app.Do("tap CancelDownloadsButton");
                screen = app.Show();
                Assert.Contains("WindowHeaderText \"Cancel downloads\"", screen);
                Assert.Contains("WindowButtonLabel[1] \"Yes\"", screen);
                app.Do("tap Yes");
                app.Wait(0.2f);
                Assert.DoesNotContain("WindowHeader", app.Show());
                // After Yes, no window remains open in the WindowManager.
                Assert.False(WindowManager.Instance.HasWindowsOpen);
            }
        }

        /// <summary>
        /// Settings show the version and a frame counter on every device, while the Cardboard
        /// settings appear only on a phone.
        /// </summary>
        [Fact]
        public void OverlaysShowVersionAndFrameRateAndHideByDevice()
        {
            using (App app = Menu(new App().Start()))
            {
                string screen = Open(app, "NavSettingsButton");
                Assert.Contains("VersionText \"V" + Application.version + " (manual build)\"", screen);
                Assert.Matches("FPSLabel \"FPS: [0-9]+\"", screen);
                Assert.Contains("CardboardSettings", screen);

                // Start on a running App restarts it with the new options; the tutorial is already
                // done, so the nav drawer can be used right away.
                app.Start(configure: o => o.Tablet = true);
                screen = Open(app, "NavSettingsButton");
                Assert.Contains("VersionText", screen);
                Assert.DoesNotContain("CardboardSettings", screen);
            }
        }

        #endregion

        #region Rules

        /// <summary>
        /// Search matches case-insensitively on any part of a tile description, price included, but
        /// a password shows its object only on a complete match.
        /// </summary>
        [Fact]
        public void PasswordAndSearchFilterRules()
        {
            using (App app = Menu(new App().Start()))
            {
                // The encrypted password value is pinned here, so a change to Encrypt shows up as
                // a test failure.
                Assert.Equal("pEnB/wT5idBrEBdYuysgyQ==", Lanneza.Encryption.Encrypt("penthouse"));

                app.Do("tap SearchButton");
                app.Wait(1);
                // Each call replaces the whole input text and returns the IDs of the tiles left
                // active, as produced by ActiveObjects.
                Func<string, string> search = text =>
                {
                    app.Do("type SearchInput " + text);
                    return ActiveObjects();
                };

                Assert.Equal("13", search("HARBOUR"));
                Assert.Equal("12", search("250.000"));
                Assert.Equal("14", search("PentHouse"));
                // A password prefix matches nothing: object 14 is not listed, and no other
                // description contains that text.
                Assert.Equal(string.Empty, search("penthous"));
                Assert.Equal(string.Empty, search("nothing like it"));
                // An empty query brings back every normal tile, in list order.
                Assert.Equal("12, 13", search(string.Empty));

                app.Do("type SearchInput penthouse");
                app.Do("tap CloseSearchButton");
                app.Wait(1);
                // Closing search with a password still typed returns to the normal tiles, without
                // object 14.
                Assert.Equal("12, 13", ActiveObjects());
            }
        }

        /// <summary>
        /// Only one window is visible at a time, the one with the largest last argument; on close
        /// the next largest appears. A second window with the same third argument as an open one is
        /// refused.
        /// </summary>
        [Fact]
        public void WindowPriorityAndDuplicateIds()
        {
            using (App app = Menu(new App().Start()))
            {
                Window low = InformationalWindow.CreateWindow("Low", "first", 0, 100);
                Window high = ErrorWindow.CreateErrorWindow("High", "second", 505, 200);
                // The two informational windows share 0 as their third argument and both still
                // open.
                Window lower = InformationalWindow.CreateWindow("Lower", "third", 0, 50);
                app.Wait(0.2f);
                Assert.True(high.gameObject.activeSelf);
                Assert.False(low.gameObject.activeSelf);
                Assert.False(lower.gameObject.activeSelf);

                // It has the same 505 as the open error window and is refused despite its
                // different last argument.
                Window duplicate = ErrorWindow.CreateErrorWindow("Again", "duplicate", 505, 300);
                app.Wait(0.2f);
                // The == test goes through Unity's object comparison, which also treats a
                // destroyed object as null.
                Assert.True(duplicate == null);
                Assert.True(high.gameObject.activeSelf);
                Assert.Contains("Window with the same ID already Exists.", app.Output.ToString());

                string screen = app.Show();
                Assert.Contains("WindowHeaderText \"High\"", screen);
                Assert.DoesNotContain("\"Low\"", screen);
                app.Do("tap WindowCloseButton");
                app.Wait(0.2f);
                // With 200 closed, 100 shows before 50.
                Assert.True(low.gameObject.activeSelf);
                Assert.False(lower.gameObject.activeSelf);
                low.CloseWindow();
                app.Wait(0.2f);
                Assert.True(lower.gameObject.activeSelf);
                lower.CloseWindow();
                app.Wait(0.2f);
                Assert.False(WindowManager.Instance.HasWindowsOpen);
            }
        }

        /// <summary>
        /// The language resolves in this order: a stored PlayerPrefs choice, an override when it
        /// names a language with texts, the system language when it has texts, otherwise English.
        /// </summary>
        [Fact]
        public void LanguageChoiceOrder()
        {
            using (App app = new App().Start(configure: o => o.Language = SystemLanguage.Dutch))
            {
                Settings settings = Manager<Settings>.Instance;
                Assert.Equal("Dutch", settings.GetLanguageAsString());

                // This stores English as the chosen language, replacing the Dutch taken from the
                // device at start.
                settings.SetSystemLanguageKey(SystemLanguage.English);
                Assert.Equal("English", settings.GetLanguageAsString());

                settings.OverrideLanguage = true;
                settings.OverrideLanguageType = SystemLanguage.Dutch;
                Assert.Equal("Dutch", settings.GetLanguageAsString());
                settings.OverrideLanguageType = SystemLanguage.French;
                // French has no texts, so the override is ignored and English results.
                Assert.Equal("English", settings.GetLanguageAsString());

                settings.OverrideLanguage = false;
                PlayerPrefs.DeleteKey("Language");
                Application.systemLanguage = SystemLanguage.French;
                // With no stored key and a system language without texts, English is the default.
                Assert.Equal("English", settings.GetLanguageAsString());

                PlayerPrefs.SetString("Language", "Dutch");
                app.Do("quit");
                app.Start(configure: o => o.Language = SystemLanguage.English);
                // The stored Dutch choice wins over the English system language on restart.
                Assert.Contains("CloseTutorialButton [button] \"Beginnen\"", app.Show());
                Assert.Equal("Ja", Master.Instance.LanguageManager.GetText("yes"));
                // An unknown text id returns the fallback passed in, rather than the id or an
                // empty string.
                Assert.Equal("fallback", Master.Instance.LanguageManager.GetText("no such id", "fallback"));
            }
        }

        /// <summary>
        /// Prices use a euro sign, a dot between thousands and a comma before decimals; with zero
        /// decimals the cents become ",-".
        /// </summary>
        [Fact]
        public void PriceFormat()
        {
            Assert.Equal("€ 250.000,-", Lanneza.Extensions.FormatPrice(250000f, 0));
            Assert.Equal("€ 1.234,50", Lanneza.Extensions.FormatPrice(1234.5f, 2));

            using (App app = new App())
            {
                // A price with cents in the object data shows with two decimals on the tile.
                app.Edit("api/" + Guid + "/getobjectdata.xml", "<price>250000</price>", "<price>1234.5</price>");
                Assert.Contains("\"Villa Zonneveld / € 1.234,50\"", app.Start().Show());
            }
        }

        /// <summary>
        /// Each link type normalises its URL before OpenURL, or hides itself when its input is
        /// unusable.
        /// </summary>
        [Fact]
        public void LinkForms()
        {
            using (App app = Menu(new App().Start()))
            {
                Func<Link, string, string> open = (link, url) =>
                {
                    // SetLink runs before the mark, so only output from OpenLink is captured; a
                    // link that deactivates its GameObject reports "hidden".
                    link.SetLink(url);
                    int mark = app.Mark;
                    link.OpenLink();
                    return link.gameObject.activeSelf ? app.Since(mark).Trim() : "hidden";
                };

                Assert.Equal("OpenURL: vnd.youtube://abc", open(new GameObject("Link").AddComponent<YoutubeLink>(), "vnd.youtube://abc"));
                Assert.Equal("OpenURL: http://www.youtube.com/watch?v=abc", open(new GameObject("Link").AddComponent<YoutubeLink>(), "www.youtube.com/watch?v=abc"));
                // A YouTube link given a non-YouTube URL opens nothing yet stays visible, so the
                // result is the empty string.
                Assert.Equal(string.Empty, open(new GameObject("Link").AddComponent<YoutubeLink>(), "https://vimeo.com/abc"));
                // An empty URL hides the link.
                Assert.Equal("hidden", open(new GameObject("Link").AddComponent<YoutubeLink>(), string.Empty));
                Assert.Equal("OpenURL: https://shop.example/?id=1&utm_source=Google_Play_Store&utm_medium=referral&utm_campaign=VR_Viewer",
                    open(new GameObject("Link").AddComponent<UTMTaggedLink>(), "https://shop.example/?id=1"));
                // A URL that already has a utm_source is passed on without further tags.
                Assert.Equal("OpenURL: https://shop.example/?utm_source=news", open(new GameObject("Link").AddComponent<UTMTaggedLink>(), "https://shop.example/?utm_source=news"));
                Assert.Equal("OpenURL: http://www.acme.example", open(new GameObject("Link").AddComponent<WebsiteLink>(), "acme.example"));
                // The spaces are dropped from the phone number while its tel: prefix is kept.
                Assert.Equal("OpenURL: tel:+3130123", open(new GameObject("Link").AddComponent<PhoneLink>(), "tel:+31 30 123"));
                // This address has no @, and the email link hides itself.
                Assert.Equal("hidden", open(new GameObject("Link").AddComponent<EmailLink>(), "info.acme.example"));
            }
        }

        #endregion
    }
}
