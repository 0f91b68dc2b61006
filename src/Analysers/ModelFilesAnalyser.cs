/*
 * Audits .w3d model entries across archives, keying each by its name without extension. Duplicates
 * come from the shared detector. Unused files are archive models that no model reference or
 * hardcoded interface model names, except names matching the human animation pattern. Missing
 * files are referenced names that match no archive model. All name comparisons ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxriNo.W3D;
using IxriNo.W3D.Mix;
using IxriNo.W3DEx.Analysers;

namespace IxriNo.W3DEx.Analysers
{
    public static class ModelFilesAnalyser
    {
        /// <summary>
        /// Anchored only at the start, so any text may follow; "h_a_ab12xyz" matches, while
        /// "h_ab_ab12" does not.
        /// </summary>
        private static readonly Regex cHumanAnimationRegex = new Regex("^h_[a-z]_[a-z0-9]{2,4}", RegexOptions.IgnoreCase);

        static bool IsModelFilename(string filename)
        {
            // A null name gives false rather than throwing.
            return filename?.EndsWith(".w3d", StringComparison.OrdinalIgnoreCase) == true;
        }

        static bool IsHumanAnimationModel(string filename)
        {
            return cHumanAnimationRegex.IsMatch(filename);
        }

        public static FilesAnalyserResult AnalyseModelFiles(List<MixArchive> archives, IReadOnlyList<FileReference> fileReferences)
        {
            var allModelFiles = archives
                .SelectMany(a => a.MixFiles
                .Where(f => IsModelFilename(f.FileName))
                .Select(f => (StripFileNameExtension(f.FileName), a, f)))
                .ToList();



            var duplicateFiles = FilesAnalyserCommon.IdentifyDuplicateFiles(allModelFiles);
            var usedModelFiles = EvaluateUsages(fileReferences);

            // Names matching the human animation pattern are never reported as unused, even
            // without any reference.
            var unusedFiles = allModelFiles
                .Where(t => !usedModelFiles.ContainsKey(t.Item1) && !IsHumanAnimationModel(t.Item1))
                .Select(t => new FileAnalysisResult(t.Item3.FileName))
                .ToList();
            // Each used name is checked by a linear scan over all archive models.
            var missingFiles = usedModelFiles
                .Where(ut => !allModelFiles.Select(t => t.Item1).Any(t => String.Equals(ut.Key, t, StringComparison.OrdinalIgnoreCase)))
                .Select(mt => new MissingFileAnalysisResult(mt.Key, mt.Value))
                .ToList();

            return new FilesAnalyserResult(unusedFiles, missingFiles, duplicateFiles);
        }


        static IReadOnlyDictionary<string, IReadOnlyList<string>> EvaluateUsages(IReadOnlyList<FileReference> fileReferences)
        {
            var usedFiles = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);

            void AddFileUsage(string filename, string usage)
            {
                // References are stripped just like archive names, so "tank.w3d" and "tank" count
                // as the same model.
                filename = StripFileNameExtension(filename);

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
            foreach (var fr in fileReferences.Where(fr => fr.ReferenceType == FileReferenceType.Model))
            {
                AddFileUsage(fr.Filename, fr.ReferencedBy);
            }

            // add hardcoded UI model files
            foreach(var model in HardcodedData.InterfaceModels)
            {
                // The interface models get "hardcoded:interface" as their referrer, so the
                // missing-files report shows where they came from.
                AddFileUsage(model, "hardcoded:interface");
            }

            return usedFiles;
        }

        /// <summary>
        /// Names without a dot, including null, come back unchanged. Otherwise any directory part
        /// is dropped as well, so "models/tank.w3d" becomes "tank".
        /// </summary>
        static string StripFileNameExtension(string filename)
        {
            if (filename?.Contains(".") == true)
                return Path.GetFileNameWithoutExtension(filename);
            return filename;
        }

    }
}
