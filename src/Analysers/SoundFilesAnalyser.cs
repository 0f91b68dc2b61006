/*
 * Audits .wav and .mp3 entries the same way model files are audited, except that names keep their
 * extension. A reference must therefore match both name and extension, ignoring case. Only
 * references of type Sound count, and no hardcoded names or exclusions apply. The output has
 * unused archive sounds, referenced names found in no archive, and byte-identical same-named
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.W3D;
using IxriNo.W3D.Mix;

namespace IxriNo.W3DEx.Analysers
{
    public static class SoundFilesAnalyser
    {
        static bool IsSoundFilename(string filename)
        {
            // A null name gives false, and any extension other than these two is ignored.
            return filename != null && (filename.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) || filename.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase));
        }

        public static FilesAnalyserResult AnalyseSoundFiles(List<MixArchive> archives, IReadOnlyList<FileReference> fileReferences)
        {
            var allSoundFiles = archives
                .SelectMany(a => a.MixFiles
                .Where(f => IsSoundFilename(f.FileName))
                .Select(f => (f.FileName, a, f)))
                .ToList();

            var duplicateFiles = FilesAnalyserCommon.IdentifyDuplicateFiles(allSoundFiles);
            var usedSoundFiles = EvaluateUsages(fileReferences);

            var unusedFiles = allSoundFiles
                .Where(t => !usedSoundFiles.ContainsKey(t.Item1))
                .Select(t => new FileAnalysisResult(t.Item3.FileName))
                .ToList();
            // A referenced name is missing when no archive sound has the same full name.
            var missingFiles = usedSoundFiles
                .Where(ut => !allSoundFiles.Select(t => t.Item1).Any(t => String.Equals(ut.Key, t, StringComparison.OrdinalIgnoreCase)))
                .Select(mt => new MissingFileAnalysisResult(mt.Key, mt.Value))
                .ToList();

            return new FilesAnalyserResult(unusedFiles, missingFiles, duplicateFiles);
        }

        static IReadOnlyDictionary<string, IReadOnlyList<string>> EvaluateUsages(IReadOnlyList<FileReference> fileReferences)
        {
            var usedFiles = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);

            void AddFileUsage(string filename, string usage)
            {
				// The first usage creates the list and later ones append to it, so two references
				// to "shot.wav" give one key with two referrers.
				if (usedFiles.TryGetValue(filename, out var usages))
				{
					(usages as List<string>)?.Add(usage);
				}
				else
				{
					usages = new List<string> { usage };
					usedFiles.Add(filename, usages);
				}
			}

			// evaluate "real" file references
			foreach (var fr in fileReferences.Where(fr => fr.ReferenceType == FileReferenceType.Sound))
			{
				AddFileUsage(fr.Filename, fr.ReferencedBy);
			}

            return usedFiles;
        }

    }
}
