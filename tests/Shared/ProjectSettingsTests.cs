/*
 * Deserializes a literal XML document into ProjectSettings and checks that each element name lands
 * on its property and that the full project path joins the path and the name.
 */
using System.IO;
using System.Xml.Serialization;
using ZenvoDex.Shared;
using Xunit;

namespace Tests.Shared
{
    public class ProjectSettingsTests
    {
        [Fact]
        public void ReadsTheBuildServerSettingsByTheirElementNames()
        {
            // Element names such as method differ from property names such as UnityMethod, so a
            // wrong mapping leaves that property unset.
            string xml = "<ProjectSettings><queue>/q</queue><projectpath>/srv/projects</projectpath><projectname>VRViewer</projectname>" +
                         "<method>Build.Run</method><EditorLogTempFilePath>/tmp/e.log</EditorLogTempFilePath></ProjectSettings>";

            ProjectSettings settings = (ProjectSettings)new XmlSerializer(typeof(ProjectSettings)).Deserialize(new StringReader(xml));

            Assert.Equal("/q", settings.Queue);
            Assert.Equal("Build.Run", settings.UnityMethod);
            Assert.Equal("/tmp/e.log", settings.EditorLogTempFilePath);
            // On Unix this expects /srv/projects/VRViewer.
            Assert.Equal(Path.Combine("/srv/projects", "VRViewer"), settings.FullUnityProjectPath);
        }
    }
}
