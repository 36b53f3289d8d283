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
                foreach (string document in new[] { "AppDetails.xml", "ContactDetails.xml", "Languages.xml", "vrimages.xml" })
                    Assert.True(File.Exists(Path.Combine(app.Data, document)), document);

                string screen = app.Show();
                Assert.Contains("Villa Zonneveld / € 250.000,-", screen);
                Assert.Contains("Harbour tour", screen);
                Assert.Contains("TutorialOverlay", screen);
            }
        }
    }
}
