/*
 * Drives the app through its startup in four scenarios and checks the outcome through files under
 * app.Data, the screen text returned by app.Show, and the collected app.Output. The scenarios are
 * a first online start, a second start with online set to false, a start against server documents
 * that are truncated or carry an error element, and the BootToFirstContent option. Each test owns
 * one App inside a using block, and calling Start again on the same instance stands for a later
 * launch.
 */
using System.IO;
using Xunit;

namespace Tests.Jobs
{
    public class StartupTests
    {
        [Fact]
        public void FirstStartDownloadsTheDocumentsAndShowsTheTileMenu()
        {
            using (App app = new App().Start())
            {
                // These four documents must be in app.Data after one online start; the document
                // name is the assertion message, so a failure names the missing file.
                foreach (string document in new[] { "AppDetails.xml", "ContactDetails.xml", "Languages.xml", "vrimages.xml" })
                    Assert.True(File.Exists(Path.Combine(app.Data, document)), document);

                string screen = app.Show();
                Assert.Contains("Villa Zonneveld / € 250.000,-", screen);
                Assert.Contains("Harbour tour", screen);
                Assert.Contains("TutorialOverlay", screen);
            }
        }

        [Fact]
        public void NextStartWithTheServerStoppedUsesTheCache()
        {
            using (App app = new App().Start())
            {
                // The second Start runs offline and returns as soon as a SplashManager exists, so
                // the waits below can still see the splash before startup ends.
                app.Start(online: false, until: () => UnityEngine.Object.FindObjectOfType<SplashManager>() != null);
                // Waits up to 5 for the splash image, then until the AppInitialization instance is
                // gone, which marks the end of startup.
                app.RunUntil(() => app.Show().Contains("SplashImage image=SplashScreen.jpg"), 5);
                app.RunUntil(() => Manager<AppInitialization>.Instance == null);

                string screen = app.Show();
                // The {data} prefix in the texture path shows that the object image comes from the
                // local data folder.
                Assert.Contains("texture={data}/12/12_object.jpg", screen);
                Assert.Contains("Villa Zonneveld / € 250.000,-", screen);
                Assert.Contains("Harbour tour", screen);
            }
        }

        [Fact]
        public void AnErrorOrMalformedDocumentStillReachesTheMenu()
        {
            using (App app = new App())
            {
                // The server's answers are files under app.Content, so overwriting them before
                // Start changes what the app receives.
                string api = Path.Combine(app.Content, "api", "0d5c1f7e-3a9b-4c2e-9f00-5a1b2c3d4e5f");
                // Truncated contact details, an error element in app details, and a truncated
                // languages document.
                File.WriteAllText(Path.Combine(api, "getcontactdetails.xml"), "<data><timestamp>7</timest");
                File.WriteAllText(Path.Combine(api, "getappdetails.xml"), "<data><error>Unknown customer id</error></data>");
                File.WriteAllText(Path.Combine(app.Content, "Languages.xml"), "<data><timestamp>3</times");
                app.Start();

                Assert.Contains("Villa Zonneveld / € 250.000,-", app.Show());
                Assert.Contains("CloseTutorialButton [button] \"Start\"", app.Show());
                // The malformed contact document must not be saved, and no
                // InvalidOperationException may reach the output log.
                Assert.False(File.Exists(Path.Combine(app.Data, "ContactDetails.xml")));
                Assert.DoesNotContain("InvalidOperationException", app.Output.ToString());

                // A broken tile document on the next start: the cached one stays
                File.WriteAllText(Path.Combine(api, "getobjectdata.xml"), "<data><customer><object id=\"12\">");
                app.Start();
                Assert.Contains("Villa Zonneveld / € 250.000,-", app.Show());
                Assert.DoesNotContain("InvalidOperationException", app.Output.ToString());
            }
        }

        [Fact]
        public void BootToFirstContentOpensTheFirstObjectsFirstContent()
        {
            // BootToFirstContent is set through the configure callback; 101_L.jpg on screen and
            // the vrImageStart log line show that the first content of the first object was
            // opened.
            using (App app = new App().Start(configure: o => o.BootToFirstContent = true))
            {
                app.RunUntil(() => app.Show().Contains("101_L.jpg"));
                Assert.Contains("vrImageStart", app.Output.ToString());
            }
        }
    }
}
