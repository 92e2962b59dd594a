using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Tests
{
    // The game keeps its state in static singletons and the engine its scene, so each game session runs in a load
    // context of its own with fresh copies of the game, the engine and this assembly.
    static class Sandbox
    {
        class Context : AssemblyLoadContext
        {
            /// <summary>
            /// Collectible, so Unload can free the copies of the game and the engine after each
            /// session.
            /// </summary>
            public Context() : base(true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                // Returning null falls back to the default context, so xunit is shared and an
                // assertion failing inside the sandbox is the same exception type the runner
                // catches.
                if (name.Name.StartsWith("xunit"))
                {
                    return null;
                }
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                // Only assemblies beside the tests get fresh copies; anything not found there
                // falls back to the default context.
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        // Runs type.method(args) in a new context (an instance method on a new instance) and returns its result.
        public static object Run(Type type, string method, params object[] args)
        {
            Context context = new Context();
            try
            {
                Type copy = context.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
                MethodInfo m = copy.GetMethod(method);
                // DoNotWrapExceptions lets an assertion failure reach the runner as itself rather
                // than as a TargetInvocationException.
                return m.Invoke(m.IsStatic ? null : Activator.CreateInstance(copy), BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            finally
            {
                // Unloads even when the invoked method throws.
                context.Unload();
            }
        }

        // Called first in a test: in the test runner's context it runs the same test method in a new context and
        // returns true (the caller returns); inside that context it returns false and the test body runs.
        public static bool Enter(object test, [CallerMemberName] string method = null)
        {
            // Only the runner's own copy of the test lives in the default context.
            if (AssemblyLoadContext.GetLoadContext(test.GetType().Assembly) != AssemblyLoadContext.Default)
            {
                return false;
            }
            Run(test.GetType(), method);
            return true;
        }
    }
}
