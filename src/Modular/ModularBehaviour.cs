/*
 * Collects IModule components from its GameObject and its children, initializes them in dependency
 * order and shuts them down in reverse. Initialize reads each module type's required and optional
 * module attributes, then in repeated passes awaits every module whose dependencies are met. The
 * found modules, the initialized types and the init order are state shared by Initialize, Shutdown
 * and GetModule. On failure, started modules are shut down and the error is rethrown;
 * InitializeCallback reports the outcome either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace EVLETEC.Wonderland
{
    public class ModularBehaviour : MonoBehaviour
    {
        [Serializable]
        public class InitializeEvent : UnityEvent<bool>
        {
        }

        #region Attributes

        [Header("Options")] public bool InitOnStart = true;
        public bool ShutdownOnDestroy = true;
        public bool DebugLog = true;

        [Header("Modules")] public bool SearchSelf = true;
        public bool SearchChildren = true;

        /// <summary>
        /// Keyed by each module's concrete type, so there is at most one module per type.
        /// </summary>
        protected Dictionary<Type, IModule> _modules = new Dictionary<Type, IModule>();

        protected HashSet<Type> _initializedModules = new HashSet<Type>();
        /// <summary>
        /// Holds the order in which InitModule completed, so Shutdown can stop modules in reverse.
        /// </summary>
        protected List<IModule> _modulesByInitOrder = new List<IModule>();

        public bool Initialized { get; protected set; }

        [Header("Events")] public InitializeEvent InitializeCallback;
        public UnityEvent ShutdownCallback;

        #endregion

        #region Unity events

        private void Start()
        {
            if (InitOnStart)
                Initialize().WrapErrors();
        }

        private void OnDestroy()
        {
            if (ShutdownOnDestroy)
                Shutdown(false);
        }

        #endregion

        #region Initialization and shutdown

        public void Shutdown(bool isError = false, bool invokeCallback = true)
        {
            // Reversing makes the last-initialized module shut down first, so a module stops
            // before the modules it depends on.
            _modulesByInitOrder.Reverse();
            foreach (var module in _modulesByInitOrder)
            {
                module.ShutdownModule(isError);
                if (DebugLog)
                    Debug.LogFormat("[{0}] Shutdown {1}", name, module.GetType().Name);
            }

            _modulesByInitOrder.Clear();
            _initializedModules.Clear();
            Initialized = false;

            // Initialize passes false when cleaning up after a failure, so ShutdownCallback fires
            // only for other shutdowns.
            if (invokeCallback)
                ShutdownCallback.Invoke();
        }

        public async Task Initialize()
        {
            Initialized = false;
            FindModules();

            Dictionary<IModule, List<Type>> dependencies = new Dictionary<IModule, List<Type>>();
            Dictionary<IModule, List<Type>> optionalDependencies = new Dictionary<IModule, List<Type>>();

            // Attributes are read with inheritance, and several attributes on one type are merged
            // into one list.
            foreach (var mod in _modules)
            {
                dependencies.Add(mod.Value,
                    mod.Key.GetCustomAttributes(typeof(RequireModuleAttribute), true)
                        .SelectMany(c => ((RequireModuleAttribute) c).Types).ToList());
                optionalDependencies.Add(mod.Value,
                    mod.Key.GetCustomAttributes(typeof(RequireOptionnalModuleAttribute), true)
                        .SelectMany(c => ((RequireOptionnalModuleAttribute) c).Types).ToList());
            }

            try
            {
                while (true)
                {
                    // A module is ready when it is not yet initialized, and each required type
                    // matches some initialized type assignable to it. Each optional type must
                    // either have no matching module or match in the same way. Example: B has no
                    // requirements and A requires B; pass one picks B, pass two picks A, and pass
                    // three finds nothing left.
                    var mods = _modules.Where(m => !_initializedModules.Contains(m.Key) &&
                                                   dependencies[m.Value]
                                                       .All(d => _initializedModules.Any(d.IsAssignableFrom)) &&
                                                   optionalDependencies[m.Value].All(d =>
                                                       GetModule(d) == null ||
                                                       _initializedModules.Any(d.IsAssignableFrom))).ToList();

                    if (mods.Count == 0)
                    {
                        // Nothing is ready but modules remain, so their requirements can never be
                        // met, as with an absent type or a cycle.
                        List<KeyValuePair<Type, IModule>> remains = _modules.Where(m =>
                            !_initializedModules.Contains(m.Key)).ToList();
                        if (remains.Count > 0)
                        {
                            StringBuilder err = new StringBuilder();
                            err.AppendLine("Failed to initialize modules of " + name +
                                           " because of the following missing dependencies:");
                            remains.ForEach(m =>
                            {
                                // Marks each required type green if satisfied and red if not;
                                // optional types are not listed.
                                var req = dependencies[m.Value].Select(d => (_initializedModules.Any(d.IsAssignableFrom)
                                                                                ? "<color=green>"
                                                                                : "<color=red>") + d.Name + "</color>")
                                    .ToArray();
                                err.AppendLine(m.Key.Name + " requires " + string.Join(", ", req));
                            });
                            throw new Exception(err.ToString());
                        }

                        Initialized = true;
                        return;
                    }

                    foreach (var module in mods)
                    {
                        // Owner is set before InitModule so a module can look up others through
                        // Owner while initializing.
                        module.Value.Owner = this;
                        try
                        {
                            // Modules in one pass run one after another. A module made ready
                            // within this pass waits for the next pass.
                            await module.Value.InitModule();
                            _modulesByInitOrder.Add(module.Value);
                            if (DebugLog)
                                Debug.LogFormat("[{0}] {1} initialized", name, module.Key.Name);
                        }
                        catch (Exception e)
                        {
                            // A module whose InitModule throws is never added to the init order,
                            // so Shutdown does not call it.
                            Debug.LogErrorFormat("[{0}] Failed to initialize {1}", name, module.Key.Name);
                            throw e;
                        }

                        _initializedModules.Add(module.Key);
                    }
                }
            }
            catch (Exception e)
            {
                // Stops the modules already initialized with isError set and without
                // ShutdownCallback, which also leaves Initialized false.
                Shutdown(true, false);
                throw e;
            }
            finally
            {
                // Runs on success and failure alike, and reports true only when every module has
                // initialized.
                InitializeCallback.Invoke(Initialized);
            }
        }

        #endregion

        #region Modules stuff

        private void FindModules()
        {
            var modules = new List<IModule>();

            var selfModules = GetComponents<IModule>();
            // GetComponentsInChildren includes this GameObject's own components, hence the removal
            // below when SearchSelf is off.
            if (SearchChildren)
                modules.AddRange(GetComponentsInChildren<IModule>());
            if (SearchSelf)
                modules.AddRange(selfModules);
            else
                modules.RemoveAll(m => selfModules.Contains(m));

            // With both searches on, this object's own components appear twice, and Distinct drops
            // the repeat before the type check.
            modules = modules.Distinct().ToList();

            _modules.Clear();

            foreach (var module in modules)
            {
                if (_modules.ContainsKey(module.GetType()))
                {
                    _modules.Clear();
                    throw new Exception(string.Format(
                        "Found multiple modules of type {0}. Multiple modules with the same type are not allowed.",
                        module.GetType().Name));
                }

                _modules.Add(module.GetType(), module);
            }
        }

        public T GetModule<T>() where T : class, IModule
        {
            return GetModule(typeof(T)) as T;
        }

        public IModule GetModule(Type type)
        {
            // Tries the exact concrete type first, then the first module assignable to the type,
            // else null, so dependencies can name base types or interfaces.
            if (!_modules.TryGetValue(type, out IModule mod))
                mod = _modules.Values.FirstOrDefault(m => type.IsAssignableFrom(m.GetType()));
            return mod;
        }

        #endregion
    }
}
