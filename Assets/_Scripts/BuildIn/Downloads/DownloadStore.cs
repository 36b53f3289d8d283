/*
 * Keeps two static registries of downloaders, one keyed by content ID and one by descriptor
 * string, so existing downloads can be found again. Announce adds an entry, the getters look it
 * up, and Denounce removes it by key or by downloader.
 */
using System.Collections.Generic;
using System.Linq;

using PrivaNia.Downloads;

namespace Downloads
{
    public static class DownloadStore
    {
        private static readonly Dictionary<int, Downloader> IDList = new Dictionary<int, Downloader>();
        private static readonly Dictionary<string, Downloader> DescriptorList = new Dictionary<string, Downloader>();

        public static void Announce(Downloader downloader, string descriptor)
        {
            // A key already present keeps its first downloader; later announcements with that key
            // are ignored.
            if (!DescriptorList.ContainsKey(descriptor))
            {
                DescriptorList.Add(descriptor, downloader);
            }
        }

        public static void Announce(Downloader downloader, int vrContentID)
        {
            if (!IDList.ContainsKey(vrContentID))
            {
                IDList.Add(vrContentID, downloader);
            }
        }

        public static Downloader GetByID(int id)
        {
            Downloader downloader;
            // Returns null when the ID is not registered.
            return IDList.TryGetValue(id, out downloader) ? downloader : null;
        }

        public static Downloader GetByDescriptor(string descriptor)
        {
            Downloader downloader;
            return DescriptorList.TryGetValue(descriptor, out downloader) ? downloader : null;
        }

        public static void Denounce(Downloader downloader)
        {
            // When nothing matches, FirstOrDefault returns a default pair whose Value is null,
            // which the check below treats as not found.
            KeyValuePair<string, Downloader> descr = DescriptorList.FirstOrDefault(pair => pair.Value == downloader);
            // If the downloader is found in the descriptor list, the ID list is left unchanged, so
            // a downloader registered under both kinds of key keeps its ID entry.
            if (descr.Value != null)
            {
                // Was in Descriptor list
                DescriptorList.Remove(descr.Key);
            }
            else
            {
                KeyValuePair<int, Downloader> id = IDList.FirstOrDefault(pair => pair.Value == downloader);
                if (id.Value != null)
                {
                    IDList.Remove(id.Key);
                }
            }
        }

        public static void Denounce(int id)
        {
            // Removing a key that is not present does nothing.
            IDList.Remove(id);
        }

        public static void Denounce(string descriptor)
        {
            DescriptorList.Remove(descriptor);
        }
    }
}
