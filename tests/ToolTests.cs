/*
 * Checks the tool side of the client against the sample data: availability, single tools with
 * typed parameters, filtered tool queries, tool states, CAD file packages and file infos, and the
 * async twin of each call. Each test opens its own client through Connect. One test adds files to
 * the solid folder before connecting so that the package call has files to leave out. A
 * concurrency test runs GetTool on several threads and expects every answer to match the id it
 * asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Filters;
using IXVANOR.Mapping.Tool.DataContracts.Models;
using Xunit;

namespace IXVANOR.Cam.DataService.ALTABEX.Tests
{
    public class ToolTests : SampleDataTest
    {
        [Fact]
        public void IsToolAvailableNeedsAToolWithADestinationClass()
        {
            using var client = Connect();

            // T-1001 counts as available and T-9001 does not.
            Assert.True(client.IsToolAvailable("T-1001"));
            Assert.False(client.IsToolAvailable("T-9001"));
        }

        [Fact]
        public void GetToolGivesTheToolWithItsTypedParameters()
        {
            using var client = Connect();
            var tool = client.GetTool("T-1001");
            var diameter = tool.Parameters.Single(p => p.Id == "D");

            // Besides its ids, a tool carries a tool type and a unit of measure; T-1001 is a
            // metric milling tool.
            Assert.Equal(("T-1001", "MILL", "MILLING", "EM10", ToolType.Milling, UnitOfMeasure.Metric), (tool.Id, tool.ClassId, tool.GroupId, tool.AssetId, tool.ToolType, tool.UnitOfMeasure));
            // Parameter metadata is checked along with the value: D is a mandatory decimal with
            // length 10 and precision 3, first in order.
            Assert.Equal((typeof(decimal), 10, 3, "Diameter", "mm", true, 1, 10.000m), (diameter.Type, diameter.MaxLength, diameter.MaxPrecision, diameter.Description, diameter.UnitName, diameter.MandatoryFlag, diameter.Order, diameter.Values.Single().Value));
            // Values come back in the parameter's own CLR type: an int for Z, a string for COAT, a
            // bool for IK and a DateTime for REL.
            Assert.Equal(new object[] { 4, "TiAlN", true, new DateTime(2025, 11, 3, 8, 30, 0) }, new[] { "Z", "COAT", "IK", "REL" }.Select(id => tool.Parameters.Single(p => p.Id == id).Values.Single().Value));
            Assert.True(tool.Parameters.Single(p => p.Id == "IK").HiddenFlag);
            // A parameter without an order gives a null Order rather than zero.
            Assert.Null(tool.Parameters.Single(p => p.Id == "Z").Order);
        }

        [Fact]
        public void GetToolGivesNullForAnUnknownIdAndEachValueWithItsKeys()
        {
            using var client = Connect();
            var turningTool = client.GetTool("T-2001");

            // An unknown id gives null instead of throwing.
            Assert.Null(client.GetTool("T-0000"));
            Assert.Equal(ToolType.Turning, turningTool.ToolType);
            // RE holds two values told apart by an Index starting at 0 and by KeyValue1, so one
            // parameter can carry a row of values.
            Assert.Equal(new[] { (0, 0.40m, "1"), (1, 0.80m, "2") }, turningTool.Parameters.Single(p => p.Id == "RE").Values.Select(v => (v.Index, (decimal)v.Value, v.KeyValue1)));
        }

        [Fact]
        public async Task ConcurrentGetToolCallsEachGiveTheirOwnTool()
        {
            using var client = Connect();
            // The two ids alternate so that an answer leaking from one thread into another would
            // show a wrong asset or diameter.
            var ids = new[] { "T-1001", "T-1002", "T-1001", "T-1002", "T-1001", "T-1002", "T-1001", "T-1002" };
            var tools = await OnThreadsOfTheirOwn(ids.Select(id => (Func<(string, string, object)>)(() =>
            {
                var tool = client.GetTool(id);
                return (tool.Id, tool.AssetId, tool.Parameters.Single(p => p.Id == "D").Values.Single().Value);
            })));

            // Each id's expected tuple is repeated 50 times, so the answers must come grouped, 50
            // per function, in the order the functions were given.
            Assert.Equal(ids.SelectMany(id => Enumerable.Repeat<(string, string, object)>(id == "T-1001" ? ("T-1001", "EM10", 10.000m) : ("T-1002", "DR68", 6.800m), 50)), tools);
        }

        [Fact]
        public void GetToolsGivesTheToolsOfTheDestinationClass()
        {
            using var client = Connect();
            var tools = client.GetTools(new RequestFilter { ClassId = "MILL" });
            var endMill = tools[0];

            // Only MILL tools come back, with T-1001 before T-1002.
            Assert.Equal(new[] { "T-1001", "T-1002" }, tools.Select(t => t.Id));
            Assert.Equal(("End mill D10", "Solid carbide end mill 10 mm", "EM10", "MILL", "MILLING", new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc)), (endMill.Name, endMill.Description, endMill.AssetId, endMill.ClassId, endMill.GroupId, endMill.LastChanged));
            // Ids are sorted ordinally before the comparison, so the order in which parameters
            // come back does not matter.
            Assert.Equal(new[] { "COAT", "D", "IK", "L", "REL", "Z" }, endMill.Parameters.Select(p => p.Id).OrderBy(id => id, StringComparer.Ordinal));
            Assert.Equal(10.000m, endMill.Parameters.Single(p => p.Id == "D").Values.Single().Value);
        }

        [Fact]
        public void GetToolsKeepsTheNamedParametersAndTheToolsThatPassEveryFilter()
        {
            using var client = Connect();
            // Ids sets ClassId on whatever filter it gets, so every case below is limited to MILL
            // tools.
            List<string> Ids(RequestFilter filter)
            {
                filter.ClassId = "MILL";
                return client.GetTools(filter).Select(t => t.Id).ToList();
            }
            RequestFilter Filters(params (string Id, CompareExpression Expression, object Value)[] filters)
            {
                // ValueType is taken from the runtime type of each value, so 9m is compared as a
                // decimal and 2 as an int.
                return new RequestFilter { ParameterFilters = filters.Select(f => new ParameterFilter { Id = f.Id, CompareExpression = f.Expression, Value = f.Value, ValueType = f.Value.GetType() }).ToList() };
            }

            // ParameterIds trims each tool down to the named parameters only.
            Assert.All(client.GetTools(new RequestFilter { ClassId = "MILL", ParameterIds = new List<string> { "D" } }), t => Assert.Equal("D", t.Parameters.Single().Id));
            Assert.Equal(new[] { "T-1002" }, Ids(Filters(("COAT", CompareExpression.Equal, "TiN"))));
            Assert.Equal(new[] { "T-1001" }, Ids(Filters(("COAT", CompareExpression.NotEqualTo, "TiN"))));
            // D above 9 keeps T-1001 with 10 and drops T-1002 with 6.8; the next line turns this
            // round, with 6.8 itself passing SmallerThanOrEqual.
            Assert.Equal(new[] { "T-1001" }, Ids(Filters(("D", CompareExpression.GreaterThan, 9m))));
            Assert.Equal(new[] { "T-1002" }, Ids(Filters(("D", CompareExpression.SmallerThanOrEqual, 6.8m))));
            Assert.Equal(new[] { "T-1001", "T-1002" }, Ids(Filters(("Z", CompareExpression.GreaterThanOrEqual, 2))));
            // T-1001 fails D below 10 while T-1002 passes it, so T-1002 must be dropped by the L
            // filter: a tool has to pass every filter.
            Assert.Empty(Ids(Filters(("D", CompareExpression.SmallerThan, 10m), ("L", CompareExpression.SmallerThan, 80m))));
            // With GreaterThan only T-1001 passes the cut-off; without a comparer, on the next
            // line, both tools pass, so the default comparison is not GreaterThan.
            Assert.Equal(new[] { "T-1001" }, Ids(new RequestFilter { ChangedSince = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc), ChangedSinceComparer = CompareExpression.GreaterThan }));
            Assert.Equal(new[] { "T-1001", "T-1002" }, Ids(new RequestFilter { ChangedSince = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc) }));
        }

        [Fact]
        public void GetToolStatesGivesNoneOneOrBothNewFirst()
        {
            using var client = Connect();

            // States come back with New before Worn, each with its id, name and note.
            Assert.Equal(new[] { (StateNumber.New, "S-NEW", "New", "Ground to size"), (StateNumber.Worn, "S-WORN", "Worn", "Send to regrind") }, client.GetToolStates("T-1001").Select(s => (s.StateNumber, s.Id, s.Name, s.Note)));
            Assert.Equal(new[] { StateNumber.New }, client.GetToolStates("T-1002").Select(s => s.StateNumber));
            // A tool without states gives an empty list, not null.
            Assert.Empty(client.GetToolStates("T-2001"));
        }

        [Fact]
        public void GetFilePackageZipsTheCadIdsFilesOfTheSolidFolder()
        {
            // The extra files sit in a subfolder, carry a longer name with the same prefix, or
            // have a non-CAD extension, and the assertion below shows none of them enters the
            // package.
            Directory.CreateDirectory(Path.Combine(SolidDir, "sub"));
            File.WriteAllText(Path.Combine(SolidDir, "sub", "EM10.stp"), "in a subfolder");
            File.WriteAllText(Path.Combine(SolidDir, "EM100.stp"), "another CAD id");
            File.WriteAllText(Path.Combine(SolidDir, "EM10.txt"), "no CAD file");
            using var client = Connect();

            // Asked for em10 in lower case, the package still holds the three EM10 files, so the
            // id is matched regardless of case.
            Assert.Equal(new[] { "EM10.dxf", "EM10.png", "EM10.stp" }, EntryNames(client.GetFilePackage("em10")));
            // Passing a file type narrows the package to files of that type.
            Assert.Equal(new[] { "EM10.stp" }, EntryNames(client.GetFilePackage("EM10", MappingFileType.Step)));
            // An empty id gives the Stream.Null instance itself, not a new empty stream.
            Assert.Same(Stream.Null, client.GetFilePackage(string.Empty));
        }

        [Fact]
        public void GetFileInfosGivesNamesTypesAndMediaTypes()
        {
            using var client = Connect();

            // Each file comes with its type and media type, in name order.
            Assert.Equal(new[] { ("EM10.dxf", MappingFileType.Dxf, "image/vnd.dxf"), ("EM10.png", MappingFileType.Png, "image/png"), ("EM10.stp", MappingFileType.Step, "model/step") }, client.GetFileInfos("EM10").Select(f => (f.FileName, f.FileType, f.MediaType)));
            // DR68 has only a STEP file.
            Assert.Equal(MappingFileType.Step, client.GetFileInfos("DR68").Single().FileType);
        }

        [Fact]
        public async Task AsyncTwinsGiveWhatTheirJobsGive()
        {
            using var client = Connect();

            // Each async call gets a light check, mostly a count or an id that matches the sample
            // data the synchronous tests use.
            Assert.True(await client.IsToolAvailableAsync("T-1001"));
            Assert.Equal("T-1001", (await client.GetToolAsync("T-1001")).Id);
            Assert.Equal(2, (await client.GetToolsAsync(new RequestFilter { ClassId = "MILL" })).Count);
            Assert.Equal(2, (await client.GetToolStatesAsync("T-1001")).Count);
            Assert.Equal(3, EntryNames(await client.GetFilePackageAsync("EM10")).Count);
            Assert.Equal(3, (await client.GetFileInfosAsync("EM10")).Count);
            Assert.True(await client.ListExistsAsync("L-100"));
            Assert.Equal(3, (await client.GetToolListAsync("L-100")).ToolListEntries.Count);
            Assert.Equal(2, (await client.GetToolListsAsync()).Count);
            Assert.Equal("L-100", (await client.GetMappedToolListAsync("L-100")).Id);
            Assert.Equal("T-1001", (await client.GetToolMergedWithListMappingAsync("L-100", 1)).Id);
            // A list with no entries and no delete option still transfers and returns true.
            Assert.True(await client.TransferListAsync(new ToolList { Id = "L-300", ToolListEntries = new List<ToolListEntry>() }, false, null));
            // The sample data gives user TESTER and two machines.
            Assert.Equal("TESTER", (await client.GetSystemDataAsync()).UserId);
            Assert.Equal(2, (await client.GetMachinesAsync()).Count);
        }
    }
}
