/*
 * Deserializes two XML files with XmlSerializer through the generic Read helper: the first
 * argument is read as ProjectSettings and the second as QueueItem. Each object's properties are
 * written to standard output, one indented line per property. A wrong argument count returns 2
 * before any file is opened, and a normal run returns 0.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ZenvoDex.Shared;

namespace ZenvoDex.Shared.Example
{
    // Reads a ProjectSettings and a QueueItem XML file, as the build server keeps them, and prints what they hold.
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly two paths are accepted. With one or three, the usage line goes to standard
            // error so that it stays apart from the printed values.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ZenvoDex.Shared.Example PROJECTSETTINGS.xml QUEUEITEM.xml");
                return 2;
            }

            // The settings file is read and printed in full before the queue item file is opened.
            // A bad second path therefore fails only after the settings are already shown.
            ProjectSettings settings = Read<ProjectSettings>(args[0]);
            Console.WriteLine("ProjectSettings");
            Console.WriteLine("  Queue: " + settings.Queue);
            Console.WriteLine("  Export: " + settings.Export);
            Console.WriteLine("  UnityInstall: " + settings.UnityInstall);
            Console.WriteLine("  UnityProjectPath: " + settings.UnityProjectPath);
            Console.WriteLine("  UnityProjectName: " + settings.UnityProjectName);
            Console.WriteLine("  GitRepositoryPath: " + settings.GitRepositoryPath);
            Console.WriteLine("  UnityMethod: " + settings.UnityMethod);
            Console.WriteLine("  EditorLogTempFilePath: " + settings.EditorLogTempFilePath);
            Console.WriteLine("  FullUnityProjectPath: " + settings.FullUnityProjectPath);
            Console.WriteLine("  IsRunningUnityProject: " + settings.IsRunningUnityProject);

            QueueItem item = Read<QueueItem>(args[1]);
            Console.WriteLine("QueueItem");
            Console.WriteLine("  GUID: " + item.GUID);
            Console.WriteLine("  AppName: " + item.AppName);
            Console.WriteLine("  BundleID: " + item.BundleID);
            Console.WriteLine("  BaseURLImages: " + item.BaseURLImages);
            Console.WriteLine("  BaseURLAppdata: " + item.BaseURLAppdata);
            Console.WriteLine("  IconsURL: " + item.IconsURL);
            Console.WriteLine("  BuildType: " + item.BuildType);
            return 0;
        }

        /// <summary>
        /// Opens the file and deserializes it as one T with a serializer built for T. The using
        /// block closes the stream even when Deserialize throws. A root element that doesn't match
        /// T raises InvalidOperationException, and a missing file lets File.OpenRead's exception
        /// leave Main.
        /// </summary>
        public static T Read<T>(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
