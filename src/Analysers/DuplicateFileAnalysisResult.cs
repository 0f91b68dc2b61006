/*
 * Pairs an analysed file name with the list of its copies; the list is stored as given, with no
 * checks.
 */
using System.Collections.Generic;

namespace IxriNo.W3DEx.Analysers
{
    public class DuplicateFileAnalysisResult : FileAnalysisResult
    {
        public IReadOnlyList<string> Copies { get; }

        public DuplicateFileAnalysisResult(string filename, IReadOnlyList<string> copies) : base(filename)
        {
            this.Copies = copies;
        }
    }
}
