/*
 * Connects to the CAM data source, then prints its system data, its machines, every tool-list
 * header, one fixed tool with its parameters, and the entries of the first tool list. Connect runs
 * before any read. The first header's Id is what the full-list read takes.
 */
using System;
using System.Linq;
using IXVANOR.Cam.DataService.ALTABEX;

namespace Example
{
    /// <summary>
    /// Connects a CamDataServiceClient and prints what a few jobs return. With an ini file as its
    /// argument it uses the ini constructor, else the config constructor with this program's
    /// App.config. The client's log goes to standard error.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The using block disposes the client when the block ends, also when a call inside it
            // throws.
            using (var client = args.Length > 0 ? new CamDataServiceClient(args[0], "MLCAM", "VERTEX", "TXF") : new CamDataServiceClient(typeof(Program).Assembly.Location))
            {
                // The contract allows no other member before Connect, so this call must stay
                // first.
                client.Connect();

                var systemInfo = client.GetSystemData();
                Console.WriteLine($"System: user {systemInfo.UserId}, language {systemInfo.Language}, data language {systemInfo.DataLanguage}, database {systemInfo.DataSource}/{systemInfo.InitialCatalog}");

                foreach (var machine in client.GetMachines())
                {
                    Console.WriteLine($"Machine {machine.Id}: {machine.Name} ({machine.GroupName})");
                }

                // Kept in a variable because it is used twice: in the loop and by First below. All
                // five filters are left at their empty-string defaults.
                var toolLists = client.GetToolLists();

                foreach (var list in toolLists)
                {
                    Console.WriteLine($"Tool list {list.Id}: program {list.NcProgramId}, part {list.WorkpieceDescription}, material {list.MaterialName}, machine {list.MachineName}");
                }

                var tool = client.GetTool("T-1001");
                Console.WriteLine($"Tool {tool.Id}: class {tool.ClassId}/{tool.GroupId}, CAD id {tool.AssetId}, {tool.ToolType}, {tool.UnitOfMeasure}");

                foreach (var parameter in tool.Parameters)
                {
                    // The values are joined with ", ", so values 10 and 12 with unit mm print as
                    // "10, 12 mm".
                    Console.WriteLine($"  {parameter.Id} ({parameter.Description}): {string.Join(", ", parameter.Values.Select(v => v.Value))} {parameter.UnitName}");
                }

                // First throws InvalidOperationException when the source holds no tool list.
                var toolList = client.GetToolList(toolLists.First().Id);
                Console.WriteLine($"Tool list {toolList.Id} entries:");

                foreach (var entry in toolList.ToolListEntries)
                {
                    // Type prints as its enum name, such as Machining. A null CuttingTime prints
                    // as nothing.
                    Console.WriteLine($"  {entry.ListPosition}: {entry.Type} {entry.EntryId}, tool number {entry.ToolNumber}, cutting time {entry.CuttingTime}");
                }
            }
        }
    }
}
