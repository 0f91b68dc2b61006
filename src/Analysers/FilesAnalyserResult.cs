/*
 * Holds an analyser's unused, missing and duplicate lists and writes them as a UTF-8 text report
 * with three headed sections, each separated by two blank lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxriNo.W3DEx.Analysers
{
    public class FilesAnalyserResult
    {
        public IReadOnlyList<FileAnalysisResult> UnusedFiles { get; }
        public IReadOnlyList<MissingFileAnalysisResult> MissingFiles { get; }
        public IReadOnlyList<DuplicateFileAnalysisResult> DuplicateFiles { get; }

        public FilesAnalyserResult(IReadOnlyList<FileAnalysisResult> unusedFiles, IReadOnlyList<MissingFileAnalysisResult> missingFiles, IReadOnlyList<DuplicateFileAnalysisResult> duplicateFiles)
        {
            UnusedFiles = unusedFiles;
            MissingFiles = missingFiles;
            DuplicateFiles = duplicateFiles;
        }


        public void PrintReport(Stream destination)
        {
            // leaveOpen is true, so disposing the writer flushes the text but leaves the caller's
            // stream open.
            using (var writer = new StreamWriter(destination, Encoding.UTF8, 1024, true))
            {
                writer.WriteLine("List of all unused files;");
                foreach (var file in UnusedFiles)
                    writer.WriteLine(file.Filename);

                writer.WriteLine();
                writer.WriteLine();
                writer.WriteLine("List of all missing files;");
                foreach (var file in MissingFiles)
                {
                    writer.WriteLine(file.Filename);
                    // Each missing file is followed by an indented line naming every referrer,
                    // joined with commas.
                    writer.WriteLine("    Used By: " + String.Join(", ", file.ReferencedBy));
                }

                writer.WriteLine();
                writer.WriteLine();
                writer.WriteLine("List of all duplicate files;");
                foreach (var file in DuplicateFiles)
                {
                    writer.WriteLine(file.Filename);
                    // Copies arrive already formatted as archive:file, the first being the copy
                    // that the others matched.
                    writer.WriteLine("    Copies: " + String.Join(", ", file.Copies));
                }
            }
        }
    }
}
