/*
 * Loads SubRip subtitle text from a web URL or a local cache file, normalises it to BOM-free text
 * with LF line endings, and parses it into timed entries looked up by playback position.
 * DownloadWeb fetches, cleans and parses the text, and caches it only when at least one entry
 * parsed. DownloadLocal reads the cache path synchronously. Both end in ReadSourceString, which
 * appends to the entries list that every lookup reads.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class Subtitle
{
    public const string SubtitleFileExtension = ".srt";

    /// <summary>
    /// StartTime and EndTime are offsets from DateTime's zero value, not calendar times, so their
    /// Ticks compare directly with a playback position built the same way.
    /// </summary>
    public struct SubEntry
    {
        public int ID;
        public System.DateTime StartTime;
        public System.DateTime EndTime;
        public string Text;
    }
    private System.Collections.Generic.List<SubEntry> entries = new System.Collections.Generic.List<SubEntry>();

    private string _localURL;
    private string _webURL;

    private string sourceString = string.Empty;

    public Subtitle(string webURL, string localURL)
    {
        _localURL = localURL;
        _webURL = webURL;
    }

    public IEnumerator DownloadWeb()
    {
        UnityEngine.Debug.Log("Trying to download from URL:\n" + _webURL);

        string srtFileText = string.Empty;

        using (WWW fileStream = new WWW(_webURL))
        {
            // Polls once per frame; an error reported while the request is still running ends the
            // coroutine without parsing or caching anything.
            while (!fileStream.isDone)
            {
                if (!string.IsNullOrEmpty(fileStream.error))
                {
                    UnityEngine.Debug.LogError(fileStream.error);
                    yield break;
                }
                yield return null;
            }

            srtFileText = GetUTF8WithoutBom(fileStream.text);
        }

        try
        {
            using (var reader = new StringReader(srtFileText))
            {
                sourceString = reader.ReadToEnd();
                sourceString = GetWithoutCLEndings(sourceString);
            }
        }
        catch (System.Exception ex)
        {

            UnityEngine.Debug.LogError("Could not download subtitle with URL:\n" + _webURL);
            UnityEngine.Debug.LogError(ex);
            yield break;
        }

        ReadSourceString();

        // Text that parsed into no entries is not cached, so IsCached stays false and the next
        // attempt downloads again.
        if (!IsValid || string.IsNullOrEmpty(sourceString))
            yield break;

        Manager<Cache>.Instance.WriteToDisk(_localURL, sourceString);
    }

    /// <summary>
    /// A string starting with U+FEFF encodes to exactly the UTF-8 preamble bytes, so when the first
    /// bytes match, decoding the rest drops the mark; strings shorter than the preamble or not
    /// starting with it come back unchanged.
    /// </summary>
    string GetUTF8WithoutBom(string inputString)
    {
        var preamble = Encoding.UTF8.GetPreamble();
        var bytes = Encoding.UTF8.GetBytes(inputString);
        int preambleLength = preamble.Length;

        if (bytes.Length < preambleLength)
            return inputString;

        for (int i = 0; i < preambleLength; i++)
        {
            if (preamble[i] != bytes[i])
            {
                return inputString;
            }
        }

        return Encoding.UTF8.GetString(bytes, preambleLength, bytes.Length - preambleLength);
    }

    string GetWithoutCLEndings(string inputString)
    {
        return inputString.Contains("\r\n") ? inputString.Replace("\r\n", "\n") : inputString;
    }

    public void DownloadLocal()
    {
        if (!File.Exists(_localURL) || string.IsNullOrEmpty(_localURL))
            return;

        try
        {
            sourceString = System.IO.File.ReadAllText(_localURL);
            // A file still holding CRLF endings is rewritten once in normalised form, so later
            // loads skip this step.
            if (sourceString.Contains("\r\n"))
            {
                sourceString = GetWithoutCLEndings(sourceString);
                Manager<Cache>.Instance.WriteToDisk(_localURL, sourceString);
            }
            ReadSourceString();
        }
        catch (System.Exception e)
        {
            if (UnityEngine.Debug.isDebugBuild)
                UnityEngine.Debug.Log(e);
        }

    }

    void ReadSourceString()
    {
        if (string.IsNullOrEmpty(sourceString))
            return;

        // Blocks are separated by two or more consecutive line feeds, which relies on the CRLF
        // normalisation both loaders perform.
        string[] blocks = Regex.Split(sourceString, "(?:\\n){2,}");
        foreach (string block in blocks)
        {
            try
            {
                string[] lines = block.Split(System.Environment.NewLine.ToCharArray());

                int id = int.Parse(lines[0].Trim());

                string valueLine = lines[1].Trim();
                // Split treats '-' and '>' each as a separator, so "00:00:01,000 --> 00:00:04,500"
                // yields "00:00:01,000 ", "", "" and " 00:00:04,500"; the start is at index 0 and
                // the end at index 3.
                string[] times = valueLine.Split("-->".ToCharArray());

                System.DateTime start = ParseStringToDateTime(times[0].Trim());
                System.DateTime end = ParseStringToDateTime(times[3].Trim());
                string text = string.Empty;

                for (int i = 2; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();

                    if (string.IsNullOrEmpty(line) || line == System.Environment.NewLine)
                        continue;

                    text = (string.IsNullOrEmpty(text)) ? line : (text + "\n" + line); //Multiline recognition
                }

                entries.Add(new SubEntry() { ID = id, StartTime = start, EndTime = end, Text = text });
            }
            catch (System.Exception e)
            {
                if (UnityEngine.Debug.isDebugBuild)
                    UnityEngine.Debug.LogWarning("SourceString is unreadable\n" + e);
            }
        }
    }

    public bool IsValid { get { return entries.Count != 0; } }

    public System.DateTime EndValue { get { return entries[entries.Count - 1].EndTime; } }



    /// <summary>
    /// Reads "hh:mm:ss,mmm": "01:02:03,450" splits on ':' into 01, 02 and "03,450"; seconds come
    /// from before the comma and milliseconds from after it, giving 1 h 2 min 3.45 s past
    /// DateTime's zero.
    /// </summary>
    private static System.DateTime ParseStringToDateTime(string value)
    {
        string[] mainTimes = value.Split(":".ToCharArray());
        string msValue = value.Substring(value.IndexOf(",") + 1, value.Length - value.IndexOf(",") - 1).Trim();

        System.DateTime time;
        time = new System.DateTime();

        time = time.AddHours(int.Parse(mainTimes[0].Trim()));
        time = time.AddMinutes(int.Parse(mainTimes[1].Trim()));
        time = time.AddSeconds(int.Parse(mainTimes[2].Split(",".ToCharArray())[0].Trim()));
        time = time.AddMilliseconds(int.Parse(msValue.Trim()));

        return time;
    }

    /// <summary>
    /// Returns the first entry whose start and end enclose the position, inclusive at both ends;
    /// with no match FirstOrDefault yields a default SubEntry whose Text is null, and a negative
    /// position returns an empty string.
    /// </summary>
    public string GetTextAtMilliseconds(int i)
    {
        if (i < 0)
            return string.Empty;

        System.DateTime time = new System.DateTime();
        time = time.AddMilliseconds(i);

        return entries.FirstOrDefault(e => time.Ticks >= e.StartTime.Ticks && time.Ticks <= e.EndTime.Ticks).Text;
    }


    public bool IsCached { get { return Manager<Cache>.Instance.IsAvailableFromDisk(_localURL); } }


}
