/*
 * Holds build settings as public string fields that XmlSerializer maps to the named XML elements,
 * such as queue, export and method. FullUnityProjectPath joins the project folder and the project
 * name. IsRunningUnityProject scans running processes named Unity for a main window title that
 * contains the project name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ZenvoDex.Shared
{
    #region ProjectSettings
    public class ProjectSettings
    {
        #region Variables
        // queue
        [XmlElement("queue")]
        public string Queue;

        // export
        [XmlElement("export")]
        public string Export;

        //unity install
        [XmlElement("unity")]
        public string UnityInstall;

        //unity path
        [XmlElement("projectpath")]
        public string UnityProjectPath;

        //project name
        [XmlElement("projectname")]
        public string UnityProjectName;

        //git repository
        [XmlElement("gitrepository")]
        public string GitRepositoryPath;

        //unity method
        [XmlElement("method")]
        public string UnityMethod;

        //building temp log file
        [XmlElement("EditorLogTempFilePath")]
        public string EditorLogTempFilePath;
        #endregion

        #region UnityProject
        public string FullUnityProjectPath
        {
            get
            {
                // Path.Combine throws on a null part, and a rooted project name replaces the
                // folder; for example, C:\Projects and Game give C:\Projects\Game.
                return System.IO.Path.Combine(UnityProjectPath, UnityProjectName);
            }
        }

        public bool IsRunningUnityProject
        {
            get
            {
                IEnumerable<Process> processes = Process.GetProcesses().Where(p => p.ProcessName == "Unity");
                
                bool opened = false;
                if (processes.Count() > 0){

                    foreach (Process process in processes){

                        // This is a plain substring test, so a project named Game also matches a
                        // window titled Game2. The loop stops at the first match, and the result
                        // stays false when no Unity process is running.
                        opened |= process.MainWindowTitle.Contains(UnityProjectName);

                        if(opened){
                            break;
                        }
                    }
                }

                return opened;
            }
        }
        #endregion
    }
    #endregion
}
