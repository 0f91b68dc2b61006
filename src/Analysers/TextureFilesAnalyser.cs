/*
 * Reports texture files in MIX archives that nothing references, textures that are referenced but
 * absent from every archive, and textures that share a name. Archive entries and references are
 * both keyed by filename without extension and compared case-insensitively. A usage map is built
 * from the texture references plus built-in engine and interface names, then checked against the
 * archive entries in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using IxriNo.W3D.Mix;
using System.IO;
using System;
using IxriNo.W3D;

namespace IxriNo.W3DEx.Analysers
{
    public enum FileReferenceType { Texture, Sound, Model }

    public static class TextureFilesAnalyser
    {
        private static bool IsTextureFilename(string filename) =>
            filename != null && (filename.EndsWith(".tga", StringComparison.OrdinalIgnoreCase) ||
            filename.EndsWith(".dds", StringComparison.OrdinalIgnoreCase) ||
            filename.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
            filename.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
            filename.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));

        public static FilesAnalyserResult AnalyseTextureFiles(List<MixArchive> archives, IReadOnlyList<FileReference> fileReferences)
        {
            // Each tuple holds the extensionless key, the owning archive and the entry, so
            // "grass.tga" and "grass.dds" both key as "grass".
            var allTextures = archives.SelectMany(a => a.MixFiles.Where(f => IsTextureFilename(f.FileName)).Select(f => (StripFileNameExtension(f.FileName), a, f))).ToList();

            // Identify files with the same filename
            var duplicateFiles = FilesAnalyserCommon.IdentifyDuplicateFiles(allTextures);

            // Evaluate file usage
            var usedTextures = EvaluateTextureUsages(fileReferences);

            // Analyse the texture references' existence
            var unusedFiles = allTextures.Where(t => !usedTextures.ContainsKey(t.Item1)).Select(t => new FileAnalysisResult(t.Item3.FileName)).ToList();
            // A used name that matches no archive key is reported as missing, together with the
            // list of what referenced it.
            var missingFiles = usedTextures.Where(ut => !allTextures.Select(t => t.Item1).Any(t => string.Equals(ut.Key, t, System.StringComparison.OrdinalIgnoreCase))).Select(mt => new MissingFileAnalysisResult(mt.Key, mt.Value)).ToList();

            return new FilesAnalyserResult(unusedFiles, missingFiles, duplicateFiles);
        }

        private static IReadOnlyDictionary<string, IReadOnlyList<string>> EvaluateTextureUsages(IReadOnlyList<FileReference> fileReferences)
        {
            // Case-insensitive keys let "Grass" and "grass" share one entry and one usage list.
            var usedTextures = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);

            void AddTextureUsage(string textureName, string usage)
            {
                // Stripping here lets a reference to "grass.dds" count as a use of an archived
                // "grass.tga".
                textureName = StripFileNameExtension(textureName);

                if (usedTextures.TryGetValue(textureName, out var usages))
                {
                    if (!(usages is List<string> list)) return;
                    list.Add(usage);
                }
                else
                {
                    usages = new List<string> { usage };
                    usedTextures.Add(textureName, usages);
                }
            }

            foreach (var tex in fileReferences.Where(fr => fr.ReferenceType == FileReferenceType.Texture))
                AddTextureUsage(tex.Filename, tex.ReferencedBy);

            // Add hardcoded (built-in) textures to the mapping
            foreach (var engineTexture in HardcodedData.EngineTextures)
                AddTextureUsage(engineTexture, "hardcoded:engine");
            // Built-in names count as used, so they are never reported unused, but they are
            // reported missing when no archive holds them.
            foreach(var interfaceTexture in HardcodedData.InterfaceTextures)
               AddTextureUsage(interfaceTexture, "hardcoded:interface");

            return usedTextures;
        }

        /// <summary>
        /// Names without a dot, and null, pass through unchanged; otherwise any directory part is
        /// dropped along with the extension.
        /// </summary>
        private static string StripFileNameExtension(string filename) =>
            (filename == null || !filename.Contains(".")) ? filename : Path.GetFileNameWithoutExtension(filename);
    }
}
