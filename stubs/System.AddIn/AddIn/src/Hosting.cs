// Stand-in for the hosting types of System.AddIn (System.AddIn.Hosting; absent under Mono).
// Add-ins run in the host's own application domain.
using System.AddIn.Pipeline;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.AddIn.Hosting
{
    public enum AddInSecurityLevel
    {
        FullTrust
    }

    /// <summary>
    /// Finds the pipeline segments under {Contracts,AddInViews,AddInSideAdapters,HostSideAdapters}
    /// of a pipeline root, and the add-ins in the sub-folders of an add-in folder, by their
    /// attributes. Their assemblies are loaded once and resolved from those folders.
    /// </summary>
    public static class AddInStore
    {
        private static readonly string[] SegmentFolders = { "Contracts", "AddInViews", "AddInSideAdapters", "HostSideAdapters" };
        private static readonly Type[] SegmentAttributes = { typeof(AddInContractAttribute), typeof(AddInBaseAttribute), typeof(AddInAdapterAttribute), typeof(HostAdapterAttribute) };
        private static readonly ConcurrentDictionary<string, List<Type>[]> Pipelines = new ConcurrentDictionary<string, List<Type>[]>();
        private static readonly ConcurrentDictionary<string, List<Type>> AddIns = new ConcurrentDictionary<string, List<Type>>();
        private static readonly List<string> ProbeFolders = new List<string>();

        static AddInStore()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>Rediscovers the pipeline segments; returns the warnings.</summary>
        public static string[] Rebuild(string pipelineRootFolderPath)
        {
            var warnings = new List<string>();
            Pipelines[Path.GetFullPath(pipelineRootFolderPath)] = ScanPipeline(Path.GetFullPath(pipelineRootFolderPath), warnings);
            return warnings.ToArray();
        }

        /// <summary>Rediscovers the add-ins, one sub-folder each; returns the warnings.</summary>
        public static string[] RebuildAddIns(string addInsFolderPath)
        {
            var warnings = new List<string>();
            AddIns[Path.GetFullPath(addInsFolderPath)] = ScanAddIns(Path.GetFullPath(addInsFolderPath), warnings);
            return warnings.ToArray();
        }

        /// <summary>
        /// One token per add-in that a complete chain (host adapter → contract → add-in adapter →
        /// add-in view) reaches from the host view.
        /// </summary>
        public static Collection<AddInToken> FindAddIns(Type hostViewOfAddIn, string pipelineRootFolderPath, params string[] addInFolderPaths)
        {
            var segments = Pipelines.GetOrAdd(Path.GetFullPath(pipelineRootFolderPath), root => ScanPipeline(root, new List<string>()));
            var addIns = addInFolderPaths.SelectMany(path => AddIns.GetOrAdd(Path.GetFullPath(path), folder => ScanAddIns(folder, new List<string>()))).ToList();
            var tokens = new Collection<AddInToken>();
            foreach (var hostAdapter in segments[3].Where(hostViewOfAddIn.IsAssignableFrom))
            foreach (var contract in SingleParameterTypes(hostAdapter).Where(segments[0].Contains))
            foreach (var addInAdapter in segments[2].Where(contract.IsAssignableFrom))
            foreach (var addInView in SingleParameterTypes(addInAdapter).Where(segments[1].Contains))
            foreach (var addIn in addIns.Where(addInView.IsAssignableFrom))
            {
                tokens.Add(new AddInToken(addIn, addInAdapter.GetConstructor(new[] { addInView }), hostAdapter.GetConstructor(new[] { contract })));
            }
            return tokens;
        }

        private static IEnumerable<Type> SingleParameterTypes(Type type)
        {
            return type.GetConstructors().Select(c => c.GetParameters()).Where(p => p.Length == 1).Select(p => p[0].ParameterType);
        }

        private static List<Type>[] ScanPipeline(string root, List<string> warnings)
        {
            var segments = new List<Type>[SegmentFolders.Length];
            for (var i = 0; i < segments.Length; i++)
            {
                var folder = Path.Combine(root, SegmentFolders[i]);
                if (!Directory.Exists(folder))
                {
                    warnings.Add(string.Format("The pipeline folder '{0}' does not exist.", folder));
                    segments[i] = new List<Type>();
                    continue;
                }
                segments[i] = LoadTypes(folder, warnings).Where(t => t.IsDefined(SegmentAttributes[i], false)).ToList();
            }
            return segments;
        }

        private static List<Type> ScanAddIns(string addInsFolder, List<string> warnings)
        {
            if (!Directory.Exists(addInsFolder))
            {
                warnings.Add(string.Format("The add-in folder '{0}' does not exist.", addInsFolder));
                return new List<Type>();
            }
            return Directory.GetDirectories(addInsFolder).SelectMany(folder => LoadTypes(folder, warnings))
                .Where(t => t.IsDefined(typeof(AddInAttribute), false) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
        }

        /// <summary>
        /// Loads the assemblies of a folder by name, so that an assembly already loaded (for
        /// instance a host view beside the host) is the one used; unknown names are resolved
        /// from the registered folders.
        /// </summary>
        private static IEnumerable<Type> LoadTypes(string folder, List<string> warnings)
        {
            lock (ProbeFolders)
            {
                if (!ProbeFolders.Contains(folder))
                {
                    ProbeFolders.Add(folder);
                }
            }
            var types = new List<Type>();
            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    types.AddRange(Assembly.Load(AssemblyName.GetAssemblyName(file)).GetTypes());
                }
                catch (Exception ex)
                {
                    warnings.Add(string.Format("Could not load '{0}': {1}", file, ex.Message));
                }
            }
            return types;
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
            {
                return loaded;
            }
            string[] folders;
            lock (ProbeFolders)
            {
                folders = ProbeFolders.ToArray();
            }
            var file = folders.Select(f => Path.Combine(f, name + ".dll")).FirstOrDefault(File.Exists);
            return file == null ? null : Assembly.LoadFrom(file);
        }
    }

    /// <summary>
    /// An add-in reachable through one chain of the pipeline.
    /// </summary>
    public sealed class AddInToken
    {
        private readonly Type _addIn;
        private readonly ConstructorInfo _addInAdapter;
        private readonly ConstructorInfo _hostAdapter;

        internal AddInToken(Type addIn, ConstructorInfo addInAdapter, ConstructorInfo hostAdapter)
        {
            _addIn = addIn;
            _addInAdapter = addInAdapter;
            _hostAdapter = hostAdapter;
        }

        /// <summary>Builds add-in → add-in-side adapter → host-side adapter and returns the last.</summary>
        public T Activate<T>(AddInSecurityLevel trustLevel)
        {
            var addIn = Activator.CreateInstance(_addIn);
            var contract = _addInAdapter.Invoke(new[] { addIn });
            var hostView = _hostAdapter.Invoke(new[] { contract });
            AddInController.Controllers.Add(hostView, new AddInController(hostView));
            return (T)hostView;
        }
    }

    /// <summary>
    /// Controls an activated add-in through its host view.
    /// </summary>
    public sealed class AddInController
    {
        internal static readonly ConditionalWeakTable<object, AddInController> Controllers = new ConditionalWeakTable<object, AddInController>();

        private readonly object _hostView;

        internal AddInController(object hostView)
        {
            _hostView = hostView;
        }

        public static AddInController GetAddInController(object addIn)
        {
            AddInController controller;
            if (addIn == null || !Controllers.TryGetValue(addIn, out controller))
            {
                throw new ArgumentException("The object is not an activated add-in.", "addIn");
            }
            return controller;
        }

        /// <summary>Disposes the chain, from the host-side adapter down to the add-in.</summary>
        public void Shutdown()
        {
            if (!Controllers.Remove(_hostView))
            {
                throw new InvalidOperationException("The add-in has already been shut down.");
            }
            var disposable = _hostView as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
