/*
 * Finds byte-identical files that share a name across archives. The (name, archive, file) tuples
 * are grouped by name, ignoring case. Within each group the first remaining entry is compared
 * against the rest with AreFilesIdentical, and a result is recorded when it has matches. That
 * entry and its matches are then dropped before the next pass. AreFilesIdentical returns early on
 * a size mismatch and otherwise compares the two streams chunk by chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.W3D;
using IxriNo.W3D.Mix;

namespace IxriNo.W3DEx.Analysers
{
    /// <summary>
    /// Shared duplicate detection used by the texture, model and sound analysers.
    /// </summary>
    public static class FilesAnalyserCommon
    {
        internal static IReadOnlyList<DuplicateFileAnalysisResult> IdentifyDuplicateFiles(IReadOnlyList<(string, MixArchive, MixArchiveFileBase)> allFiles)
        {
            var result = new List<DuplicateFileAnalysisResult>();

            // Grouping uses the caller's Item1 key ignoring case, so "Tank" and "tank" fall into
            // one candidate list.
            var duplicateCandidates = allFiles
                .GroupBy(t => t.Item1, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Select(x => (x.Item2, x.Item3)).ToList());

            foreach (var dupeCandidateEntry in duplicateCandidates)
            {
                var potentialDupes = dupeCandidateEntry.Value.ToList();

                // Example: for group [A, B, C] where only A equals C, pass one reports A with C
                // and removes both; pass two leaves B alone with nothing to report. Each file
                // therefore lands in at most one result.
                while (potentialDupes.Count > 0)
                {
                    var (archive, file) = potentialDupes[0];

                    var dupeIndices = new List<int>();

                    // Check identical files
                    for (int i = 1; i < potentialDupes.Count; i++)
                    {
                        if (AreFilesIdentical(file, potentialDupes[i].Item2))
                            dupeIndices.Add(i);
                    }

                    // add analyses results
                    if (dupeIndices.Count > 0)
                    {
                        // The first entry leads the copies list, and each copy is written as
                        // archive filename, colon, file name.
                        var copies = new List<string> { archive.Filename + ":" + file.FileName };
                        copies.AddRange(dupeIndices.Select(di => potentialDupes[di]).Select(pd => pd.Item1.Filename + ":" + pd.Item2.FileName));
                        result.Add(new DuplicateFileAnalysisResult(file.FileName, copies));
                    }

                    // Remove all potential dupes that already have been checked
                    foreach (var i in dupeIndices.Select(i => i).Reverse())
                    {
                        potentialDupes.RemoveAt(i);
                    }
                    potentialDupes.RemoveAt(0);
                }
            }

            return result;
        }


        internal static bool AreFilesIdentical(MixArchiveFileBase file1, MixArchiveFileBase file2)
        {
            // Files of different sizes cannot match, so neither stream has to be opened.
            if (file1.FileSize != file2.FileSize)
                return false;

            using (var stream1 = file1.OpenRead())
            using (var stream2 = file2.OpenRead())
            {
                byte[] arr1 = new byte[10240];
                byte[] arr2 = new byte[arr1.Length];
                long remainingBytes = file1.FileSize;
                while (remainingBytes > 0)
                {
                    // A 25000-byte file is read as chunks of 10240, 10240 and 4520.
                    int len = (int)(remainingBytes > arr1.Length ? arr1.Length : remainingBytes);
                    stream1.ReadExactly(arr1, 0, len);
                    stream2.ReadExactly(arr2, 0, len);
                    remainingBytes -= len;
                    // On a short final chunk the bytes past len still hold the previous chunk,
                    // which already matched, so comparing whole arrays stays correct.
                    if (!arr1.SequenceEqual(arr2))
                        return false;
                }
            }
            return true;
        }
    }
}
