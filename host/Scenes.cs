using System;
using System.Reflection;

// The scenes are not in the first commit: each builder, a `Build<SceneName>` method of this class, makes one scene's
// objects from the first commit's components, wired as their code dereferences them, with blank placeholders for art.
public static partial class Scenes
{
    public static void Build(string name)
    {
        MethodInfo build = typeof(Scenes).GetMethod("Build" + name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
        if (build != null)
            build.Invoke(null, null);
        else
            Console.WriteLine("no scene builder yet for " + name);
    }
}
