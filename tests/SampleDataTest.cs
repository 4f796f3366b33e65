using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace IXVANOR.Cam.DataService.ALTABEX.Tests
{
    /// <summary>
    /// Gives each test a copy of the sample data in a temporary folder, with an ini file pointing
    /// at it.
    /// </summary>
    public abstract class SampleDataTest : IDisposable
    {
        protected readonly string m_Folder = Directory.CreateTempSubdirectory("altabex-").FullName;

        protected SampleDataTest()
        {
            var source = Path.Combine(AppContext.BaseDirectory, "data");
            File.Copy(Path.Combine(source, "altabex.json"), DataFile);
            Directory.CreateDirectory(SolidDir);

            foreach (var file in Directory.GetFiles(Path.Combine(source, "solids")))
            {
                File.Copy(file, Path.Combine(SolidDir, Path.GetFileName(file)));
            }

            File.WriteAllText(IniFile, $"[Data]\nDataFile={DataFile}\nSolidDir=\"{SolidDir}\"\n[System]\nUserId=TESTER\nLanguage=EN\nDataLang=DE\nConnectionString=cad\nProviderName=provider\nDataSource=localhost\nInitialCatalog=catalog\n");
        }

        protected string DataFile
        {
            get { return Path.Combine(m_Folder, "altabex.json"); }
        }

        protected string SolidDir
        {
            get { return Path.Combine(m_Folder, "solids"); }
        }

        protected string IniFile
        {
            get { return Path.Combine(m_Folder, "AltaBex.ini"); }
        }

        protected CamDataServiceClient Connect(bool debugMode = false)
        {
            var client = new CamDataServiceClient(IniFile, "MLCAM", "VERTEX", "TXF", debugMode);
            client.Connect();
            return client;
        }

        /// <summary>
        /// The names of a zip's entries, ordered.
        /// </summary>
        protected static List<string> EntryNames(Stream zip)
        {
            using (var archive = new ZipArchive(zip))
            {
                return archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToList();
            }
        }

        /// <summary>
        /// Runs each call 50 times on a thread of its own, all threads at once, and gives the results
        /// call by call.
        /// </summary>
        protected static async Task<List<T>> OnThreadsOfTheirOwn<T>(IEnumerable<Func<T>> calls)
        {
            var results = await Task.WhenAll(calls.Select(call => Task.Factory.StartNew(() => Enumerable.Range(0, 50).Select(i => call()).ToList(), TaskCreationOptions.LongRunning)));
            return results.SelectMany(r => r).ToList();
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }
    }
}
