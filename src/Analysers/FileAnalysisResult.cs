/*
 * Holds the name of an analysed file; a null name throws at construction, so Filename is never
 * null.
 */
using System;

namespace IxriNo.W3DEx.Analysers
{
    public class FileAnalysisResult
    {
        public string Filename { get; }

        public FileAnalysisResult(string filename)
        {
            this.Filename = filename ?? throw new ArgumentNullException(nameof(filename));
        }
    }
}
