/*
 * Reads, writes and deletes files for a manager singleton, mostly under
 * Application.persistentDataPath. When a write fails, an error window is shown with a code that
 * matches the failure, and the exception is rethrown so callers still see it. Texture writes also
 * create a missing directory and try again. The delete helpers differ on failure: ClearXMLFiles
 * and the purge methods log an IOException and carry on, while DeleteFile and DeleteFolder log and
 * rethrow.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System;
using UnityEngine;
using System.ComponentModel.Design;
using PrivaNia.Downloads;
using Debug = UnityEngine.Debug;

public class Cache : Manager<Cache>
{
    [SerializeField]
    bool DebugDisk;
    const string diskIOError = "Disk I/O Error";

    public override void InitializeOnAwake()
    {
    }

    //checks if file exists locally
    public bool IsAvailableFromDisk(string localURL)
    {
        // Logging here and in the other methods needs both a debug build and the DebugDisk
        // inspector flag.
        if (File.Exists(localURL))
        {
            if (Debug.isDebugBuild && DebugDisk)
                Debug.Log(localURL + "\n" + "File exists");
            return true;
        }
        else
        {
            if (Debug.isDebugBuild && DebugDisk)
                Debug.Log(localURL + "\n" + "File doesn't exist");
            return false;
        }
    }

    //writes data to disk
    /// <summary>
    ///     Writes the string content to the local file path
    /// </summary>
    /// <param name="localURL"></param>
    /// <param name="content"></param>
    public void WriteToDisk(string localURL, string content)
    {
        if (Debug.isDebugBuild && DebugDisk)
            Debug.Log("Writing file to: " + localURL);

        try
        {
            // WriteAllText replaces any existing file. A missing directory raises
            // DirectoryNotFoundException, which derives from IOException, so it lands in the catch
            // below and no directory is created.
            File.WriteAllText(localURL, content);
        }
        catch (IOException ioEx)
        {
            ErrorWindow.CreateErrorWindow(diskIOError, "There was an error writing to the disk.",
                WindowCode.DiskIOError, 100);
            throw ioEx;
        }
    }

    /// <summary>
    ///     Writes the Texture2D to the local file path, depending on the extension of the path,
    ///     it will encode the texture to JPG or PNG. Defaults to JPG
    /// </summary>
    /// <param name="localURL"> File path to write to disk </param>
    /// <param name="texture"> Texture to write to disk </param>
    public void WriteToDisk(string localURL, Texture2D texture)
    {
        if (Debug.isDebugBuild && DebugDisk)
            Debug.Log("Writing file to: " + localURL);
        try
        {
            // The extension test ignores case because of ToLower: "a.PNG" is encoded as PNG, while
            // "a.tga" or a path with no extension falls to JPG.
            if (localURL.ToLower().EndsWith(".png"))
                File.WriteAllBytes(localURL, texture.EncodeToPNG());
            else
                File.WriteAllBytes(localURL, texture.EncodeToJPG());
        }
        catch (DirectoryNotFoundException dirEx)
        {
            // This catch sits before the IOException one, which is what routes a missing directory
            // here, since DirectoryNotFoundException is itself an IOException.
            if (Debug.isDebugBuild && DebugDisk)
            {
                Debug.Log(dirEx.Message);
                Debug.Log("Creating directories needed");
            }

            // Creates the whole parent path and, if it now exists, repeats the write with the same
            // arguments; any failure in that retry propagates from the call.
            if (CreateDirectory(Path.GetDirectoryName(localURL)))
                WriteToDisk(localURL, texture);
            else
            {
                ErrorWindow.CreateErrorWindow(diskIOError, "There was an error writing to the disk.",
                    WindowCode.DiskIOError,
                    100);
                throw dirEx;
            }
        }
        catch (IsolatedStorageException storeEx)
        {
            // Handled the same way as a missing directory: the parent path is created and the
            // write is tried again.
            if (Debug.isDebugBuild && DebugDisk)
            {
                Debug.Log(storeEx.Message);
                Debug.Log("Creating directories needed");
            }

            if (CreateDirectory(Path.GetDirectoryName(localURL)))
                WriteToDisk(localURL, texture);
            else
            {
                ErrorWindow.CreateErrorWindow(diskIOError, "There was an error writing to the disk.",
                    WindowCode.DiskIOError, 100);
                throw storeEx;
            }
        }
        catch (IOException ioEx)
        {
            ErrorWindow.CreateErrorWindow(diskIOError, "There was an error writing to the disk.",
                WindowCode.DiskIOError, 100);
            throw ioEx;
        }
    }

    /// <summary>
    ///     Writes the Byte array to the local file path
    /// </summary>
    /// <param name="localURL"></param>
    /// <param name="bytes"></param>
    public void WriteToDisk(string localURL, byte[] bytes)
    {
        try
        {
            // An IOException gets the DiskIOError code, and any other exception, such as denied
            // access, gets the generic write code; both are rethrown.
            File.WriteAllBytes(localURL, bytes);
        }
        catch (IOException ioEx)
        {
            ErrorWindow.CreateErrorWindow(diskIOError, "There was an error writing to the disk.",
                WindowCode.DiskIOError, 100);
            throw ioEx;
        }
        catch (Exception ex)
        {
            ErrorWindow.CreateErrorWindow("Generic write error", "There was an error writing to the disk.",
                WindowCode.DiskGenericWriteError, 100);
            throw ex;
        }
    }

    bool CreateDirectory(string path)
    {
        try
        {
            if (Debug.isDebugBuild && DebugDisk)
                Debug.Log("Trying to create directory at:\n" + path);
            // Directory.CreateDirectory builds every missing level of the path and does nothing if
            // the directory already exists.
            Directory.CreateDirectory(path);
        }
        catch (UnauthorizedAccessException vEx)
        {
            ErrorWindow.CreateErrorWindow("Disk Access Error", "There was an error writing to the disk.",
                WindowCode.DiskAccessError, 100);
            throw vEx;
        }
        catch (IOException ioEx)
        {
            ErrorWindow.CreateErrorWindow(diskIOError, "There was an error writing to the disk.",
                WindowCode.DiskIOError, 100);
            throw ioEx;
        }

        // Failures that throw never reach this check, so false is returned only when creation
        // raised nothing but the directory is still absent.
        if (Directory.Exists(path))
        {
            if (Debug.isDebugBuild && DebugDisk)
                Debug.Log("Directory is made:\n" + path);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void ClearXMLFiles()
    {
        // Only files directly in persistentDataPath are listed, so XML files in subfolders are
        // kept.
        var filePaths = Directory.GetFiles(Application.persistentDataPath);

        // The match ignores case, so "data.XML" is deleted too.
        var xmlFiles = filePaths.Where(s => s.EndsWith(".xml", true, System.Globalization.CultureInfo.CurrentCulture));
        foreach (var file in xmlFiles)
            try
            {
                // An IOException on one file is logged and the remaining files are still tried;
                // any other exception type ends the loop.
                File.Delete(file);
            }
            catch (IOException ioEx)
            {
                Debug.LogError("Error removing file:\n" + ioEx.Message);
            }
    }

    public void DeleteFile(params string[] localURLs)
    {
        foreach (var file in localURLs)
        {
            // Missing paths are skipped without a message. The first failing delete logs and
            // rethrows, so with (a, b, c) a failure on b leaves c untouched.
            if (!File.Exists(file))
                continue;

            try
            {
                File.Delete(file);
            }
            catch (IOException ioEx)
            {
                Debug.LogErrorFormat("IOException\nFile: {0}\nCause: {1}", file, ioEx.Message);
                throw ioEx;
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("General Exception\nfile: {0}\nCause: {1}", file, ex);
                throw ex;
            }
        }
    }

    public void DeleteFolder(string localURL)
    {
        if (!Directory.Exists(localURL))
            return;

        try
        {
            // The recursive delete removes the folder with all its contents; a folder that does
            // not exist has already returned above.
            Directory.Delete(localURL, true);
        }
        catch (IOException ioEx)
        {
            Debug.LogErrorFormat("IOException\nFolder: {0}\nCause: {1}", localURL, ioEx.Message);
            throw ioEx;
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("General Exception\nFolder: {0}\nCause: {1}", localURL, ex);
            throw ex;
        }
    }

    public void PurgeCache()
    {
        Downloader.CancelAll();

        // delete directories at first
        var directories = Directory.GetDirectories(Application.persistentDataPath);

        foreach (var directory in directories)
        {
            // A top-level folder named exactly "Unity" (the match is case-sensitive) is skipped
            // along with everything inside it.
            if (Path.GetFileName(directory).Equals("Unity"))
                continue;

            // Only files are removed; the folders themselves, nested ones included, stay behind
            // empty.
            var files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
            foreach (var file in files)
                try
                {
                    File.Delete(file);
                }
                catch (IOException ioEx)
                {
                    Debug.LogError("Error Clearing Cache:\n" + ioEx.Message);
                }
        }

        // then delete files
        var filePaths = Directory.GetFiles(Application.persistentDataPath);

        // Top-level files are deleted next, with the same log-and-continue handling for
        // IOException.
        foreach (var file in filePaths)
            try
            {
                File.Delete(file);
            }
            catch (IOException ioEx)
            {
                Debug.LogError("Error Clearing Cache:\n" + ioEx.Message);
            }

        if (Debug.isDebugBuild)
            Debug.Log("<color=red>Cache purged.</color>");
    }

    /// <summary>
    /// A static copy of PurgeCache that needs no Cache instance. It cancels downloads only while
    /// the application is playing, and deletes the same files either way.
    /// </summary>
    public static void PurgeCacheEditor()
    {
        if (Application.isPlaying)
            Downloader.CancelAll();

        // delete directories at first
        var directories = Directory.GetDirectories(Application.persistentDataPath);

        foreach (var directory in directories)
        {
            if (Path.GetFileName(directory).Equals("Unity"))
                continue;

            var files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
            foreach (var file in files)
                try
                {
                    File.Delete(file);
                }
                catch (IOException ioEx)
                {
                    Debug.LogError("Error Clearing Cache:\n" + ioEx.Message);
                }
        }

        // then delete files
        var filePaths = Directory.GetFiles(Application.persistentDataPath);

        foreach (var file in filePaths)
            try
            {
                File.Delete(file);
            }
            catch (IOException ioEx)
            {
                Debug.LogError("Error Clearing Cache:\n" + ioEx.Message);
            }

        if (Debug.isDebugBuild)
            Debug.Log("<color=red>Cache purged.</color>");
    }
}
