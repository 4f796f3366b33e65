/*
 * Declares the contract of a CAM data service. Each operation has a blocking method and a
 * Task-returning twin with the same name plus Async and the same parameters. Reads return the
 * model types of the data contracts. TransferList and TransferListAsync are the only writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Models;

namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// Reads tools, tool lists, machines, system data and the CAD files of tools of a CAM data
    /// source, and writes tool lists to it. Connect must be called before any other member.
    /// </summary>
    public interface ICamDataService
    {
        bool IsConnected { get; }

        void Connect();

        bool IsToolAvailable(string toolId);

        Task<bool> IsToolAvailableAsync(string toolId);

        Tool GetTool(string toolId);

        Task<Tool> GetToolAsync(string toolId);

        /// <summary>
        /// The CAD id comes from Tool.AssetId. The file-type filter is optional and defaults to
        /// null.
        /// </summary>
        Stream GetFilePackage(string assetId, MappingFileType? fileTypeFilter = null);

        Task<Stream> GetFilePackageAsync(string assetId, MappingFileType? fileTypeFilter = null);

        /// <summary>
        /// Gives the name, kind, media type and last change of each CAD file of the id, not its
        /// content.
        /// </summary>
        List<SolidConverterFileInfo> GetFileInfos(string assetId);

        Task<List<SolidConverterFileInfo>> GetFileInfosAsync(string assetId);

        List<Tool> GetTools(RequestFilter requestFilter);

        Task<List<Tool>> GetToolsAsync(RequestFilter requestFilter);

        MappedToolList GetMappedToolList(string toolListId);

        Task<MappedToolList> GetMappedToolListAsync(string toolListId);

        /// <summary>
        /// The position is an int, like ToolListEntry.ListPosition.
        /// </summary>
        Tool GetToolMergedWithListMapping(string toolListId, int listPosition);

        Task<Tool> GetToolMergedWithListMappingAsync(string toolListId, int listPosition);

        bool ListExists(string toolListId);

        Task<bool> ListExistsAsync(string toolListId);

        ToolList GetToolList(string toolListId);

        Task<ToolList> GetToolListAsync(string toolListId);

        /// <summary>
        /// Each of the five filters is optional and defaults to an empty string. The example calls
        /// it with none given.
        /// </summary>
        List<SimpleToolList> GetToolLists(string materialId = "", string machineId = "", string ncProgramId = "", string workpieceDescription = "", string toolListId = "");

        Task<List<SimpleToolList>> GetToolListsAsync(string materialId = "", string machineId = "", string ncProgramId = "", string workpieceDescription = "", string toolListId = "");

        /// <summary>
        /// deleteExistingEntries is a flag set, so several entry types go in one value. Machining |
        /// Script is 1 + 4 = 5. Null passes no set at all.
        /// </summary>
        bool TransferList(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries);

        Task<bool> TransferListAsync(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries);

        SystemInfo GetSystemData();

        Task<SystemInfo> GetSystemDataAsync();

        List<Machine> GetMachines();

        Task<List<Machine>> GetMachinesAsync();

        /// <summary>
        /// Each ToolState gives its StateNumber, New (1) or Worn (2).
        /// </summary>
        List<ToolState> GetToolStates(string toolId);

        Task<List<ToolState>> GetToolStatesAsync(string toolId);
    }
}
