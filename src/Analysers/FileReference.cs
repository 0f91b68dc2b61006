/*
 * Records that one file is referenced by another, along with the kind of reference; both names are
 * required and a null one throws ArgumentNullException at construction.
 */
using System;

namespace IxriNo.W3DEx.Analysers
{
    public class FileReference
    {
        public string Filename { get; }

        public FileReferenceType ReferenceType { get; }

        public string ReferencedBy { get; }

        public FileReference(string filename, FileReferenceType referenceType, string referencedBy)
        {
            this.ReferenceType = referenceType;
            this.Filename = filename ?? throw new ArgumentNullException(nameof(filename));
            this.ReferencedBy = referencedBy ?? throw new ArgumentNullException(nameof(referencedBy));
        }
    }
}
