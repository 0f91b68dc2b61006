/*
 * Wraps one archive entry for display, reading its name and size from the entry on each access; a
 * null entry throws at construction, so neither property meets a null entry.
 */
using System;
using IxriNo.UIToolkit;
using IxriNo.W3D.Mix;

namespace IxriNo.W3DEx.ViewModels
{
    public class MixArchiveFileViewModel : ViewModelBase
    {
        public MixArchiveFileBase ArchiveFile { get; }

        public string Name => this.ArchiveFile.FileName;

        public long Size => this.ArchiveFile.FileSize;

        public MixArchiveFileViewModel(MixArchiveFileBase archiveFile)
        {
            this.ArchiveFile = archiveFile ?? throw new ArgumentNullException(nameof(archiveFile));
        }
    }
}
