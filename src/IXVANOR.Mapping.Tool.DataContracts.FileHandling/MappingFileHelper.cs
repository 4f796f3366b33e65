using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVANOR.Mapping.Tool.DataContracts.FileHandling
{
    /// <summary>
    /// Finds the CAD files of one CAD id in a folder, not its subfolders: the files whose name
    /// without extension is the CAD id, ignoring case, and whose extension has a MappingFileType.
    /// </summary>
    public class MappingFileHelper
    {
        #region fields

        private static readonly Dictionary<string, MappingFileType> s_FileTypes = new Dictionary<string, MappingFileType>(StringComparer.OrdinalIgnoreCase)
        {
            { ".stp", MappingFileType.Step },
            { ".step", MappingFileType.Step },
            { ".dxf", MappingFileType.Dxf },
            { ".png", MappingFileType.Png }
        };

        private static readonly Dictionary<MappingFileType, string> s_MediaTypes = new Dictionary<MappingFileType, string>
        {
            { MappingFileType.Step, "model/step" },
            { MappingFileType.Dxf, "image/vnd.dxf" },
            { MappingFileType.Png, "image/png" }
        };

        private readonly string m_CadId;
        #endregion

        public MappingFileHelper(string cadId)
        {
            m_CadId = cadId;
        }

        /// <summary>
        /// The CAD id's files in the folder, ordered by name.
        /// </summary>
        public List<FileInfo> GetFiles(DirectoryInfo directory)
        {
            return directory.GetFiles()
                .Where(f => s_FileTypes.ContainsKey(f.Extension) && string.Equals(Path.GetFileNameWithoutExtension(f.Name), m_CadId, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.Name, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// The CAD id's files of one kind in the folder.
        /// </summary>
        public List<FileInfo> GetFiles(DirectoryInfo directory, MappingFileType fileType)
        {
            return GetFiles(directory).Where(f => s_FileTypes[f.Extension] == fileType).ToList();
        }

        public List<SolidConverterFileInfo> GetFileInfos(DirectoryInfo directory)
        {
            return GetFiles(directory).Select(f => new SolidConverterFileInfo
                {
                    FileName = f.Name,
                    FileType = s_FileTypes[f.Extension],
                    MediaType = s_MediaTypes[s_FileTypes[f.Extension]],
                    LastModified = f.LastWriteTimeUtc
                }).ToList();
        }
    }
}
