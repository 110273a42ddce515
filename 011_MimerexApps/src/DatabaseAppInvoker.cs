/*
 * Keeps an in-memory cache of compiled script assemblies, keyed by script id, in step with a
 * script repository, and runs the types those assemblies contain. Each call that looks up
 * implementations first refreshes the cache. The refresh drops scripts that are no longer included
 * or no longer present, compiles includable scripts not yet cached, and then recompiles scripts
 * changed since the last refresh. A signed script whose signature fails validation is not
 * compiled, and its whole app is disabled and evicted. Implementing types are then filtered by
 * whether their script carries a codesign, instantiated and invoked, and successful runs may be
 * recorded as performance data.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Apps;
using Mimerex.Apps.API;
using Mimerex.Apps.Cache;
using Mimerex.Apps.Model;
using Mimerex.Apps.Repository;
using IPropertyRepository = Mimerex.Apps.Repository.IPropertyRepository;
using IScriptRepository = Mimerex.Apps.Repository.IScriptRepository;
using Mimerex.Apps.Utils;
using Mimerex.Global.Performance;
using Mimerex.Global.Performance.Models;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;

namespace Mimerex.Apps
{
    public class DatabaseAppInvoker : IAppInvoker
    {
        #region Private fields

        /// <summary>
        /// Cut-off passed to GetChangedCompilable. Because it starts at MinValue, the first refresh
        /// asks for every changed compilable script, though scripts already compiled in that same
        /// refresh are filtered out.
        /// </summary>
        private DateTime LastCompilation = DateTime.MinValue;
        /// <summary>
        /// The repositories are internal and not readonly, so code in the same assembly can replace
        /// them before use.
        /// </summary>
        internal IScriptRepository scriptRepository = new ScriptRepository();
        internal IPropertyRepository propertyRepository = new PropertyRepository();
        internal IAppRepository appRepository = new AppRepository();

        /// <summary>
        /// Maps a script id to its compilation result, script and loaded assembly. An id has an
        /// entry only after a successful compile, and a failed compile removes any older entry.
        /// </summary>
        private readonly IDictionary<int, ScriptAssembly> AssemblyCache = new ConcurrentDictionary<int, ScriptAssembly>();
        internal readonly Compiler Compiler = new Compiler();
        /// <summary>
        /// Guards the check-then-change steps on AssemblyCache. Compilation itself runs outside
        /// this lock.
        /// </summary>
        private readonly object AssemblyCacheLock = new object();
        private readonly ILogger logger = AppsConfig.Logger;
        /// <summary>
        /// Used only for sampling in ShouldWriteRecord.
        /// </summary>
        private Random Rand = new Random();

        #endregion Private fields
        #region Private methods

        #region General methods

        /// <summary>
        /// Refreshes the cache containing loaded assemblies based on the current timestamp.
        /// </summary>
        ///
        private void RefreshAssemblyCache()
        {
            DateTime refreshStart = DateTime.UtcNow;
            // Returns the scripts handled in this pass, so the changed-script step does not
            // compile them a second time.
            IDictionary<int, Script> compiledScripts = RemoveDisabledAndRemovedScripts();
            RecompileChangedScripts(compiledScripts);
            // The timestamp is taken before the repository is read, so a script changed while
            // compilation is running has a later change time and is picked up by the next
            // GetChangedCompilable call.
            LastCompilation = refreshStart;
        }

        /// <summary>
        /// Removes disabled or removed scripts from the assembly cache and adds newly compilable scripts.
        /// </summary>
        ///
        /// <returns>A dictionary of script IDs and their corresponding Script objects that need to be recompiled.</returns>
        private IDictionary<int, Script> RemoveDisabledAndRemovedScripts()
        {
            // Each entry pairs a script with its include flag.
            var scripts = scriptRepository.GetAll();
            var scriptsToCompile = new List<Script>();

            lock (AssemblyCacheLock)
            {
                foreach (var script in scripts)
                {
                    // get script and flag if script is to be included from the database
                    var scriptOnly = script.Key;
                    var include = script.Value;

                    // An included script is compiled here only when it is compilable and not
                    // cached yet. An included but non-compilable script keeps any entry it already
                    // has.
                    if (include && scriptOnly.IsCompilable && !AssemblyCache.ContainsKey(scriptOnly.id))
                    {
                        scriptsToCompile.Add(scriptOnly);
                    }
                    else if (!include && AssemblyCache.ContainsKey(scriptOnly.id))
                    {
                        AssemblyCache.Remove(scriptOnly.id);
                    }
                }

                // Second pass: evicts cache entries whose script id the repository no longer
                // returns at all, comparing each cached id against the whole list.
                List<int> scriptIdsToRemove = [];
                foreach (var cacheItem in AssemblyCache)
                {
                    if (!scripts.Where(s => s.Key.id == cacheItem.Key).Any())
                    {
                        scriptIdsToRemove.Add(cacheItem.Key);
                    }
                }

                foreach (var scriptId in scriptIdsToRemove)
                {
                    AssemblyCache.Remove(scriptId);
                }
            }

            // Compilation runs after the lock is released, and RecompileScripts takes the lock
            // itself for each script. The returned dictionary also holds scripts whose compile
            // failed or whose signature was rejected, so they are not retried in this refresh.
            // Duplicate script ids would make ToDictionary throw.
            RecompileScripts(scriptsToCompile);

            // Return the dictionary of scripts to compile
            return scriptsToCompile.ToDictionary(s => s.id);
        }

        /// <summary>
        /// Recompiles changed scripts and updates the assembly cache.
        /// </summary>
        ///
        /// <param name="compiledScripts">Dictionary of compiled scripts.</param>
        private void RecompileChangedScripts(IDictionary<int, Script> compiledScripts)
        {
            var scriptsToCompile = scriptRepository.GetChangedCompilable(LastCompilation);

            // Drops scripts already handled in this refresh, by id. For example, script 7, just
            // compiled by the removal pass and also changed since LastCompilation, is compiled
            // only once.
            scriptsToCompile = scriptsToCompile.Where(s => !compiledScripts.ContainsKey(s.id));

            RecompileScripts(scriptsToCompile);
        }

        private void RecompileScripts(IEnumerable<Script> scriptsToCompile)
        {
            // Returning early avoids creating a CodesignChecker when there is nothing to compile.
            if (!scriptsToCompile.Any())
            {
                return;
            }

            using var codesignChecker = new CodesignChecker();

            // The SortedSet keeps each app id once, even when several scripts of one app fail
            // validation.
            SortedSet<int> appIdsToDisable = new();

            foreach (var script in scriptsToCompile)
            {
                int scriptId = script.id;

                // Only scripts with a non-empty Codesign are validated; unsigned scripts are
                // compiled directly. A rejected script leaves compilation null.
                CompilationResult? compilation = null;

                // Validate signature if present
                if (!string.IsNullOrEmpty(script.Codesign) && !codesignChecker.ValidateSignature(script))
                {
                    appIdsToDisable.Add(script.AppId); // Codesign is invalid
                }
                else
                {
                    // Compile and load the assembly
                    compilation = Compiler.Compile(script);
                }

                lock (AssemblyCacheLock)
                {
                    // The old entry is removed whatever the outcome. A failed compile or a
                    // rejected signature therefore leaves the script with no cached assembly, not
                    // its previous one.
                    if (AssemblyCache.ContainsKey(scriptId))
                    {
                        AssemblyCache.Remove(scriptId);
                    }

                    Assembly? loadedAssembly = null;
                    if (compilation != null && compilation.CompilationSucceeded)
                    {
                        loadedAssembly = LoadAssembly(compilation);
                        AssemblyCache.Add(scriptId, new ScriptAssembly { CompilationResult = compilation, Script = script, Assembly = loadedAssembly });
                    }
                }
            }

            // The apps are disabled in the repository first. Then every cached assembly belonging
            // to them is evicted, including scripts of the same app that compiled successfully
            // earlier in this loop or in earlier refreshes.
            if (appIdsToDisable.Any())
            {
                foreach (var appId in appIdsToDisable)
                {
                    scriptRepository.DisableApp(appId);
                }

                lock (AssemblyCacheLock)
                {
                    // ToList materialises the keys, so entries are removed after the cache has
                    // been enumerated rather than during it.
                    foreach (int assemblyScirptId in AssemblyCache
                    .Where(item => appIdsToDisable.Contains(item.Value.Script.AppId))
                    .Select(item => item.Key)
                    .ToList())
                    {
                        AssemblyCache.Remove(assemblyScirptId);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the compiled bytes, then loads each dependency's bytes into the load context that
        /// holds the compiled assembly, so the dependencies sit alongside it. The compiled assembly
        /// itself is what gets cached.
        /// </summary>
        private Assembly LoadAssembly(CompilationResult compilation)
        {
            var container = Assembly.Load(compilation.Result);
            var loadContext = AssemblyLoadContext.GetLoadContext(container);

            foreach (var depencency in compilation.Dependencies)
            {
                using var stream = new MemoryStream(depencency.Result);

                loadContext.LoadFromStream(stream);
            }

            return container;
        }

        #endregion General methods

        #region Methods which take loaded assemblies and do something with them

        /// <summary>
        /// Instantiates all classes which implement the specified interface
        /// </summary>
        /// <typeparam name="InterfaceType"></typeparam>
        /// <param name="callingMethod"></param>
        /// <param name="certifiedAppsMode"></param>
        /// <returns>Instances of classes that implement the interface</returns>
        ///
        internal IEnumerable<Executable<InterfaceType>> GetInterfaceImplementations<InterfaceType>(IAppInvoker.CertifiedAppsMode certifiedAppsMode, string? callingMethod = null)
            where InterfaceType : ICustomWS
        {
            // Refreshing first means a script changed in the repository since the last refresh
            // takes effect on this call.
            RefreshAssemblyCache();

            var executables = new List<Executable<InterfaceType>>();
            // Get all types implementing the interface
            foreach (var assemblyKeyValue in GetFilteredAssemblies(AssemblyCache, certifiedAppsMode))
            {
                // Get all types implementing the interface
                var implementationTypes = from FoundType in assemblyKeyValue.Value.Assembly.GetTypes()
                                          where FoundType.GetInterfaces().Contains(typeof(InterfaceType))
                                          select new { Type = FoundType, Key = (int)assemblyKeyValue.Key };

                // GetInterfaces includes interfaces inherited from base types, so subclasses of an
                // implementing class are picked up too. Each type is created through its public
                // parameterless constructor.
                foreach (var implementation in implementationTypes)
                {
                    Executable<InterfaceType> Executable = new Executable<InterfaceType>()
                    {
                        ScriptId = assemblyKeyValue.Key,
                        ScriptName = assemblyKeyValue.Value.Script.Name,
                        AppId = assemblyKeyValue.Value.Script.AppId
                    };
                    // A type that cannot be constructed, such as an abstract one, is logged with
                    // app and script details and left out. The other types are still returned.
                    try
                    {
                        Executable.Type = (InterfaceType)Activator.CreateInstance(implementation.Type)!;
                        executables.Add(Executable);
                    }
                    catch (Exception e)
                    {
                        FetchAdditionalInfoIntoException(e, Executable, callingMethod!);
                        logger?.LogErrorMessage(e);
                    }
                }
            }

            // The Select is lazy: DecorateInstance runs while the result is enumerated, and each
            // new enumeration runs it again on the current Type.
            return executables.Select(e => { e.Type = (InterfaceType)DecorateInstance(e.Type); return e; });
        }

        /// <summary>
        /// Invokes the given method on all instances that implement
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="call"></param>
        /// <param name="certifiedAppsMode"></param>
        /// <param name="personId"></param>
        /// <param name="callingMethod"></param>
        ///
        public void Invoke<T>(Func<T, bool> call, IAppInvoker.CertifiedAppsMode certifiedAppsMode, int? personId = null, string? callingMethod = null)
            where T : ICustomWS
        {
            // One stopwatch is reset and restarted for each implementation.
            var timer = new Stopwatch();

            AppOperation operation = Performance.Instance.AppOperations.GetOperationByType(AppOperation.OperationType.Apps_ClassMethodRun);

            foreach (var implementation in GetInterfaceImplementations<T>(certifiedAppsMode, callingMethod))
            {
                //Start measure time for Mimerex.Performance
                var startDateTime = DateTime.UtcNow;
                timer.Reset();
                timer.Start();

                bool success = false;

                try
                {
                    // The delegate's return value decides success, and only successful runs can
                    // produce a record.
                    success = call(implementation.Type);
                }
                catch (NotImplementedException)
                {
                    // continue leaves through the finally block. success is still false there, so
                    // nothing is recorded.
                    continue; // The script does not implement the interface, so we just skip it
                }
                catch (Exception e)
                {
                    FetchAdditionalInfoIntoException(e, implementation, callingMethod!);
                    logger?.LogErrorMessage(e);
                }
                finally
                {
                    if (success && ShouldWriteRecord(callingMethod))
                    {
                        // Stop measure time for Mimerex.Performance
                        timer.Stop();

                        // For example, a run of 1500 ms gives ServerDurationSeconds 1.5. A null
                        // personId is stored as the system person's id, and underscores in
                        // callingMethod become dots, so Order_Create becomes Order.Create. For a
                        // cached command wrapper, the wrapped command's class name is recorded
                        // instead of the wrapper's.
                        var record = new AppOperationRecord
                        {
                            AppOperation = operation,
                            ServerDurationSeconds = timer.ElapsedMilliseconds / 1000.0f,
                            OperationStart = startDateTime,
                            ClientDurationSeconds = 0,
                            UserPersonId = personId ?? Mimerex.API.Common.Person.GetSystem().iPersonId,
                            AppOperationData =
                            [
                                new AppOperationData() { DataName = "AppsOperation", TextDataValue = callingMethod!.Replace("_", ".") },
                                new AppOperationData() { DataName = "ClassName", TextDataValue = implementation.Type is GeneralCommandCached cachedCommand ? cachedCommand.GetOriginalCommandClassName : implementation.Type.GetType().Name },
                                new AppOperationData() { DataName = "ScriptId", IntDataValue = implementation.ScriptId },
                            ],
                        };

                        Performance.Instance.Data.Add(record);
                    }

                    // Stops the timer on the paths where no record was written.
                    timer.Stop();
                }
            }
        }

        /*
         Checks if any interface is active for the given interface type and CertifiedAppsMode.
         */
        public bool IsInterfaceActivated(Type interfaceType, IAppInvoker.CertifiedAppsMode certifiedAppsMode)
        {
            // Only inspects types and instantiates nothing, so a type whose constructor would fail
            // still counts. Returns false for NoApps or when no cached assembly matches.
            RefreshAssemblyCache();

            List<Type> assemblies = [];
            // Get all types implementing the interface
            var AssemblyList = GetFilteredAssemblies(AssemblyCache, certifiedAppsMode).Select(a => a.Value.Assembly);

            foreach (var Ass in AssemblyList)
            {
                var implementationTypes = from FoundType in Ass.GetTypes()
                                          where FoundType.GetInterfaces().Contains(interfaceType)
                                          select FoundType;

                assemblies.AddRange(implementationTypes);
            }

            return assemblies.Any();
        }

        #endregion Methods which take loaded assemblies and do something with them

        #endregion Private methods

        private IEnumerable<KeyValuePair<int, ScriptAssembly>> GetFilteredAssemblies(IDictionary<int, ScriptAssembly> assemblies, IAppInvoker.CertifiedAppsMode certifiedAppsMode)
        {
            // A script counts as certified when its Codesign is non-empty. NoApps yields nothing,
            // and an undefined enum value throws.
            return certifiedAppsMode switch
            {
                IAppInvoker.CertifiedAppsMode.AllApps => assemblies, // No filtering
                IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly => assemblies.Where(a => !string.IsNullOrEmpty(a.Value.Script.Codesign)),
                IAppInvoker.CertifiedAppsMode.NonCertifiedAppsOnly => assemblies.Where(a => string.IsNullOrEmpty(a.Value.Script.Codesign)),
                IAppInvoker.CertifiedAppsMode.NoApps => [],
                _ => throw new ArgumentOutOfRangeException(nameof(certifiedAppsMode), "Invalid CertifiedAppsMode value."),
            };
        }

        /// <summary>
        /// Placeholder/helper method to promote to a cached class instance
        /// </summary>
        /// <param name="customization"></param>
        /// <returns></returns>
        private ICustomWS DecorateInstance(ICustomWS customization)
        {
            // Commands are wrapped in GeneralCommandCached; every other instance is returned
            // unchanged.
            if (customization is IGeneralCommand)
            {
                IGeneralCommand _customization = (IGeneralCommand)customization;
                return new GeneralCommandCached(_customization);
            }

            return customization;
        }

        /// <summary>
        /// Determines if a record should be written based on the app Operation Name and optional sampling.
        /// </summary>
        /// <param name="appsOperationName"></param>
        /// <returns></returns>
        ///
        private bool ShouldWriteRecord(string appsOperationName)
        {
            // A null or empty operation name never produces a record, so Invoke without
            // callingMethod records nothing.
            if (string.IsNullOrEmpty(appsOperationName))
            {
                return false;
            }

            // The setting is read from the property repository on every call.
            int storeEveryNthRecord = propertyRepository.StoreEveryNthRecord();

            if (storeEveryNthRecord <= 0)
            {
                return false; // Disabled
            }

            //Filter according StoreEveryNthRecord config param:
            // <= 0 .. Disabled
            //  1 .. AKA as Ordered - write all. THE DEFAULT
            //  2 .. Randomly every two record
            //  3 .. Randomly every three record
            //  4 .. Randomly every four record
            //  5..9 ... same as above to 9

            if (!Performance.FilteredRecordsApps.Any(app => app == appsOperationName) || storeEveryNthRecord == 1)
            {
                return true;
            }

            // Operations not listed in FilteredRecordsApps, or any operation when the setting is
            // 1, are always recorded; only listed operations are sampled. With a setting of 4 the
            // probability is 0.25, so about one run in four is written, picked at random rather
            // than strictly every fourth.
            double probability = 1.0 / storeEveryNthRecord;
            return Rand.NextDouble() < probability;
        }

        /// <summary>
        /// Adds app and script details to the exception's Data for logging, and swallows any
        /// failure. The exception keeps whatever keys were added before the failure. A null
        /// callingMethod stops after Script name, Data.Add stops at any key already present, and a
        /// failed app lookup adds nothing.
        /// </summary>
        private void FetchAdditionalInfoIntoException<T>(Exception exception, Executable<T> action, string callingMethod)
            where T : ICustomWS
        {
            try
            {
                App? app = appRepository.GetById(action.AppId);
                exception.Data.Add("App name", app?.Name);
                exception.Data.Add("Script name", action.ScriptName);
                exception.Data.Add("Action", callingMethod.Replace("_", "."));
                exception.Data.Add("App id", action.AppId);
                exception.Data.Add("Script id", action.ScriptId);
            }
            catch { }
        }
    }
}
