using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DownloadUtil
{
    /// <summary>
    /// Read once per frame only by DownloadPhoto and DownloadStereoPhoto; while it is true they
    /// report UserCancel and stop.
    /// </summary>
    private static bool cancelFlag = false;
    private static bool DebugDownloader;

    /// <summary>
    /// Seconds allowed for texture, photo and thumbnail downloads; at 60 frames per second each
    /// frame subtracts about 0.0167, so roughly 3000 frames pass before the timeout.
    /// </summary>
    static readonly float timeoutTime = 50.0f;
    /// <summary>
    /// Shorter limit used only by DownloadXmlDocument.
    /// </summary>
    private static readonly float timeoutXmlDownload = 10f;
    
    /// <summary>
    /// Downloads a texture synchronously, only when running in the editor
    /// </summary>
    /// <param name="url"></param>
    /// <param name="texture"></param>
    /// <returns></returns>
    public static bool DownloadTextureEditor(string url, out Texture2D texture)
    {
        texture = null;

        //Editor support
        if (!Application.isEditor) return false;

        url = url.Replace(" ", "%20");

        using WWW textureWWW = new WWW(url);

        // Blocks the calling thread until WWW reports done, with no timeout.
        while (!textureWWW.isDone)
        {
            //Just wait
        }

        if (string.IsNullOrEmpty(textureWWW.error))
        {
            texture = textureWWW.texture;

            // A null texture falls through to the log and a false result, the same as an error.
            if (texture != null)
            {
                return true;
            }
        }

        Debug.Log("Got error downloading texture: " + textureWWW.error + " from URL " + url);

        return false;
    }


    /// <summary>
    /// Just return a single loaded texture based on URL
    /// 
    /// Does not dispose or destroy itself. Use with caution
    /// </summary>
    /// <param name="url"></param>
    /// <param name="textureSet"></param>
    /// <returns></returns>
    public static IEnumerator DownloadTexture(string url, List<Texture2D> textureSet ,bool local)
    {
        if (Debug.isDebugBuild && DebugDownloader)
            Debug.Log("Downloading Texture: " + url);

        if (local)
        {
            url = "file:///" + url;
        }

        using (WWW textureWWW = new WWW(url))
        {
            float timeout = timeoutTime;

            while (!textureWWW.isDone)
            {

                // Time.deltaTime is scaled time, so the countdown stands still while
                // Time.timeScale is 0.
                timeout -= Time.deltaTime;

                if(timeout <= 0)
                {
                    Debug.LogError("Timed out");
                    // On timeout nothing is added to textureSet, so a caller can tell failure only
                    // by the list not growing.
                    yield break;
                }

                yield return null;
            }

            if (string.IsNullOrEmpty(textureWWW.error))
            {

                Texture2D texture = textureWWW.texture;

                // The texture goes into the caller's list, which keeps it; nothing here destroys
                // it.
                textureSet.Add(texture);

                texture.name = url;

                if (Debug.isDebugBuild && DebugDownloader)
                    Debug.Log("Done Downloading Texture");
            }
            else
            {
                Debug.LogError(textureWWW.error);
            }
        }
    }


    /// <summary>
    /// Every exit calls status exactly once: WebException on timeout or error, UserCancel on
    /// cancelFlag, Success after the texture is added. Both callbacks are invoked without null
    /// checks, so both must be supplied.
    /// </summary>
    public static IEnumerator DownloadPhoto(string url, List<Texture2D> Photo, Action<float> updateProgress ,bool local, Action<DownloaderStatus> status)
    {
        if (Debug.isDebugBuild && DebugDownloader)
            Debug.Log("Downloading Photo: " + url);

        if (local) 
        {
            url = "file:///" + url;
            Debug.Log(url);
        }

        using (WWW textureWWW = new WWW(url))
        {
            float timeout = timeoutTime;

            while (!textureWWW.isDone)
            {

                // Progress is reported before the timeout and cancel checks, so the last value
                // before a failure still arrives.
                updateProgress(textureWWW.progress);
                  
                timeout -= Time.deltaTime;


                if (timeout <= 0)
                {
                    Debug.LogError("Timed out");
                    status(DownloaderStatus.WebException);
                    yield break;
                }

                if (cancelFlag) 
                {
                    status(DownloaderStatus.UserCancel);
                    yield break;
                }
                
                yield return null;
            }

            // The loop ends without reporting its final progress, so this call delivers the
            // finished value.
            updateProgress(textureWWW.progress);

            yield return null;
            
                if (string.IsNullOrEmpty(textureWWW.error))
                {
                    Texture2D texture = textureWWW.texture;

                    texture.name = url;

                    Photo.Add(texture);


                    if (Debug.isDebugBuild && DebugDownloader)
                        Debug.Log("Done Downloading Texture");
                }
                else
                {
                    Debug.LogError(textureWWW.error);
                    status(DownloaderStatus.WebException);
                    yield break;
                }
        }

        status(DownloaderStatus.Success);
    }

    
    /// <summary>
    /// Downloads the two URLs one after the other, so textures land in textureSet in URL order.
    /// </summary>
    public static IEnumerator DownloadStereoPhoto(List<string> urls,List<Texture2D> textureSet, Action<float, int, int> updateProgress, bool local, Action<DownloaderStatus> status)
    {
        // Any count other than 2 stops here without calling status.
        if (urls.Count != 2) 
        {
            Debug.LogError("URL miscount, counted: " + urls.Count + "\nInput needs 2 urls");
            yield break;
        }

        for (int i = 0; i < urls.Count; i++)
        {
            string url = urls[i];

            if (Debug.isDebugBuild && DebugDownloader)
                Debug.Log("Downloading Photo: " + url);

            if (local)
            {
                url = "file:///" + url;
            }

            using (WWW textureWWW = new WWW(url))
            {
                float timeout = timeoutTime;

                while (!textureWWW.isDone)
                {
                    // Progress carries the image index and total; halfway through the second image
                    // arrives as (0.5, 1, 2).
                    updateProgress(textureWWW.progress, i, urls.Count);

                    timeout -= Time.deltaTime;


                    if (timeout <= 0)
                    {
                        Debug.LogError("Timed out");
                        status(DownloaderStatus.WebException);
                        yield break;
                    }

                    if (cancelFlag)
                    {
                        status(DownloaderStatus.UserCancel);
                        yield break;
                    }

                    yield return null;
                }



               

                if (string.IsNullOrEmpty(textureWWW.error))
                {
                    Texture2D texture = textureWWW.texture;

                    textureSet.Add(texture);

                    texture.name = url;

                    if (Debug.isDebugBuild && DebugDownloader)
                        Debug.Log("Done Downloading Texture");
                }
                else
                {
                    // A failure on the second URL leaves the first texture already in textureSet.
                    status(DownloaderStatus.WebException);
                    yield break;
                }
            }
        }

        // Reached only after both textures were added.
        status(DownloaderStatus.Success);
    }



/// <summary>
/// Downloads a thumbnail for the given URL. If a thumbnail image is assigned, apply the texture to that image.
/// 
/// Does not dispose or destroy itself. Use with caution
/// </summary>
/// <param name="url"></param>
/// <param name="thumbnailImage"></param>
/// <returns></returns>
public static IEnumerator DownloadThumbnail(string url, RawImage thumbnailImage, bool local)
    {
        // Without a target image nothing is downloaded.
        if (thumbnailImage == null) yield break;

        if (Debug.isDebugBuild && DebugDownloader)
            Debug.Log("Downloading Texture: " + url);

        if (local)
        {
            url = "file:///" + url;
        }

        using (WWW thumbnailWWW = new WWW(url))
        {
            float timeout = timeoutTime;
            while (!thumbnailWWW.isDone)
            {
                timeout -= Time.deltaTime;
                if (timeout <= 0)
                {
                    Debug.LogError("Timed out");
                    yield break;
                }
                yield return null;
            }

            if (string.IsNullOrEmpty(thumbnailWWW.error))
            {
                // Checked again because the image can be destroyed during the frames spent
                // waiting, and Unity's null comparison catches a destroyed object.
                if (thumbnailImage != null)
                {
                    thumbnailImage.texture = thumbnailWWW.texture;
                    thumbnailImage.texture.name = url;
                }

                if (Debug.isDebugBuild && DebugDownloader)
                    Debug.Log("Done Downloading Thumbnail");
            }
            else
            {
                Debug.LogError(url + "\n" + thumbnailWWW.error);
            }
        }   
        yield return null;

    }

    /// <summary>
    /// static WWW based download for the editor
    /// </summary>
    /// <param name="url"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool DownloadTextDocumentEditor(string url, out string result)
    {
        // The URL is escaped before the editor check, and result stays empty on every false
        // return.
        url = Uri.EscapeUriString(url);
        result = string.Empty;

        if (!Application.isEditor) return false;

        using WWW textDocumentWWW = new WWW(url);

        while (!textDocumentWWW.isDone)
        {
            //Just wait
        }

        if (string.IsNullOrEmpty(textDocumentWWW.error))
        {
            result = textDocumentWWW.text;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Downloads an xml Document and gives it as string to the provided method.
    /// Does not dispose or destroy itself. Use with caution
    /// </summary>
    /// <param name="url"></param>
    /// <param name="insertString"></param>
    /// <returns></returns>
    public static IEnumerator DownloadXmlDocument(string url, Action<string> insertString, bool local = false)
    {
        if (Debug.isDebugBuild && DebugDownloader)
        {
            Debug.Log("Downloading XML from:\n" + url);
        }

        if (local)
        {
            url = "file:///" + url;
        }


        using (WWW xmlDocWWW = new WWW(url))
        {
            float timeOut = timeoutXmlDownload;

            while (!xmlDocWWW.isDone)
            {
                timeOut -= Time.deltaTime;
                // Unlike the texture loops, an error seen while the request is still running ends
                // the wait at once.
                if (timeOut <= 0 || !String.IsNullOrEmpty(xmlDocWWW.error))
                {
                    Debug.LogError("Timed out or errored\n" + url);
                    yield break;
                }
                yield return null;
            }

            if (String.IsNullOrEmpty(xmlDocWWW.error))
            {
                // insertString receives the whole response text; it is not called on timeout or
                // error.
                insertString(xmlDocWWW.text);
                yield return null;
            }
            else
            {
                Debug.LogError(xmlDocWWW.error);
            }
        }
    }
}
