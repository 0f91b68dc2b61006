/*
 * Adds to a file result the names of whatever referenced that missing file, and rejects a null
 * list.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.W3DEx.Analysers
{
    public class MissingFileAnalysisResult: FileAnalysisResult
    {
        public IReadOnlyList<string> ReferencedBy { get; }

        public MissingFileAnalysisResult(string filename, IReadOnlyList<string> referencedBy) : base(filename)
        {
            ReferencedBy = referencedBy ?? throw new ArgumentNullException(nameof(referencedBy));
        }
    }
}
