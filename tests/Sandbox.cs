using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Tests
{
    // The game keeps its state in static singletons and the engine its scene, so each game test runs in a load
    // context of its own with fresh copies of the game, the engine and this assembly.
    static class Sandbox
    {
        class Context : AssemblyLoadContext
        {
            public Context() : base(true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                if (name.Name.StartsWith("xunit"))
                {
                    return null;
                }
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        // Called first in a test: in the test runner's context it runs the same test method in a new context and
        // returns true (the caller returns); inside that context it returns false and the test body runs.
        public static bool Enter(object test, [CallerMemberName] string method = null)
        {
            Type type = test.GetType();
            if (AssemblyLoadContext.GetLoadContext(type.Assembly) != AssemblyLoadContext.Default)
            {
                return false;
            }
            Context context = new Context();
            try
            {
                Type copy = context.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
                copy.GetMethod(method).Invoke(Activator.CreateInstance(copy), BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            finally
            {
                context.Unload();
            }
            return true;
        }
    }
}
