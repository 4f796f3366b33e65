/*
 * Wraps two clrMapping engine instances behind the ICamDataService contract. One engine serves
 * single tools, tool searches, list checks, tool lists, system data, machines, tool states and
 * solid-file lookups; the other loads mapped tool lists and merges list entries into tools. A
 * constructor only stores the system ids and a delegate that initializes an engine, and Connect
 * must run before any query, because every public query first checks the initialized and connected
 * flags that InitMapping and InitListMapping set. Engine calls are serialized on one shared lock.
 * Failures are logged and, in most paths, rethrown as InitializationException or
 * InternalDataServiceException, and each query has an Async twin that runs it on Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClrTlsExtWrapper;
using Ionic.Zip;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Cam.DataService.ALTABEX.Configuration;
using IXVANOR.External.Logger;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using static IXVANOR.Cam.DataService.ALTABEX.Constants;

namespace IXVANOR.Cam.DataService.ALTABEX
{
    /// <summary>
    /// Client holding two engine instances and their connection flags. Query methods depend on
    /// Connect having set those flags, and the engines keep the most recently loaded entry as
    /// internal state, so load-then-read sequences run under m_Lock.
    /// </summary>
    public class CamDataServiceClient : ICamDataService, IDisposable
    {
        #region fields

        /// <summary>
        /// Engine for single tools, tool searches, tool lists, machines, system data, tool states
        /// and the solid directory; GetTool and GetToolMergedWithListMapping load an entry into it
        /// with InitAndMap and then read that entry through its getters.
        /// </summary>
        private readonly clrMapping m_MappingEngine = new clrMapping();
        /// <summary>
        /// Second engine used for mapped tool lists; InitListMapping creates its mapping with the
        /// master id MTCAM replaced by MLCAM, so it can differ from m_MappingEngine.
        /// </summary>
        private readonly clrMapping m_ListMappingEngine = new clrMapping();
        /// <summary>
        /// Set once by Dispose(bool) so that a second Dispose or the finalizer does not dispose the
        /// engines again.
        /// </summary>
        private bool m_IsDisposed;
        /// <summary>
        /// Ids passed to tlsMappingCreate during Connect; they come from the configuration section
        /// or from the second constructor's arguments.
        /// </summary>
        private readonly string m_MasterSystemId;
        private readonly string m_TargetSystemId;
        /// <summary>
        /// May be empty; InitMapping and InitListMapping then call the two-argument
        /// tlsMappingCreate overload instead of the three-argument one.
        /// </summary>
        private readonly string m_SolidConverterSystemId;
        /// <summary>
        /// When true, ExecuteBlock times each block and the Log* helpers write dumps, mapping
        /// values, filters and found files at trace level.
        /// </summary>
        private readonly bool m_DebugMode;
        /// <summary>
        /// Deferred engine initializer built by a constructor and run by Connect once per engine;
        /// it either passes the settings dictionary or the ini file path to clrMapping.Init.
        /// </summary>
        private readonly Func<clrMapping, bool> m_MappingEngineInitFunc;
        /// <summary>
        /// Single lock shared by all engine calls on both engines. C# lock is re-entrant for the
        /// owning thread, so the nested lock blocks inside GetTool and similar methods do not block
        /// themselves.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Holds the result of tlsMappingCreate on the tool engine; public queries on that engine
        /// throw InitializationException while it is false.
        /// </summary>
        private bool m_IsInitialized;
        /// <summary>
        /// Holds the result of the init delegate for the list engine; GetMappedToolList,
        /// GetToolMergedWithListMapping and LogListDump require it.
        /// </summary>
        private bool m_IsListInitialized;
        /// <summary>
        /// Set only after InitMapping completes without an exception; Connect skips InitMapping
        /// while it is true.
        /// </summary>
        private bool m_IsConnected;
        /// <summary>
        /// Set only after InitListMapping completes without an exception.
        /// </summary>
        private bool m_IsListConnected;

        /// <summary>
        /// Reports only the tool engine's connection, not the list engine's.
        /// </summary>
        public bool IsConnected
        {
            get { return m_IsConnected; }
        }
        #endregion
        #region constructors

        /// <summary>
        /// Creates an instance of CamDataService with the given AltaBex.config
        /// </summary>
        /// <param name="configurationAssemblyLocation">This is the location of the exe file (not the configuration!)</param>
        /// <param name="debugMode">Logs much more stuff and calls non-relevant init methods like InitAndMap()</param>
        public CamDataServiceClient(string configurationAssemblyLocation, bool debugMode = false)
        {
            // OpenExeConfiguration takes the path of the executable and loads its .config file
            // next to it; a missing file or section surfaces as the exceptions below.
            var configuration = ConfigurationManager.OpenExeConfiguration(configurationAssemblyLocation);

            // Guard kept so that a null configuration is reported with the assembly location in
            // the message rather than as a NullReferenceException on the next line.
            if (configuration == null)
            {
                throw new ConfigurationErrorsException(string.Format(Properties.Resources.ConfigurationNotValid, configurationAssemblyLocation));
            }

            // The "altabex" section must be of type TDMv4Configuration; a missing section or a
            // section of another type causes the exception below.
            var ixvanorV4Configuration = configuration.GetSection("altabex") as TDMv4Configuration;

            // The "as" cast yields null both when the section is absent and when it has another
            // type, so both cases raise the same error.
            if (ixvanorV4Configuration == null)
            {
                throw new ConfigurationErrorsException(string.Format(Properties.Resources.TDMv4ConfigurationNotValid, configurationAssemblyLocation));
            }

            // Assigned before logging so the flag is set even though logging the settings below
            // could throw.
            m_DebugMode = debugMode;

            // The settings are copied into a dictionary once; the same dictionary is captured by
            // the init delegate and handed to each engine's Init during Connect.
            var settings = ixvanorV4Configuration.Settings.ToDictionary();

            // Every configured key and value is written at info level so the active configuration
            // can be read from the log.
            Logger.Info("IXVANOR V4 configuration:");

            foreach (var keyValue in settings)
            {
                Logger.Info($"{keyValue.Key}: {keyValue.Value}");
            }

            Logger.Info($"DebugMode: {debugMode}");

            // The three system ids come from dedicated elements of the section, separate from the
            // generic Settings collection passed to Init.
            m_MasterSystemId = ixvanorV4Configuration.MasterSystem.Value;
            m_TargetSystemId = ixvanorV4Configuration.TargetSystem.Value;
            m_SolidConverterSystemId = ixvanorV4Configuration.SolidConverterSystem.Value;

            // The engine is not initialized here; the delegate is stored and run by InitMapping
            // and InitListMapping, once for each engine, when Connect is called.
            m_MappingEngineInitFunc = mappingEngine => mappingEngine.Init(settings);
        }

        /// <summary>
        /// Creates an instance of CamDataService with the given AltaBex.ini file path
        /// </summary>
        /// <param name="iniFilePathName">AltaBex.ini file location</param>
        /// <param name="masterSystemId">Source system for mapping. Recommended from AltaBex allows are - MLCAM</param>
        /// <param name="targetSystemId">Target system for mapping. Recommended from AltaBex allows are - VERTEX, MTCAM</param>
        /// <param name="solidConverterSystemId">Source file system for mapping. Recommended from AltaBex allows are - TXF</param>
        /// <param name="debugMode">Logs much more stuff and calls non-relevant init methods like InitAndMap()</param>
        public CamDataServiceClient(string iniFilePathName, string masterSystemId, string targetSystemId, string solidConverterSystemId = "", bool debugMode = false)
        {
            // No configuration file is read in this constructor; the arguments are only logged and
            // stored, and the ini file path is used later by Connect.
            Logger.Info("IXVANOR V4 configuration:");
            Logger.Info($"INI File: {iniFilePathName}");
            Logger.Info($"MasterSystemId: {masterSystemId}");
            Logger.Info($"TargetSystemId: {targetSystemId}");
            Logger.Info($"SolidConverterSystemId: {solidConverterSystemId}");
            Logger.Info($"DebugMode: {debugMode}");

            // solidConverterSystemId defaults to an empty string, which makes the InitMapping
            // paths use the two-argument tlsMappingCreate overload.
            m_MasterSystemId = masterSystemId;
            m_TargetSystemId = targetSystemId;
            m_SolidConverterSystemId = solidConverterSystemId;
            m_DebugMode = debugMode;

            lock (m_Lock)
            {
                // The captured ini path is passed to clrMapping.Init for each engine when Connect
                // runs the delegate.
                m_MappingEngineInitFunc = mappingEngine => mappingEngine.Init(iniFilePathName);
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Connect AltaBex environment.
        /// </summary>
        public void Connect()
        {
            // Connect can be called again after a failure; an engine whose connected flag is
            // already true is not initialized a second time by InitMapping.
            Logger.TraceCall(() => Connect());

            // The tool engine is initialized before the list engine. If InitMapping throws,
            // InitListMapping never runs, and the exception reaches the caller as
            // Contracts.InitializationException. A later Connect initializes each engine that is
            // not connected yet.
            if (!m_IsConnected || !m_IsListConnected)
            {
                // Reached when at least one of the two engines is not connected; for example after
                // a failed list initialization, a second Connect skips InitMapping and retries
                // only the list engine.
                Logger.Info("Connecting IXVANOR V4 environment...");

                if (!m_IsConnected)
                {
                    InitMapping(m_MappingEngineInitFunc, m_MasterSystemId, m_TargetSystemId, m_SolidConverterSystemId);
                }

                // InitListMapping is reached only after InitMapping returned normally or was
                // skipped, because InitMapping rethrows every failure.
                InitListMapping(m_MappingEngineInitFunc, m_MasterSystemId, m_TargetSystemId, m_SolidConverterSystemId);
            }
        }

        /// <summary>
        /// Runs the init delegate on m_MappingEngine and then creates the mapping between the given
        /// systems; on success m_IsConnected becomes true, and on any failure the wrapper details
        /// are logged and an InitializationException is thrown instead.
        /// </summary>
        private void InitMapping(Func<clrMapping, bool> mappingEngineInitFunc, string masterSystemId, string targetSystemId, string solidConverterSystemId = "")
        {
            Logger.TraceCall(() => InitMapping(mappingEngineInitFunc, masterSystemId, targetSystemId, solidConverterSystemId));

            try
            {
                // ExecuteBlock only measures time in debug mode; exceptions from inside the block
                // pass straight through to the catch clauses below.
                ExecuteBlock("Wrapper initialization", () =>
                {
                    // The delegate result is stored first, but the tlsMappingCreate result
                    // assigned right after replaces it, so the final m_IsInitialized reflects
                    // mapping creation.
                    m_IsInitialized = mappingEngineInitFunc(m_MappingEngine);

                    lock (m_Lock)
                    {
                        // With a solid converter id, the three-argument overload is used; with
                        // null or empty, the two-argument one. Example: ("MLCAM", "VERTEX", "")
                        // calls tlsMappingCreate("MLCAM", "VERTEX").
                        m_IsInitialized = string.IsNullOrEmpty(solidConverterSystemId) ? m_MappingEngine.tlsMappingCreate(masterSystemId, targetSystemId) : m_MappingEngine.tlsMappingCreate(masterSystemId, targetSystemId, solidConverterSystemId);
                    }

                    Logger.Trace("Mapping initialized => {0}", m_IsInitialized);
                });

                // Reached only if the block threw nothing; a false return from tlsMappingCreate
                // still marks the engine connected, and the query guards then fail on
                // m_IsInitialized instead.
                m_IsConnected = true;
            }
            catch (ClrTlsExtWrapper.WrapperException.CompatibilityException ex)
            {
                // Compatibility and initialization exceptions from the wrapper expose an error
                // message, mode and internal message, which are logged before being replaced.
                Logger.Error("Compatibility error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMessage: {ex.GetErrorMessage()}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"InternalMessage: {ex.GetInternalMessage()}");
                m_IsInitialized = false;

                // The caller gets only the resource message; the original exception is logged but
                // not attached as an inner exception.
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }
            catch (ClrTlsExtWrapper.WrapperException.InitializationException ex)
            {
                Logger.Error("Initialization error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMessage: {ex.GetErrorMessage()}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"InternalMessage: {ex.GetInternalMessage()}");
                m_IsInitialized = false;

                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                // Internal exceptions carry a message number and parameter list instead; the
                // parameters are joined as [a] / [ b] for the log.
                Logger.Error("Internal error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");
                // This path throws InitializationException without the resource message and leaves
                // m_IsInitialized at whatever the block had set.
                throw new Contracts.InitializationException();
            }
            catch (Exception ex)
            {
                // Catch-all for anything else, such as a failing Init call; the exception type
                // name is logged because the message alone may not identify it.
                Logger.Error("Error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");
                m_IsInitialized = false;

                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }
        }

        /// <summary>
        /// Mirrors InitMapping for m_ListMappingEngine, setting m_IsListInitialized and
        /// m_IsListConnected, with the same exception translation.
        /// </summary>
        private void InitListMapping(Func<clrMapping, bool> mappingEngineInitFunc, string masterSystemId, string targetSystemId, string solidConverterSystemId = "")
        {
            Logger.TraceCall(() => InitListMapping(mappingEngineInitFunc, masterSystemId, targetSystemId, solidConverterSystemId));

            // The list engine is created with MLCAM as master when MTCAM is configured; only this
            // local copy changes, and m_MasterSystemId keeps MTCAM for the tool engine.
            if (masterSystemId == "MTCAM")
            {
                masterSystemId = "MLCAM";
            }

            try
            {
                ExecuteBlock("Wrapper initialization", () =>
                {
                    // Unlike InitMapping, the list flag keeps the delegate's result, because the
                    // tlsMappingCreate return values below are not assigned.
                    m_IsListInitialized = mappingEngineInitFunc(m_ListMappingEngine);

                    lock (m_Lock)
                    {
                        // Same overload choice as InitMapping: a non-empty solid converter id
                        // selects the three-argument call.
                        if (!string.IsNullOrEmpty(solidConverterSystemId))
                        {
                            m_ListMappingEngine.tlsMappingCreate(masterSystemId, targetSystemId, solidConverterSystemId);
                        }
                        else
                        {
                            m_ListMappingEngine.tlsMappingCreate(masterSystemId, targetSystemId);
                        }
                    }

                    Logger.Trace("List Mapping initialized => {0}", m_IsListInitialized);
                });

                // Set only when the block completes; any exception leaves the list engine
                // disconnected so a later Connect retries it.
                m_IsListConnected = true;
            }
            catch (ClrTlsExtWrapper.WrapperException.CompatibilityException ex)
            {
                Logger.Error("Compatibility error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMessage: {ex.GetErrorMessage()}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"InternalMessage: {ex.GetInternalMessage()}");
                m_IsListInitialized = false;

                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }
            catch (ClrTlsExtWrapper.WrapperException.InitializationException ex)
            {
                Logger.Error("Initialization error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMessage: {ex.GetErrorMessage()}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"InternalMessage: {ex.GetInternalMessage()}");
                m_IsListInitialized = false;

                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("Internal error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");
                throw new Contracts.InitializationException();
            }
            catch (Exception ex)
            {
                Logger.Error("Error while initializing IXVANOR connection! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");
                m_IsListInitialized = false;

                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }
        }

        /// <summary>
        /// Loads one entry into m_MappingEngine via InitAndMap so the getters (GetItemId,
        /// GetDestParameterMap and so on) then read it. Returns the engine's result; every
        /// exception is logged and replaced by a plain Exception.
        /// </summary>
        private bool InitMappingByEntryId(string entryId, bool skipDump = false)
        {
            Logger.TraceCall(() => InitMappingByEntryId(entryId, skipDump));

            // Stays false if the block throws, though in that case the catch below rethrows before
            // the value is used.
            var initAndMap = false;

            try
            {
                // The lock wraps the whole timed block, so the entry load cannot interleave with
                // another engine call.
                lock (m_Lock)
                {
                    ExecuteBlock("Mapping engine call for InitAndMap()", () =>
                    {
                        initAndMap = m_MappingEngine.InitAndMap(entryId);
                    });
                }

                Logger.Trace("Mapping InitAndMap => {0}", initAndMap);

                // The dump is only fetched for a successfully loaded entry and only in debug mode;
                // callers pass skipDump to suppress it.
                if (initAndMap)
                {
                    if (m_DebugMode && !skipDump)
                    {
                        LogDump();
                    }
                }
            }
            catch (Exception ex)
            {
                // LogDump can also throw InitializationException here, and that is turned into the
                // same generic Exception.
                Logger.Error("Error while initialize mapping! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                // Callers such as GetTool call this method outside their own try blocks, so this
                // plain Exception reaches them unwrapped.
                throw new Exception("Error while initialize mapping!");
            }

            // false means InitAndMap found nothing to load; GetTool and
            // GetToolMergedWithListMapping turn that into a null result.
            return initAndMap;
        }

        /// <summary>
        /// Same as InitMappingByEntryId but loads the entry into m_ListMappingEngine and dumps
        /// through LogListDump.
        /// </summary>
        private bool InitListMappingByEntryId(string entryId, bool skipDump = false)
        {
            Logger.TraceCall(() => InitListMappingByEntryId(entryId, skipDump));

            var initAndMap = false;

            try
            {
                lock (m_Lock)
                {
                    ExecuteBlock("List mapping engine call for InitAndMap()", () =>
                    {
                        // The list engine keeps this entry loaded, so GetMappedToolList can read
                        // it right after under the same lock.
                        initAndMap = m_ListMappingEngine.InitAndMap(entryId);
                    });
                }

                Logger.Trace("List mapping InitAndMap => {0}", initAndMap);

                if (initAndMap)
                {
                    if (m_DebugMode && !skipDump)
                    {
                        LogListDump();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while initialize mapping! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new Exception("Error while initialize mapping!");
            }

            return initAndMap;
        }

        /// <summary>
        /// Indicates wether mapping actually exists for a tool with the given id
        /// </summary>
        /// <param name="toolId">Id of the tool to check</param>
        /// <returns>true if tool is available, false otherwise</returns>
        public bool IsToolAvailable(string toolId)
        {
            // Thin pass-through to the tool engine; needs only the tool engine's flags, not the
            // list engine's.
            Logger.TraceCall(() => IsToolAvailable(toolId));

            // Both flags are required: m_IsConnected alone can be true while tlsMappingCreate
            // returned false.
            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                var result = false;

                // The engine call runs under m_Lock like every other engine access.
                lock (m_Lock)
                {
                    result = m_MappingEngine.IsToolForCAMAvailable(toolId);
                }

                return result;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                // Wrapper internal exceptions are logged with their message number and parameters;
                // both catch paths then throw the same InternalDataServiceException text.
                Logger.Error("InternalException in IsToolAvailable()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                // The original exception is not passed as an inner exception, so only the log
                // keeps its details.
                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in IsToolAvailable()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
        }

        /// <summary>
        /// Indicates wether mapping actually exists for a tool with the given id
        /// </summary>
        /// <param name="toolId">Id of the tool to check</param>
        /// <returns>true if tool is available, false otherwise</returns>
        public async Task<bool> IsToolAvailableAsync(string toolId)
        {
            // Task.Run moves the blocking engine call to a thread-pool thread; an exception thrown
            // by IsToolAvailable surfaces when the task is awaited.
            return await Task.Run(() => IsToolAvailable(toolId));
        }

        /// <summary>
        /// Gets information about the tool with the given id
        /// </summary>
        /// <param name="toolId">Id of the tool to get</param>
        /// <returns>Tool with the given id</returns>
        public Mapping.Tool.DataContracts.Models.Tool GetTool(string toolId)
        {
            // Loads the tool entry, reads its destination parameter map and header data, and
            // builds a Tool from them; returns null when the engine cannot load the entry.
            Logger.TraceCall(() => GetTool(toolId));

            // Checked before taking the lock so an unconnected client fails fast without waiting
            // for other callers.
            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            // m_Lock is held from loading the tool to reading it, so no other call loads another
            // entry into m_MappingEngine in between.
            lock (m_Lock)
            {
                // Runs outside the try below, so a failed load surfaces as the plain Exception
                // from InitMappingByEntryId rather than InternalDataServiceException.
                if (!InitMappingByEntryId(toolId))
                {
                    return null;
                }

                // Only the reading steps after a successful load are wrapped into
                // InternalDataServiceException.
                try
                {
                    //load destination param mappings by id
                    var mappingVals = new Dictionary<string, MappingVal>();

                    // Nested lock on the same object; it is re-entrant, so this only re-enters the
                    // lock already held above.
                    lock (m_Lock)
                    {
                        ExecuteBlock("Mapping engine call for GetDestParameterMap()", () =>
                        {
                            m_MappingEngine.GetDestParameterMap(ref mappingVals, true);
                        });
                    }

                    // Logged after filling and before conversion, so the trace shows the raw
                    // engine values even if conversion fails.
                    if (m_DebugMode)
                    {
                        LogMappingVals(mappingVals);
                    }

                    // The Tool is filled inside a timed block; if any getter throws, the partly
                    // filled object is discarded by the catch below.
                    var tool = new Mapping.Tool.DataContracts.Models.Tool();

                    lock (m_Lock)
                    {
                        ExecuteBlock("Conversion to Tool structure", () =>
                        {
                            // These getters read the entry loaded by InitMappingByEntryId above,
                            // which is why the outer lock spans the load and this block.
                            tool.Id = m_MappingEngine.GetItemId();
                            tool.ClassId = m_MappingEngine.GetDestClassId();
                            tool.GroupId = m_MappingEngine.GetDestClassGroupId();
                            tool.AssetId = m_MappingEngine.GetCadId();
                            // The engine reports the type as a number: 1 maps to Milling and any
                            // other value to Turning, so an unknown code such as 0 or 3 is
                            // reported as Turning.
                            tool.ToolType = m_MappingEngine.GetToolType() == 1 ? Mapping.Tool.DataContracts.Models.ToolType.Milling : Mapping.Tool.DataContracts.Models.ToolType.Turning;
                            // 2 maps to Metric and every other value to Inch; for example a result
                            // of 1 gives Inch.
                            tool.UnitOfMeasure = m_MappingEngine.GetMetricOrInch() == 2 ? Mapping.Tool.DataContracts.Models.UnitOfMeasure.Metric : Mapping.Tool.DataContracts.Models.UnitOfMeasure.Inch;
                            // One Parameter is created per dictionary value, in the dictionary's
                            // enumeration order; the keys themselves are not used.
                            tool.Parameters = mappingVals.Values.Select(v => v.ToParameter()).ToList();
                        });
                    }

                    return tool;
                }
                catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
                {
                    // Reading and conversion failures are logged and replaced with
                    // InternalDataServiceException, while the lock is released as the exception
                    // leaves the lock block.
                    Logger.Error("InternalException in GetTool()! Check V4 log file for further details.");
                    Logger.Error($"Message: {ex.Message}");
                    Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                    Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                    Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                    Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                    throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception occured in GetTool()! Check V4 log file for further details.");
                    Logger.Error($"Error Type: {ex.GetType().FullName}");
                    Logger.Error($"Message: {ex.Message}");

                    throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
                }
            }
        }

        /// <summary>
        /// Gets information about the tool with the given id
        /// </summary>
        /// <param name="toolId">Id of the tool to get</param>
        /// <returns>Tool with the given id</returns>
        public async Task<Mapping.Tool.DataContracts.Models.Tool> GetToolAsync(string toolId)
        {
            // Runs GetTool on the thread pool; the null result for an unloaded tool passes through
            // unchanged.
            return await Task.Run(() => GetTool(toolId));
        }

        /// <summary>
        /// Gets a package of files for the given asset id
        /// </summary>
        /// <param name="assetId">Asset id to search for</param>
        /// <param name="fileTypeFilter">File type to filter the result of the files</param>
        /// <returns>Stream of files packed to ZIP</returns>
        public Stream GetFilePackage(string assetId, MappingFileType? fileTypeFilter = null)
        {
            // Reads the solid directory from the tool engine, collects files matching the asset id
            // and optional file type, and returns them packed into an in-memory ZIP stream
            // positioned at its start.
            Logger.TraceCall(() => GetFilePackage(assetId, fileTypeFilter));

            // The solid directory comes from the engine, so the engine must be connected even
            // though the file search itself is on disk.
            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                string dir;

                lock (m_Lock)
                {
                    // Only the directory lookup needs the engine and the lock; the file search and
                    // zipping below run without the lock.
                    dir = m_MappingEngine.GetSolidDir();
                }

                // An empty directory is an error; it is thrown as a plain Exception that the
                // general catch below turns into InternalDataServiceException.
                if (string.IsNullOrEmpty(dir))
                {
                    Logger.Error("Solid directory not defined!");
                    throw new Exception("Solid directory not defined!");
                }

                // The engine may return the directory wrapped in double quotes; they are removed
                // before the search, so a value such as "\"solids\"" becomes solids.
                if (dir.Contains("\""))
                {
                    Logger.Warn("Solid directory contains double quotes! Will be removed for searching.");
                    dir = dir.Replace("\"", "");
                }

                // An empty or null asset id is only warned about; control then skips to the end
                // and returns Stream.Null instead of a ZIP.
                if (string.IsNullOrEmpty(assetId))
                {
                    Logger.Warn("CadId not defined!");
                }
                else
                {
                    Logger.Info($"Searching in solid directory '{dir}' with CADID {assetId}");
                    // The extension method receives the debug flag, the asset id and the optional
                    // filter; a null filter is passed through as-is.
                    var foundFiles = dir.GetListOfMatchingFiles(m_DebugMode, assetId, fileTypeFilter);

                    if (m_DebugMode)
                    {
                        LogFiles(foundFiles);
                    }

                    // The ZipFile is disposed when the using block exits, after the archive has
                    // been written into the memory stream.
                    using (var zip = new ZipFile())
                    {
                        // Passing false and an empty path puts every file at the root of the
                        // archive without its source directory structure, so two matching files
                        // with the same name in different folders would collide.
                        zip.AddFiles(foundFiles.Select(f => f.FullName), false, string.Empty);
                        // The memory stream is not disposed here; ownership passes to the caller,
                        // who must dispose it.
                        var memoryStream = new MemoryStream();
                        zip.Save(memoryStream);
                        // Saving leaves the position at the end, so it is rewound to let the
                        // caller read the archive from the first byte.
                        memoryStream.Seek(0, SeekOrigin.Begin);

                        return memoryStream;
                    }
                }
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                // Wrapper and other errors, including the missing-directory exception above, all
                // end as InternalDataServiceException with the same message.
                Logger.Error("InternalException in GetFilePackage()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in GetFilePackage()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }

            // Reached only when the asset id was null or empty; Stream.Null reads as empty and
            // needs no disposal.
            return Stream.Null;
        }

        /// <summary>
        /// Gets a package of files for the given asset id
        /// </summary>
        /// <param name="assetId">Asset id to search for</param>
        /// <param name="fileTypeFilter">File type to filter the result of the files</param>
        /// <returns>Stream of files packed to ZIP</returns>
        public async Task<Stream> GetFilePackageAsync(string assetId, MappingFileType? fileTypeFilter = null)
        {
            // The returned stream is produced on a thread-pool thread and handed to the awaiting
            // caller, who owns it.
            return await Task.Run(() => GetFilePackage(assetId, fileTypeFilter));
        }

        /// <summary>
        /// Gets zipped files from solid directory
        /// </summary>
        /// <param name="assetId">Asset id for identification tool assembly</param>
        /// <returns>List of file infos</returns>
        public List<SolidConverterFileInfo> GetFileInfos(string assetId)
        {
            // Same directory lookup and quote removal as GetFilePackage, but returns file metadata
            // instead of file contents.
            Logger.TraceCall(() => GetFileInfos(assetId));

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                string dir;

                lock (m_Lock)
                {
                    dir = m_MappingEngine.GetSolidDir();
                }

                // Missing directory raises a plain Exception that the catch below turns into
                // InternalDataServiceException.
                if (string.IsNullOrEmpty(dir))
                {
                    Logger.Error("Solid directory not defined!");
                    throw new Exception("Solid directory not defined!");
                }

                if (dir.Contains("\""))
                {
                    Logger.Warn("Solid directory contains double quotes! Will be removed for searching.");
                    dir = dir.Replace("\"", "");
                }

                // Unlike GetFilePackage, an empty asset id yields an empty list rather than an
                // empty stream.
                if (string.IsNullOrEmpty(assetId))
                {
                    Logger.Warn("CadId not defined!");

                    return new List<SolidConverterFileInfo>();
                }

                Logger.Info($"Searching in solid directory '{dir}' with CADID {assetId}");

                // The metadata search receives no file type filter, so every matching file type is
                // returned.
                var fileInfos = dir.GetListOfMatchingFileInfos(m_DebugMode, assetId);

                if (m_DebugMode)
                {
                    LogFileInfos(fileInfos);
                }

                // The list from the extension method is returned as-is, without copying.
                return fileInfos;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in GetFileInfos()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in GetFileInfos()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
        }

        /// <summary>
        /// Gets zipped files from solid directory
        /// </summary>
        /// <param name="assetId">Asset id for identification tool assembly</param>
        /// <returns>List of file infos</returns>
        public async Task<List<SolidConverterFileInfo>> GetFileInfosAsync(string assetId)
        {
            return await Task.Run(() => GetFileInfos(assetId));
        }

        /// <summary>
        /// Gets a list of tool assemblies from the AltaBex using the given filter
        /// </summary>
        /// <param name="requestFilter">List of parameter and data filters</param>
        /// <returns>Tool assemblies from the AltaBex using the given filter</returns>
        public List<Mapping.Tool.DataContracts.Models.Tool> GetTools(RequestFilter requestFilter)
        {
            // Queries the tool engine for all tools of a destination class, optionally filtered by
            // parameter filters and a change time, and converts each returned value list into one
            // Tool.
            Logger.TraceCall(() => GetTools(requestFilter));

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            //load the tools by destination class
            var mappingValuesLists = new List<List<clrMappingValBase>>();

            try
            {
                // Logging the filter is inside the try, so a null requestFilter fails here in
                // debug mode, or at the condition below otherwise, and is reported as
                // InternalDataServiceException.
                if (m_DebugMode)
                {
                    LogRequestFilter(requestFilter);
                }

                // The engine fills mappingValuesLists by reference with one inner list per tool
                // found.
                ExecuteBlock("Mapping engine call for GetToolListByDestClass()", () =>
                {
                    // The change-time filter is applied only when both the timestamp and its
                    // comparer are set; with only one of them the call ignores the change time
                    // entirely.
                    if (requestFilter.ChangedSince.HasValue && requestFilter.ChangedSinceComparer.HasValue)
                    {
                        lock (m_Lock)
                        {
                            // Null ParameterIds and ParameterFilters are replaced with empty lists
                            // before the call; each filter is converted to the engine's filter
                            // type, and the date is converted with ToIxvanorTimestamp and the
                            // comparer with ToEquationSign.
                            m_MappingEngine.GetToolListByDestClass(
                                ref mappingValuesLists,
                                requestFilter.ClassId,
                                requestFilter.ParameterIds ?? new List<string>(),
                                requestFilter.ParameterFilters != null ? requestFilter.ParameterFilters.Select(p => p.ToClrMappingParameterFilter()).ToList() : new List<clrMappingParameterFilter>(), requestFilter.ChangedSince.Value.ToIxvanorTimestamp(),
                                requestFilter.ChangedSinceComparer.Value.ToEquationSign()
                            );
                        }
                    }
                    else
                    {
                        lock (m_Lock)
                        {
                            // The overload without a change time, used when either ChangedSince or
                            // ChangedSinceComparer is missing.
                            m_MappingEngine.GetToolListByDestClass(
                                ref mappingValuesLists,
                                requestFilter.ClassId,
                                requestFilter.ParameterIds ?? new List<string>(),
                                requestFilter.ParameterFilters != null ? requestFilter.ParameterFilters.Select(p => p.ToClrMappingParameterFilter()).ToList() : new List<clrMappingParameterFilter>()
                            );
                        }
                    }
                });

                // Only the count of found tools is traced, not their content.
                if (m_DebugMode)
                {
                    LogTools(mappingValuesLists);
                }

                List<Mapping.Tool.DataContracts.Models.Tool> tools = new List<Mapping.Tool.DataContracts.Models.Tool>();

                // Conversion runs outside the lock, as it touches only the lists already copied
                // out of the engine.
                ExecuteBlock("Transfering mapping engine structure to Tool structure", () =>
                {
                    foreach (List<clrMappingValBase> mappingValuesList in mappingValuesLists)
                    {
                        // Each inner list becomes one Tool, so the result has as many entries as
                        // the engine returned lists, in the same order.
                        tools.Add(mappingValuesList.ToTool());
                    }
                });

                return tools;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                // Both catch paths use the same message, so the log is the only place that tells
                // wrapper failures from other errors.
                Logger.Error("InternalException in GetTools()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while getting list of tool assemlies from mapping!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in GetTools()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while getting list of tool assemlies from mapping!");
            }
        }

        /// <summary>
        /// Gets a list of tool assemblies from the AltaBex using the given filter
        /// </summary>
        /// <param name="requestFilter">List of parameter and data filters</param>
        /// <returns>Tool assemblies from the AltaBex using the given filter</returns>
        public async Task<List<Mapping.Tool.DataContracts.Models.Tool>> GetToolsAsync(RequestFilter requestFilter)
        {
            // Runs GetTools on the thread pool; exceptions surface on await.
            return await Task.Run(() => GetTools(requestFilter));
        }

        /// <summary>
        /// Gets a mapped tool list object. Identified by the toolListId
        /// </summary>
        /// <param name="toolListId">Tool list identifier</param>
        /// <returns>Mapped tool list object</returns>
        public Mapping.Tool.DataContracts.Models.MappedToolList GetMappedToolList(string toolListId)
        {
            // Loads the tool list entry into the list engine and returns its id, class, group and
            // parameters; returns null when the entry cannot be loaded.
            Logger.TraceCall(() => GetMappedToolList(toolListId));

            // Guarded by the list engine's flags instead of the tool engine's, since only
            // m_ListMappingEngine is used here.
            if (!m_IsListInitialized || !m_IsListConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            // m_Lock is held from loading the list to reading it, so no other call loads
            // another entry into m_ListMappingEngine in between.
            lock (m_Lock)
            {
                // As in GetTool, the load runs outside the try, so a load failure reaches the
                // caller as a plain Exception.
                if (!InitListMappingByEntryId(toolListId))
                {
                    return null;
                }

                try
                {
                    //load destination param mappings by id
                    var mappingVals = new Dictionary<string, MappingVal>();
                    // The second argument is false here while tool lookups pass true; the list
                    // engine fills the dictionary for the loaded list entry.
                    ExecuteBlock("Mapping engine call for GetDestParameterMap()", () =>
                    {
                        lock (m_Lock)
                        {
                            m_ListMappingEngine.GetDestParameterMap(ref mappingVals, false);
                        }
                    });

                    if (m_DebugMode)
                    {
                        LogMappingVals(mappingVals);
                    }

                    // The list result has no asset id, tool type or unit, only the fields read
                    // below.
                    var toolList = new Mapping.Tool.DataContracts.Models.MappedToolList();

                    ExecuteBlock("Conversion to MappedToolList structure", () =>
                    {
                        lock (m_Lock)
                        {
                            // These getters read the list entry loaded above, which the outer lock
                            // keeps from being replaced.
                            toolList.Id = m_ListMappingEngine.GetItemId();
                            toolList.ClassId = m_ListMappingEngine.GetDestClassId();
                            toolList.GroupId = m_ListMappingEngine.GetDestClassGroupId();
                            toolList.Parameters = mappingVals.Values.Select(v => v.ToParameter()).ToList();
                        }
                    });

                    return toolList;
                }
                catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
                {
                    Logger.Error("InternalException in GetMappedToolList()! Check V4 log file for further details.");
                    Logger.Error($"Message: {ex.Message}");
                    Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                    Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                    Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                    Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");
                    // Logged and rethrown with the same message used by the single-tool lookups.
                    throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception occured in GetMappedToolList()! Check V4 log file for further details.");
                    Logger.Error($"Error Type: {ex.GetType().FullName}");
                    Logger.Error($"Message: {ex.Message}");

                    throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
                }
            }
        }
        
        /// <summary>
        /// Gets a mapped tool list object. Identified by the toolListId
        /// </summary>
        /// <param name="toolListId">Tool list identifier</param>
        /// <returns>Mapped tool list object</returns>
        public async Task<Mapping.Tool.DataContracts.Models.MappedToolList> GetMappedToolListAsync(string toolListId)
        {
            // Runs GetMappedToolList on the thread pool; a null result passes through.
            return await Task.Run(() => GetMappedToolList(toolListId));
        }

        /// <summary>
        /// Gets tool assembly for tool that matches the given tool list id and mapped tool list position
        /// </summary>
        /// <param name="toolListId">Tool list entry id</param>
        /// <param name="listPosition">Tool list entry position</param>
        /// <returns>Merged tool for ToolId with the tool list entry for the given tool list entry position, ParameterParts that came from the tool list entry will be marked as Mapping.Tool.DataContracts.Models.ParameterSource.ToolList, all others will be Mapping.Tool.DataContracts.Models.ParameterSource.Auto</returns>
        public Mapping.Tool.DataContracts.Models.Tool GetToolMergedWithListMapping(string toolListId, int listPosition)
        {
            // Finds the tool list row for the given position, loads the tool that row names into
            // the tool engine, merges the list data at that position into the tool's parameter
            // map, and builds a Tool from the result. Returns null if the row, its entry id or the
            // tool cannot be found.
            Logger.TraceCall(() => GetToolMergedWithListMapping(toolListId, listPosition));

            // Both engines are used, so all four flags must be set.
            if (!m_IsInitialized || !m_IsConnected || !m_IsListInitialized || !m_IsListConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                //load destination param mappings by id
                Mapping.Tool.DataContracts.Models.Tool tool;
                // Filled from the tool engine and then changed in place by the list engine's merge
                // step.
                var mappingVals = new Dictionary<string, MappingVal>();
                // Each inner list is one row of key and value string pairs for the list.
                var listListDatas = new List<List<Tuple<string, string>>>();

                // The list rows are read from the list engine under the lock; the row search below
                // runs on the copied data.
                ExecuteBlock("Mapping engine call for GetListListData()", () =>
                {
                    lock (m_Lock)
                    {
                        m_ListMappingEngine.GetListListData(ref listListDatas, toolListId);
                    }
                });

                // A row matches when it holds the ListPositionKey pair whose value equals the
                // position's text, for example listPosition 3 matches the value "3" and not "03";
                // the first matching row wins if several share a position.
                var listData = listListDatas.FirstOrDefault(lld => lld.Any(ld => ld.Item1 == MappingConstants.ListPositionKey && ld.Item2 == listPosition.ToString()));

                // No row at that position gives a null result rather than an exception.
                if (listData == null)
                {
                    tool = null;
                }
                else
                {
                    // The first EntryIdKey pair in the row names the tool to load.
                    var toolIdTuple = listData.FirstOrDefault(ld => ld.Item1 == MappingConstants.EntryIdKey);

                    // A row without an entry id also yields null.
                    if (toolIdTuple == null)
                    {
                        tool = null;
                    }
                    else
                    {
                        // The value of the entry id pair is the tool id passed to the tool engine
                        // and to the merge step.
                        var toolId = toolIdTuple.Item2;

                        // Loads the tool named by the list entry into m_MappingEngine. The getters
                        // below then read this tool, not the list. If InitAndMap returns false,
                        // the result is null. m_Lock is held from loading the tool and the list to
                        // reading them, so no other call loads another entry in between.
                        lock (m_Lock)
                        {
                            // Unlike GetTool, this load runs inside the try, so its plain
                            // Exception is turned into InternalDataServiceException.
                            if (!InitMappingByEntryId(toolId))
                            {
                                tool = null;
                            }
                            else
                            {
                                // Re-entrant lock on m_Lock, already held by the enclosing block.
                                lock (m_Lock)
                                {
                                    ExecuteBlock("Mapping engine call for GetDestParameterMap()", () =>
                                    {
                                        m_MappingEngine.GetDestParameterMap(ref mappingVals, true);
                                    });
                                }

                                // The list entry is loaded into the list engine again here, so the
                                // merge below works on this list regardless of what the engine
                                // held before; its return value is not checked.
                                m_ListMappingEngine.InitAndMap(toolListId);
                                // Merges the list data for listPosition and the tool id into
                                // mappingVals by reference; per the method's documentation, merged
                                // parts are marked as coming from the tool list.
                                m_ListMappingEngine.MergeWithListMap(ref mappingVals, listPosition, toolId);

                                if (m_DebugMode)
                                {
                                    LogMappingVals(mappingVals);
                                }

                                // Header values come from the tool engine, so they describe the
                                // tool; only the parameters carry the merged list data.
                                var mergedTool = new Mapping.Tool.DataContracts.Models.Tool();

                                lock (m_Lock)
                                {
                                    ExecuteBlock("Conversion to Tool structure", () =>
                                    {
                                        mergedTool.Id = m_MappingEngine.GetItemId();
                                        mergedTool.ClassId = m_MappingEngine.GetDestClassId();
                                        mergedTool.GroupId = m_MappingEngine.GetDestClassGroupId();
                                        mergedTool.AssetId = m_MappingEngine.GetCadId();
                                        // Same codes as GetTool: 1 gives Milling and any other
                                        // value Turning, 2 gives Metric and any other value Inch.
                                        mergedTool.ToolType = m_MappingEngine.GetToolType() == 1 ? Mapping.Tool.DataContracts.Models.ToolType.Milling : Mapping.Tool.DataContracts.Models.ToolType.Turning;
                                        mergedTool.UnitOfMeasure = m_MappingEngine.GetMetricOrInch() == 2 ? Mapping.Tool.DataContracts.Models.UnitOfMeasure.Metric : Mapping.Tool.DataContracts.Models.UnitOfMeasure.Inch;
                                        mergedTool.Parameters = mappingVals.Values.Select(v => v.ToParameter()).ToList();
                                    });
                                }

                                // Assigned inside the lock; the local is only read after both
                                // branches have set it.
                                tool = mergedTool;
                            }
                        }
                    }
                }

                // May be null from any of the three not-found branches above.
                return tool;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in GetToolMergedWithListMapping()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in GetToolMergedWithListMapping()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
        }

        /// <summary>
        /// Gets tool assembly for tool that matches the given tool list id and mapped tool list position
        /// </summary>
        /// <param name="toolListId">Tool list entry id</param>
        /// <param name="listPosition">Tool list entry position</param>
        /// <returns>Merged tool for ToolId with the tool list entry for the given tool list entry position, ParameterParts that came from the tool list entry will be marked as Mapping.Tool.DataContracts.Models.ParameterSource.ToolList, all others will be Mapping.Tool.DataContracts.Models.ParameterSource.Auto</returns>
        public async Task<Mapping.Tool.DataContracts.Models.Tool> GetToolMergedWithListMappingAsync(string toolListId, int listPosition)
        {
            // Runs GetToolMergedWithListMapping on the thread pool; exceptions surface on await.
            return await Task.Run(() => GetToolMergedWithListMapping(toolListId, listPosition));
        }

        /// <summary>
        /// Proofs if tool list with given id exists in mapping.
        /// </summary>
        /// <param name="toolListId">Id of tool list to check</param>
        /// <returns>true if list exists</returns>
        public bool ListExists(string toolListId)
        {
            // Checks the list on the tool engine, so only the tool engine's flags are required
            // even though the subject is a tool list.
            Logger.TraceCall(() => ListExists(toolListId));

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                var result = false;

                lock (m_Lock)
                {
                    // The engine's answer is returned directly; wrapper failures below become
                    // InternalDataServiceException instead of false.
                    result = m_MappingEngine.ListExists(toolListId);
                }

                return result;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in ListExists()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while check if tool list exists!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in ListExists()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while check if tool list exists!");
            }
        }

        /// <summary>
        /// Proofs if tool list with given id exists in mapping.
        /// </summary>
        /// <param name="toolListId">Id of tool list to check</param>
        /// <returns>true if list exists</returns>
        public async Task<bool> ListExistsAsync(string toolListId)
        {
            // Runs ListExists on the thread pool.
            return await Task.Run(() => ListExists(toolListId));
        }

        /// <summary>
        /// Gets a tool list object. Identified by the toolListId
        /// </summary>
        /// <param name="toolListId">Tool list identifier</param>
        /// <returns>Tool list object</returns>
        public Mapping.Tool.DataContracts.Models.ToolList GetToolList(string toolListId)
        {
            // Reads the raw rows for a list from the tool engine and converts each row to a
            // ToolListEntry; the Id is taken from the argument, not from the engine.
            Logger.TraceCall(() => GetToolList(toolListId));

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                // The engine fills this list by reference; an unknown list id leaves it to the
                // engine whether rows are returned.
                List<List<Tuple<string, string>>> listListDatas = new List<List<Tuple<string, string>>>();
                ExecuteBlock("Mapping engine call for GetListListData()", () =>
                {
                    lock (m_Lock)
                    {
                        // Uses m_MappingEngine, whereas GetToolMergedWithListMapping reads rows of
                        // the same kind from m_ListMappingEngine.
                        m_MappingEngine.GetListListData(ref listListDatas, toolListId);
                    }
                });

                // Only Id and ToolListEntries are set; other list fields keep their defaults.
                var toolList = new Mapping.Tool.DataContracts.Models.ToolList();


                ExecuteBlock("Conversion to ToolList structure", () =>
                {
                    // The argument is copied into the result, so the Id is set even when the
                    // engine returned no rows.
                    toolList.Id = toolListId;
                    // One entry per row, in the engine's order; an empty row list gives an empty
                    // entry list.
                    toolList.ToolListEntries = listListDatas.Select(ld => ld.ToToolListEntry()).ToList();
                });

                return toolList;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in GetToolLists()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in GetToolLists()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
        }

        /// <summary>
        /// Gets a tool list object. Identified by the toolListId
        /// </summary>
        /// <param name="toolListId">Tool list identifier</param>
        /// <returns>Tool list object</returns>
        public async Task<Mapping.Tool.DataContracts.Models.ToolList> GetToolListAsync(string toolListId)
        {
            // Runs GetToolList on the thread pool.
            return await Task.Run(() => GetToolList(toolListId));
        }

        /// <summary>
        /// Gets tool lists from the AltaBex
        /// </summary>
        /// <param name="materialId">Workpiece material</param>
        /// <param name="machineId">Machine identifier</param>
        /// <param name="ncProgramId">NC Program identifier</param>
        /// <param name="workpieceDescription">Part name</param>
        /// <param name="toolListId">Tool list identifier</param>
        /// <returns>Tool lists from the AltaBex</returns>
        public List<Mapping.Tool.DataContracts.Models.SimpleToolList> GetToolLists(string materialId = "", string machineId = "", string ncProgramId = "", string workpieceDescription = "", string toolListId = "")
        {
            // Reads every list header row from the tool engine and keeps those that match all
            // given, non-empty criteria; with all defaults, every list is returned.
            Logger.TraceCall(() => GetToolLists(materialId, machineId, ncProgramId, workpieceDescription, toolListId));

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                // Filled by GetListData with one row of key and value pairs per list.
                var listListDatas = new List<List<Tuple<string, string>>>();

                lock (m_Lock)
                {
                    ExecuteBlock("Mapping engine call for GetListData()", () =>
                    {
                        // GetListData takes no criteria, so all lists are read and filtering
                        // happens in memory below.
                        m_MappingEngine.GetListData(ref listListDatas);
                    });
                }

                // Built outside the lock from the copied rows.
                List<Mapping.Tool.DataContracts.Models.SimpleToolList> toolLists = new List<Mapping.Tool.DataContracts.Models.SimpleToolList>();

                this.ExecuteBlock("Transfering mapping engine structure to SimpleToolList structure", () =>
                {
                    foreach (List<Tuple<string, string>> listListData in listListDatas)
                    {
                        // Each row returned by GetListData becomes one SimpleToolList, kept when it
                        // equals each non-empty argument.
                        var toolList = listListData.ToToolList();

                        // Each argument is either ignored when null or empty, or compared with
                        // exact, case-sensitive equality. Example: machineId "M1" with other
                        // arguments empty keeps only rows whose MachineId is "M1".
                        if ((string.IsNullOrEmpty(materialId) || toolList.MaterialId == materialId) &&
                            (string.IsNullOrEmpty(machineId) || toolList.MachineId == machineId) &&
                            (string.IsNullOrEmpty(ncProgramId) || toolList.NcProgramId == ncProgramId) &&
                            (string.IsNullOrEmpty(workpieceDescription) || toolList.WorkpieceDescription == workpieceDescription) &&
                            (string.IsNullOrEmpty(toolListId) || toolList.Id == toolListId))
                        {
                            toolLists.Add(toolList);
                        }
                    }
                });

                return toolLists;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in GetToolLists()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in GetToolLists()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
        }

        /// <summary>
        /// Gets tool lists from the AltaBex
        /// </summary>
        /// <param name="materialId">Workpiece material</param>
        /// <param name="machineId">Machine identifier</param>
        /// <param name="ncProgramId">NC Program identifier</param>
        /// <param name="workpieceDescription">Part name</param>
        /// <param name="toolListId">Tool list identifier</param>
        /// <returns>Tool lists from the AltaBex</returns>
        public async Task<List<Mapping.Tool.DataContracts.Models.SimpleToolList>> GetToolListsAsync(string materialId = "", string machineId = "", string ncProgramId = "", string workpieceDescription = "", string toolListId = "")
        {
            // Runs GetToolLists on the thread pool.
            return await Task.Run(() => GetToolLists(materialId, machineId, ncProgramId, workpieceDescription, toolListId));
        }

        /// <summary>
        /// Transfers mapping engine tool list structure into AltaBex
        /// </summary>
        /// <param name="toolList">Tool list to transfer to AltaBex</param>
        /// <param name="deleteExistingList">true if the whole tool list should be deleted first</param>
        /// <param name="deleteExistingEntries">Tool list entry lock level</param>
        /// <returns>true when the tool list has been transferred</returns>
        public bool TransferList(Mapping.Tool.DataContracts.Models.ToolList toolList, bool deleteExistingList, Mapping.Tool.DataContracts.Models.ToolListEntryTypeFlags? deleteExistingEntries)
        {
            // Validates the list, then inserts or updates it through UpSertList on the tool
            // engine; the delete flags are converted to the short values the engine expects.
            Logger.TraceCall(() => TransferList(toolList, deleteExistingList, deleteExistingEntries));

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            // Converted to the engine's numeric flag: true gives 1, false gives 0.
            var bDelete = (short) (deleteExistingList ? 1 : 0);
            // The flags enum is cast to its integer value and then to short; null gives 0. For
            // example a flags value of 3 passes as 3, and values beyond the short range would wrap
            // on the cast.
            var delListListIdTypeBitMode = (short) (deleteExistingEntries.HasValue ? (int) deleteExistingEntries.Value : 0);

            // Logged before validation and outside the try, so a null toolList or null entry list
            // fails here with an unwrapped exception in debug mode.
            if (m_DebugMode)
            {
                LogToolListTransfer(toolList.Id, toolList.NcProgramId, toolList.WorkpieceDescription, toolList.MachineId, toolList.ToolListEntries.ToClrListList(), bDelete, delListListIdTypeBitMode);
            }

            try
            {
                // Validation runs inside the try, so the ValidationException thrown below is
                // caught by the general handler and reaches the caller as
                // InternalDataServiceException.
                var validationResult = ValidateToolList(toolList);

                // Only errors stop the transfer; nothing is sent to the engine if any entry fails
                // validation.
                if (validationResult.ContainsErrors)
                {
                    throw new ValidationException(validationResult);
                }

                bool transferResult;
                // The entries are converted again here, separately from the debug log call above.
                lock (m_Lock)
                {
                    transferResult = m_MappingEngine.UpSertList(
                        toolList.Id,
                        toolList.NcProgramId,
                        toolList.WorkpieceDescription,
                        toolList.MachineId,
                        toolList.ToolListEntries.ToClrListList(),
                        bDelete,
                        delListListIdTypeBitMode
                    );
                }

                // The engine's return value is passed through; false means the engine reported no
                // transfer without throwing.
                return transferResult;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in TransferList()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while transfering tool list!");
            }
            catch (Exception ex)
            {
                // Also handles the ValidationException thrown above, whose details then appear
                // only through its message in the log.
                Logger.Error("Exception in TransferList()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while transfering tool list!");
            }
        }

        /// <summary>
        /// Transfers mapping engine tool list structure into AltaBex
        /// </summary>
        /// <param name="toolList">Tool list to transfer to AltaBex</param>
        /// <param name="deleteExistingList">true if the whole tool list should be deleted first</param>
        /// <param name="deleteExistingEntries">Tool list entry lock level</param>
        /// <returns>true when the tool list has been transferred</returns>
        public async Task<bool> TransferListAsync(Mapping.Tool.DataContracts.Models.ToolList toolList, bool deleteExistingList, Mapping.Tool.DataContracts.Models.ToolListEntryTypeFlags? deleteExistingEntries)
        {
            // Runs TransferList on the thread pool.
            return await Task.Run(() => TransferList(toolList, deleteExistingList, deleteExistingEntries));
        }

        /// <summary>
        /// Performs client side validation
        /// </summary>
        /// <param name="toolList">Tool list to validate</param>
        /// <returns>ValidationResult</returns>
        private ValidationResult ValidateToolList(Mapping.Tool.DataContracts.Models.ToolList toolList)
        {
            // Checks each entry before transfer; currently the only rule is that a cutting time
            // must fit into five digits.
            var result = new ValidationResult();

            foreach (var listEntry in toolList.ToolListEntries)
            {
                // Null entries are skipped rather than reported.
                if (listEntry == null)
                {
                    continue;
                }

                // Entries without a cutting time pass this check.
                if (listEntry.CuttingTime != null)
                {
                    // Values of 100000 or more need six digits; for example 99999 passes and
                    // 100000 adds a CuttingTime failure with 5 as the digit limit in the message.
                    if (listEntry.CuttingTime.Value >= 100000)
                    {
                        result.Errors.Add(new ValidationFailure("CuttingTime", string.Format(Properties.Resources.MaximumDigitsExceeded, 5)));
                    }
                }
            }

            // The flag is derived from the collected failures so callers only need to check
            // ContainsErrors.
            result.ContainsErrors = result.Errors.Any();

            return result;
        }

        /// <summary>
        /// Gets meta data for the current mapping / environment configuration
        /// </summary>
        /// <returns>Mapping meta data</returns>
        public SystemInfo GetSystemData()
        {
            // Reads system key and value pairs from the tool engine and converts them to a
            // SystemInfo.
            Logger.TraceCall(() => GetSystemData());

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                // Starts as null and is expected to be filled by the engine through the ref
                // parameter before conversion.
                List<Tuple<string, string>> listSystemData = null;
                lock (m_Lock)
                {
                    m_MappingEngine.GetSystemData(ref listSystemData);
                }

                // If the engine left the list null, the conversion's failure is reported through
                // the catch below as InternalDataServiceException.
                return listSystemData.ToSystemInfo();
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in GetSystemData()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");
                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in GetSystemData()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool or parameter mappings!");
            }
        }

        /// <summary>
        /// Gets meta data for the current mapping / environment configuration
        /// </summary>
        /// <returns>Mapping meta data</returns>
        public async Task<SystemInfo> GetSystemDataAsync()
        {
            // Runs GetSystemData on the thread pool.
            return await Task.Run(() => this.GetSystemData());
        }

        /// <summary>
        /// Gets list of machines from AltaBex for the current system
        /// </summary>
        /// <returns>List of machines getting from AltaBex for the current system</returns>
        public List<Mapping.Tool.DataContracts.Models.Machine> GetMachines()
        {
            // Reads one row per machine from the tool engine and converts each row to a Machine.
            Logger.TraceCall(() => GetMachines());

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                // Filled by reference; one inner list per machine.
                var machineDatas = new List<List<Tuple<string, string>>>();
                lock (m_Lock)
                {
                    ExecuteBlock("Mapping engine call for GetMachineData()", () =>
                    {
                        m_MappingEngine.GetMachineData(ref machineDatas);
                    });
                }

                List<Mapping.Tool.DataContracts.Models.Machine> machines = new List<Mapping.Tool.DataContracts.Models.Machine>();

                // Conversion runs outside the lock on the copied rows, keeping the engine's order.
                ExecuteBlock("Transfering mapping engine structure to Machine structure", () =>
                {
                    foreach (List<Tuple<string, string>> machineData in machineDatas)
                    {
                        machines.Add(machineData.ToMachine());
                    }
                });

                return machines;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in GetMachines()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while loading machines!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in GetMachines()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading machines!");
            }
        }

        /// <summary>
        /// Gets list of machines from AltaBex for the current system
        /// </summary>
        /// <returns>List of machines getting from AltaBex for the current system</returns>
        public async Task<List<Mapping.Tool.DataContracts.Models.Machine>> GetMachinesAsync()
        {
            // Runs GetMachines on the thread pool.
            return await Task.Run(() => this.GetMachines());
        }

        /// <summary>
        /// Gets states of tool for the given tool identifier
        /// </summary>
        /// <param name="toolId">Tool identifier for getting tool states</param>
        /// <returns>List of tool states</returns>
        public List<Mapping.Tool.DataContracts.Models.ToolState> GetToolStates(string toolId)
        {
            // Asks the engine for the new and worn state of a tool and returns up to two ToolState
            // entries.
            Logger.TraceCall(() => GetToolStates(toolId));

            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            try
            {
                var toolStates = new List<Mapping.Tool.DataContracts.Models.ToolState>();
                // All six outputs start as null; the engine fills them through ref parameters.
                string newStateId = null, newStateName = null, newStateNote = null, wornStateId = null, wornStateName = null, wornStateNote = null;

                lock (m_Lock)
                {
                    // One engine call returns both states at once, each as id, name and note.
                    m_MappingEngine.GetToolStateInfo(toolId, ref newStateId, ref newStateName, ref newStateNote, ref wornStateId, ref wornStateName, ref wornStateNote);
                }

                // A state is included only if the engine returned a non-empty id; its name and
                // note may still be null.
                if (!string.IsNullOrEmpty(newStateId))
                {
                    toolStates.Add(new Mapping.Tool.DataContracts.Models.ToolState()
                    {
                        Id = newStateId,
                        StateNumber = Mapping.Tool.DataContracts.Models.StateNumber.New,
                        Name = newStateName,
                        Note = newStateNote
                    });
                }

                // The worn state is added after the new state, so when both exist the list is
                // ordered New, Worn.
                if (!string.IsNullOrEmpty(wornStateId))
                {
                    toolStates.Add(new Mapping.Tool.DataContracts.Models.ToolState()
                    {
                        Id = wornStateId,
                        StateNumber = Mapping.Tool.DataContracts.Models.StateNumber.Worn,
                        Name = wornStateName,
                        Note = wornStateNote
                    });
                }


                // May be empty when the engine returned neither id.
                return toolStates;
            }
            catch (ClrTlsExtWrapper.WrapperException.InternalException ex)
            {
                Logger.Error("InternalException in GetToolStates()! Check V4 log file for further details.");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"ErrorMode: {ex.GetErrorMode()}");
                Logger.Error($"ErrMsgNr: {ex.GetErrMsgNr()}");
                Logger.Error($"ErrMsgParamList: [{string.Join("] / [ ", ex.GetErrMsgParamList())}]");
                Logger.Error($"LastInnerMsg: {ex.GetLastInnerMsg()}");

                throw new InternalDataServiceException("Error while loading tool states!");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in GetToolStates()! Check V4 log file for further details.");
                Logger.Error($"Error Type: {ex.GetType().FullName}");
                Logger.Error($"Message: {ex.Message}");

                throw new InternalDataServiceException("Error while loading tool states!");
            }
        }

        /// <summary>
        /// Gets states of tool for the given tool identifier
        /// </summary>
        /// <param name="toolId">Tool identifier for getting tool states</param>
        /// <returns>List of tool states</returns>
        public async Task<List<Mapping.Tool.DataContracts.Models.ToolState>> GetToolStatesAsync(string toolId)
        {
            // Runs GetToolStates on the thread pool.
            return await Task.Run(() => GetToolStates(toolId));
        }
        #endregion

        #region dump/logging

        /// <summary>
        /// Fetches the tool engine's dump text for the currently loaded entry and writes it at
        /// trace level; throws if the tool engine is not ready.
        /// </summary>
        private void LogDump()
        {
            if (!m_IsInitialized || !m_IsConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            // Starts empty and is replaced by the engine through the ref parameter.
            var dumpMsg = string.Empty;
            lock (m_Lock)
            {
                m_MappingEngine.GetDumpMsg(ref dumpMsg);
            }
            Logger.Trace(dumpMsg);
        }

        /// <summary>
        /// Same as LogDump for the list engine, guarded by the list flags.
        /// </summary>
        private void LogListDump()
        {
            if (!m_IsListInitialized || !m_IsListConnected)
            {
                throw new Contracts.InitializationException(Properties.Resources.InitializationFailureMessage);
            }

            var dumpMsg = string.Empty;
            lock (m_Lock)
            {
                m_ListMappingEngine.GetDumpMsg(ref dumpMsg);
            }
            Logger.Trace(dumpMsg);
        }

        /// <summary>
        /// Writes one trace line per parameter, listing each value with its keys. Example:
        /// parameter P1 with values a (keys k1, k2) and b (key k3) logs "P1 /  -&gt; [a (k1 / k2)]
        /// | [b (k3)]".
        /// </summary>
        private void LogMappingVals(Dictionary<string, MappingVal> mappingVals)
        {
            foreach (var mappingVal in mappingVals.Values)
            {
                // Each value is rendered as its string value followed by its keys joined with " /
                // " in parentheses.
                var valuesForParameter = mappingVal.Val.Values.Select(v => v.sVal + " (" + string.Join(" / ", v.lsKeyVal) + ")");

                // The second placeholder is always filled with an empty string, which is why the
                // logged line has an empty field between the slashes.
                Logger.Trace("{0} / {1} -> [{2}]", mappingVal.sParameterId, "", string.Join("] | [", valuesForParameter));
            }
        }

        /// <summary>
        /// Only file names are logged, not their full paths.
        /// </summary>
        private void LogFiles(IEnumerable<FileInfo> foundFiles)
        {
            foreach (var foundFile in foundFiles)
            {
                Logger.Trace(foundFile.Name);
            }
        }

        /// <summary>
        /// One trace line per file with name, type, media type and modification time.
        /// </summary>
        private void LogFileInfos(IEnumerable<SolidConverterFileInfo> fileInfos)
        {
            foreach (var fileInfo in fileInfos)
            {
                Logger.Trace("{0} / {1} / {2} / {3}", fileInfo.FileName, fileInfo.FileType, fileInfo.MediaType, fileInfo.LastModified);
            }
        }

        /// <summary>
        /// Logs only the number of tools, not their contents.
        /// </summary>
        private void LogTools(List<List<clrMappingValBase>> mappingValuesLists)
        {
            Logger.Trace($"'{mappingValuesLists.Count}' tools recieved:");
        }

        /// <summary>
        /// Traces the filter's class, parameter ids, parameter filters and change-time condition;
        /// null collections are logged as empty.
        /// </summary>
        private void LogRequestFilter(RequestFilter requestFilter)
        {
            Logger.Trace("[RequestFilter]");
            Logger.Trace($"ClassId: {requestFilter.ClassId}");
            // Parameter ids are joined with "|", for example "D|L" for ids D and L.
            Logger.Trace($"ParameterIds: {string.Join("|", requestFilter.ParameterIds ?? new List<string>())}");
            Logger.Trace("ParameterFilters:");

            // A null filter collection is replaced by an empty sequence so the loop below runs
            // zero times.
            var parameterFilters = requestFilter.ParameterFilters ?? Enumerable.Empty<Mapping.Tool.DataContracts.Filters.ParameterFilter>();

            foreach (var parameterFilter in parameterFilters)
            {
                LogParameterFilter(parameterFilter);
            }

            // Logged under the same condition GetTools uses to choose the overload, so the trace
            // shows whether the change-time filter was applied.
            if (requestFilter.ChangedSince.HasValue && requestFilter.ChangedSinceComparer.HasValue)
            {
                Logger.Trace($"ChangedSince: {requestFilter.ChangedSinceComparer.Value.ToSign()} {requestFilter.ChangedSince.Value} ({requestFilter.ChangedSince.Value.ToIxvanorTimestamp()})");
            }
        }

        /// <summary>
        /// One line per filter: id, comparison sign, value and the value type's name.
        /// </summary>
        private void LogParameterFilter(Mapping.Tool.DataContracts.Filters.ParameterFilter parameterFilter)
        {
            Logger.Trace($"{parameterFilter.Id} {parameterFilter.CompareExpression.ToSign()} {parameterFilter.Value} ({parameterFilter.ValueType.Name})");
        }

        /// <summary>
        /// Traces the arguments of an UpSertList call before it is made, followed by one line per
        /// converted entry.
        /// </summary>
        private void LogToolListTransfer(string msListId, string msNcProgram, string msPartName, string msMachineId, IEnumerable<clrListList> lclrListList, short bDelete, short delListListIdTypeBitMode)
        {
            Logger.Trace($"{nameof(msListId)}: {msListId}");
            Logger.Trace($"{nameof(msNcProgram)}: {msNcProgram}");
            Logger.Trace($"{nameof(msPartName)}: {msPartName}");
            Logger.Trace($"{nameof(msMachineId)}: {msMachineId}");
            Logger.Trace($"{nameof(bDelete)}: {bDelete}");
            Logger.Trace($"{nameof(delListListIdTypeBitMode)}: {delListListIdTypeBitMode}");

            // Each entry line shows its id, id type, tool number and cut time as converted for the
            // engine.
            foreach (var clrListList in lclrListList)
            {
                Logger.Trace("{0} / {1} / {2} / {3}", clrListList.m_sId, clrListList.m_IdType, clrListList.m_sToolNumber, clrListList.m_sCutTime);
            }
        }

        /// <summary>
        /// Executes the given action and measures its execution time
        /// </summary>
        /// <param name="actionName">The name of the action to log</param>
        /// <param name="action">Action to execute</param>
        private void ExecuteBlock(string actionName, Action action)
        {
            // The stopwatch is only started and read in debug mode; outside debug mode the action
            // simply runs.
            var stopWatch = new Stopwatch();
            if (m_DebugMode)
            {
                stopWatch.Reset();
                stopWatch.Start();
            }

            // Exceptions from the action propagate and skip the timing log, so only blocks that
            // complete are traced.
            action();

            if (m_DebugMode)
            {
                stopWatch.Stop();
                // Milliseconds are divided by 1000.0 to give seconds; for example 1234 ms is
                // logged as 1.23s with a culture that uses two decimal digits for "F".
                Logger.Trace($"[{actionName}] finished after: {(stopWatch.ElapsedMilliseconds / 1000.0).ToString("F")}s");
            }
        }
        #endregion

        #region dispose

        /// <summary>
        /// Destructor
        /// </summary>
        ~CamDataServiceClient()
        {
            // The finalizer passes false, so the engines are not touched here; only an explicit
            // Dispose releases them.
            Dispose(false);
        }

        /// <summary>
        /// Dispose CamDataServiceClient
        /// </summary>
        public void Dispose()
        {
            // Disposing with true releases both engines, and GC.SuppressFinalize then keeps the
            // finalizer from running later.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Real dispose 
        /// </summary>
        /// <param name="disposing">true if disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls harmless: only the first call does any work.
            if (!m_IsDisposed)
            {
                // The flag is set before cleanup, so a failing engine Dispose still counts as
                // disposed and is not retried.
                m_IsDisposed = true;
                if (disposing)
                {
                    try
                    {
                        // The tool engine is disposed first; if it throws, the list engine's
                        // Dispose is skipped because both sit in one try block.
                        m_MappingEngine.Dispose();
                        m_ListMappingEngine.Dispose();

                    }
                    catch (Exception)
                    {
                        // don't throw ... this is just cleanup anyway
                    }
                }
            }
        }

        #endregion
    }
}
