/*
 * Runs the app's phone driver, Device.dll, inside the test process: each Phone loads it into its
 * own AssemblyLoadContext and calls Device.Phone by reflection. Start receives the folder,
 * database path and offline flag, and returns the first screen as text. Each Send command returns
 * the screen after it, and Dispose calls Stop. Tests run one at a time because they change
 * process-wide state such as the default thread culture.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mitemex.Tests
{
    /// <summary>
    /// The phone stand-in (stubs/Device) driven in-process: each phone gets its own load context, so the app
    /// starts with fresh static state as a new process would.
    /// </summary>
    sealed class Phone : IDisposable
    {
        /// <summary>
        /// The instance's type comes from another load context, so it is reached only through
        /// reflection.
        /// </summary>
        readonly object _phone;

        public Phone(string folder = null, string db = null, bool offline = false)
        {
            Folder = folder ?? NewFolder();
            Type type = new PhoneContext().LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Device.dll")).GetType("Device.Phone");
            _phone = Activator.CreateInstance(type);
            // Arguments go in the order folder, db, offline; a null db is passed through
            // unchanged.
            Screen = (string)type.GetMethod("Start").Invoke(_phone, new object[] { Folder, db, offline });
        }

        public string Folder { get; }

        public string Screen { get; private set; }

        public static string NewFolder()
        {
            // A GUID-named temp folder gives each caller an empty, unique data directory.
            string folder = Path.Combine(Path.GetTempPath(), "mitemex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public string File(string name) => Path.Combine(Folder, name);

        /// <summary>
        /// Returns the screen after the last command; with no commands it returns the current
        /// screen.
        /// </summary>
        public string Send(params string[] commands)
        {
            foreach (string command in commands)
                Screen = (string)_phone.GetType().GetMethod("Send").Invoke(_phone, new object[] { command });
            return Screen;
        }

        public void Dispose() => _phone.GetType().GetMethod("Stop").Invoke(_phone, null);

        class PhoneContext : AssemblyLoadContext
        {
            /// <summary>
            /// Resolving through the test assembly's dependency file loads the app's libraries into
            /// this context. Each phone therefore gets its own copies and static state. A null
            /// result falls back to the default context.
            /// </summary>
            readonly AssemblyDependencyResolver _resolver = new AssemblyDependencyResolver(typeof(Phone).Assembly.Location);

            protected override Assembly Load(AssemblyName name)
            {
                string path = _resolver.ResolveAssemblyToPath(name);
                return path != null ? LoadFromAssemblyPath(path) : null;
            }

            protected override IntPtr LoadUnmanagedDll(string name)
            {
                string path = _resolver.ResolveUnmanagedDllToPath(name);
                return path != null ? LoadUnmanagedDllFromPath(path) : IntPtr.Zero;
            }
        }
    }
}
