/*
 * Checks the tool-list side of the data service client against the sample data. It covers
 * existence checks, reading a list with its entries, listing list headers with optional arguments,
 * the mapped header and a tool merged with an entry's columns, and writing lists through
 * TransferList under each delete option. Every test opens its own client through Connect. The one
 * test that edits the data file does so before connecting, and the transfers change data that
 * later reads in the same test see. Two tests run calls on several threads and compare each answer
 * with what a lone call gives, and one compares a normal client with a debug one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Mapping.Tool.DataContracts.Filters;
using IXVANOR.Mapping.Tool.DataContracts.Models;
using Xunit;

namespace IXVANOR.Cam.DataService.ALTABEX.Tests
{
    public class ToolListTests : SampleDataTest
    {
        [Fact]
        public void ListExistsTellsWhetherTheListIsStored()
        {
            using var client = Connect();

            // L-100 is in the sample data and L-999 is not, so the pair checks both answers.
            Assert.True(client.ListExists("L-100"));
            Assert.False(client.ListExists("L-999"));
        }

        [Fact]
        public void GetToolListGivesTheEntriesWithTheirColumns()
        {
            using var client = Connect();
            var toolList = client.GetToolList("L-100");
            var first = toolList.ToolListEntries[0];

            Assert.Equal("L-100", toolList.Id);
            // Entries come back in list position order with their types; position 3 holds the
            // pallet PAL-1, which is why GetToolMergedWithListMapping gives null there further
            // down.
            Assert.Equal(new[] { (1, "T-1001", ToolListEntryType.Machining), (2, "T-1002", ToolListEntryType.Machining), (3, "PAL-1", ToolListEntryType.Pallet) }, toolList.ToolListEntries.Select(e => (e.ListPosition, e.EntryId, e.Type)));
            // The tuple fixes how each column of the first entry is typed: tool and duplo numbers
            // stay strings, while technology position, cutting time, quantity and spindle are
            // numeric.
            Assert.Equal(("1", "1", 10, "A1", 120.5, 1, "roughing", 1, "1"), (first.ToolNumber, first.DuploNumber, first.TechnologyPosition, first.MagazineLocation, first.CuttingTime, first.Quantity, first.Value1, first.Spindle, first.CuttingEdgePosition));
            // The pallet entry carries no cutting time, so the nullable column stays null rather
            // than zero.
            Assert.Null(toolList.ToolListEntries[2].CuttingTime);
        }

        [Fact]
        public void EntryTypeOutsideOneToFiveFailsGetToolList()
        {
            // The data file is rewritten before Connect so the client reads the edited copy; every
            // IDTYPE value of 2 becomes 6, and GetToolList must then throw instead of returning a
            // list.
            File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("\"IDTYPE\": \"2\"", "\"IDTYPE\": \"6\""));
            using var client = Connect();

            Assert.Throws<InternalDataServiceException>(() => client.GetToolList("L-100"));
        }

        [Fact]
        public void GetToolListsGivesEachListWithItsMachine()
        {
            using var client = Connect();
            var toolList = client.GetToolLists()[0];

            // The tuple joins the stored header ids with the names resolved for its material,
            // machine and machine group, so one call checks both.
            Assert.Equal(("L-100", "O1000", "Flange", "MAT-AL", "AlMg3", "M-01", "DMU 50", "MG-MILL", "Milling centres", "REL", ""), (toolList.Id, toolList.NcProgramId, toolList.WorkpieceDescription, toolList.MaterialId, toolList.MaterialName, toolList.MachineId, toolList.MachineName, toolList.MachineGroupId, toolList.MachineGroupName, toolList.PrimaryStateId, toolList.SecondaryStateId));
        }

        [Fact]
        public void GetToolListsKeepsTheListsThatEachGivenArgumentNames()
        {
            using var client = Connect();
            // Reducing lists to their ids lets each assertion check order as well as membership.
            string[] Ids(List<SimpleToolList> toolLists)
            {
                return toolLists.Select(l => l.Id).ToArray();
            }

            // Without arguments both sample lists come back, L-100 before L-200.
            Assert.Equal(new[] { "L-100", "L-200" }, Ids(client.GetToolLists()));
            Assert.Equal(new[] { "L-200" }, Ids(client.GetToolLists(materialId: "MAT-ST")));
            Assert.Equal(new[] { "L-100" }, Ids(client.GetToolLists(machineId: "M-01")));
            Assert.Equal(new[] { "L-200" }, Ids(client.GetToolLists(ncProgramId: "O2000")));
            Assert.Equal(new[] { "L-100" }, Ids(client.GetToolLists(workpieceDescription: "Flange")));
            Assert.Equal(new[] { "L-200" }, Ids(client.GetToolLists(toolListId: "L-200")));
            // L-100 has material MAT-AL but machine M-01, so adding machineId M-02 drops it: a
            // list must match every given argument.
            Assert.Empty(client.GetToolLists(materialId: "MAT-AL", machineId: "M-02"));
        }

        [Fact]
        public void GetMappedToolListGivesTheHeaderAsParametersAndNullForAnUnknownId()
        {
            using var client = Connect();
            var mappedToolList = client.GetMappedToolList("L-100");

            Assert.Equal("L-100", mappedToolList.Id);
            // Header fields turn into parameters keyed by column name, each with a single value;
            // NCPROGRAM and MACHINENAME match NcProgramId and MachineName of the plain header.
            Assert.Equal("O1000", mappedToolList.Parameters.Single(p => p.Id == "NCPROGRAM").Values.Single().Value);
            Assert.Equal("DMU 50", mappedToolList.Parameters.Single(p => p.Id == "MACHINENAME").Values.Single().Value);
            // An unknown list id yields null rather than an exception.
            Assert.Null(client.GetMappedToolList("L-999"));
        }

        [Fact]
        public void GetToolMergedWithListMappingAddsTheEntrysColumnsToTheTool()
        {
            using var client = Connect();
            var tool = client.GetToolMergedWithListMapping("L-100", 2);

            // Position 2 of L-100 is T-1002, so the merged result keeps that tool's own id, class,
            // asset and diameter.
            Assert.Equal(("T-1002", "MILL", "DR68"), (tool.Id, tool.ClassId, tool.AssetId));
            Assert.Equal(6.800m, tool.Parameters.Single(p => p.Id == "D").Values.Single().Value);
            // Entry columns arrive as string values under TOOLNUMBER, CUTTIME and TECHNOPOS, not
            // in the numeric types GetToolList gives them.
            Assert.Equal(new object[] { "2", "45", "20" }, new[] { "TOOLNUMBER", "CUTTIME", "TECHNOPOS" }.Select(id => tool.Parameters.Single(p => p.Id == id).Values.Single().Value));
            // The entry's magazine column does not show up as a parameter of the merged tool.
            Assert.DoesNotContain(tool.Parameters, p => p.Id == "MAGAZINE");
        }

        [Fact]
        public async Task ConcurrentListMappingCallsEachGiveTheirOwnEntry()
        {
            using var client = Connect();
            // Positions and list ids alternate so that neighbouring calls ask for different data,
            // and any mixing between threads would show as a wrong pairing.
            var positions = new[] { 1, 2, 1, 2 };
            var listIds = new[] { "L-100", "L-200", "L-100", "L-200" };
            // Every tool call uses L-100 whatever the position; the list ids only drive the second
            // group of calls.
            var results = await OnThreadsOfTheirOwn(positions.Select(position => (Func<(string, object)>)(() =>
            {
                var tool = client.GetToolMergedWithListMapping("L-100", position);
                return (tool.Id, tool.Parameters.Single(p => p.Id == "TOOLNUMBER").Values.Single().Value);
            })).Concat(listIds.Select(id => (Func<(string, object)>)(() =>
            {
                var toolList = client.GetMappedToolList(id);
                return (toolList.Id, toolList.Parameters.Single(p => p.Id == "NCPROGRAM").Values.Single().Value);
            }))));
            // Expected answers follow the order of the functions: four merged tools, then four
            // mapped lists, with position 1 giving T-1001 with tool number 1 and position 2 giving
            // T-1002 with 2.
            var expected = positions.Select(p => p == 1 ? ("T-1001", "1") : ("T-1002", "2")).Concat(listIds.Select(id => id == "L-100" ? ("L-100", "O1000") : ("L-200", "O2000")));

            // Each expected pair is repeated 50 times, so the results must hold 50 answers per
            // function, grouped in the order the functions were passed.
            Assert.Equal(expected.SelectMany(e => Enumerable.Repeat<(string, object)>(e, 50)), results);
        }

        [Fact]
        public void GetToolMergedWithListMappingGivesNullWithoutAToolAtThatPosition()
        {
            using var client = Connect();

            // Position 9 is past the end of L-100, and position 3 holds the pallet PAL-1, so
            // neither has a tool to merge.
            Assert.Null(client.GetToolMergedWithListMapping("L-100", 9));
            Assert.Null(client.GetToolMergedWithListMapping("L-100", 3));
        }

        [Fact]
        public void TransferListWritesAListThatGetToolListReadsBack()
        {
            using var client = Connect();

            // A cutting time of 99999 is accepted, while the next test shows that 100000 is
            // refused; the script entry has no cutting time at all.
            Assert.True(client.TransferList(NewList("L-300", "M-02", Entry("T-2001", ToolListEntryType.Machining, 99999), Entry("SCR-1", ToolListEntryType.Script, null)), false, null));
            // Positions 1 and 2 are assigned in the given order, and the tool number and the
            // nullable cutting time come back as written.
            Assert.Equal(new[] { (1, "T-2001", ToolListEntryType.Machining, "7", (double?)99999), (2, "SCR-1", ToolListEntryType.Script, "7", null) }, client.GetToolList("L-300").ToolListEntries.Select(e => (e.ListPosition, e.EntryId, e.Type, e.ToolNumber, e.CuttingTime)));
            // The header is stored too, and MachineId M-02 reads back as machine name CTX 510.
            Assert.Equal(("O3000", "Cover", "CTX 510"), client.GetToolLists(toolListId: "L-300").Select(l => (l.NcProgramId, l.WorkpieceDescription, l.MachineName)).Single());
        }

        [Fact]
        public void TransferListWithTooLongACuttingTimeFailsAndWritesNothing()
        {
            using var client = Connect();

            // 100000 is one more than the cutting time the previous test accepts, and TransferList
            // throws rather than returning false.
            Assert.Throws<InternalDataServiceException>(() => client.TransferList(NewList("L-300", "M-01", Entry("T-1001", ToolListEntryType.Machining, 100000)), false, null));
            // The failed transfer leaves no trace of L-300, not even a header.
            Assert.False(client.ListExists("L-300"));
        }

        [Fact]
        public void TransferListWithDeleteExistingListReplacesTheList()
        {
            using var client = Connect();

            // With deleteExistingList true, L-100 loses all three of its entries before the new
            // one is written.
            Assert.True(client.TransferList(NewList("L-100", "M-02", Entry("T-2001", ToolListEntryType.Machining, 10)), true, null));
            Assert.Equal(new[] { (1, "T-2001") }, client.GetToolList("L-100").ToolListEntries.Select(e => (e.ListPosition, e.EntryId)));
            // The header is replaced as a whole: the new list names no material, so MaterialId
            // comes back empty, and the machine becomes the one for M-02.
            Assert.Equal(("O3000", "CTX 510", ""), client.GetToolLists(toolListId: "L-100").Select(l => (l.NcProgramId, l.MachineName, l.MaterialId)).Single());
        }

        [Fact]
        public void TransferListWithDeleteExistingEntriesRemovesOnlyTheNamedTypes()
        {
            using var client = Connect();

            // With deleteExistingList false and the Machining|Script flags, only entries of those
            // types go, and the pallet at position 3 stays.
            Assert.True(client.TransferList(NewList("L-100", "M-01", Entry("T-2001", ToolListEntryType.Machining, 10)), false, ToolListEntryTypeFlags.Machining | ToolListEntryTypeFlags.Script));
            // Kept entries keep their positions and the new entry goes after the highest one, so
            // T-2001 lands at 4 rather than 1.
            Assert.Equal(new[] { (3, "PAL-1"), (4, "T-2001") }, client.GetToolList("L-100").ToolListEntries.Select(e => (e.ListPosition, e.EntryId)));
            // The header takes the new NC program but keeps MAT-AL, although the new list sets no
            // material.
            Assert.Equal(("O3000", "MAT-AL"), client.GetToolLists(toolListId: "L-100").Select(l => (l.NcProgramId, l.MaterialId)).Single());
        }

        [Fact]
        public void DebugModeGivesTheSameResults()
        {
            // Describe runs one call of each kind, including a write, and flattens the answers
            // into text so that two clients can be compared in one assertion.
            string Describe(CamDataServiceClient client)
            {
                var tools = new List<Tool> { client.GetTool("T-1001"), client.GetToolMergedWithListMapping("L-100", 1) };
                tools.AddRange(client.GetTools(new RequestFilter { ClassId = "MILL", ParameterFilters = new List<ParameterFilter> { new ParameterFilter { Id = "D", CompareExpression = CompareExpression.GreaterThan, Value = 1m, ValueType = typeof(decimal) } } }));
                // deleteExistingList is true, so the write replaces any L-300 already present and
                // the read-back below shows just the one entry.
                client.TransferList(NewList("L-300", "M-01", Entry("T-1001", ToolListEntryType.Machining, 1)), true, null);

                // Parameters are sorted by id with ordinal comparison so that a different
                // parameter order between modes does not make the texts differ; several values of
                // one parameter are joined with slashes.
                return string.Join("\n", tools.Select(t => t.Id + ": " + string.Join(", ", t.Parameters.OrderBy(p => p.Id, StringComparer.Ordinal).Select(p => p.Id + "=" + string.Join("/", p.Values.Select(v => v.Value))))))
                    + "\n" + string.Join(", ", client.GetMappedToolList("L-100").Parameters.Select(p => p.Id + "=" + p.Values.Single().Value))
                    + "\n" + string.Join(", ", EntryNames(client.GetFilePackage("EM10")).Concat(client.GetFileInfos("EM10").Select(f => f.FileName)))
                    + "\n" + string.Join(", ", client.GetToolList("L-300").ToolListEntries.Select(e => e.EntryId + "@" + e.ListPosition));
            }

            using var client = Connect();
            using var debugClient = Connect(true);

            // Describe(client) runs before Describe(debugClient), because C# evaluates arguments
            // left to right.
            Assert.Equal(Describe(client), Describe(debugClient));
        }

        /// <summary>
        /// Every list built here has NC program O3000 and workpiece Cover, which is why the tests
        /// above expect O3000 after a transfer.
        /// </summary>
        private static ToolList NewList(string id, string machineId, params ToolListEntry[] entries)
        {
            return new ToolList { Id = id, NcProgramId = "O3000", WorkpieceDescription = "Cover", MachineId = machineId, ToolListEntries = entries.ToList() };
        }

        /// <summary>
        /// Every entry built here gets tool number 7, matching the reads after TransferList.
        /// </summary>
        private static ToolListEntry Entry(string entryId, ToolListEntryType type, double? cuttingTime)
        {
            return new ToolListEntry { EntryId = entryId, Type = type, ToolNumber = "7", CuttingTime = cuttingTime };
        }
    }
}
