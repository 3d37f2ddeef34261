using System;
using System.Collections.Generic;

// The scenes are not in the first commit: each builder makes one scene's objects from the first commit's
// components, wired as their code dereferences them, with blank placeholders for art.
public static class Scenes
{
    public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

    public static void Build(string name)
    {
        Action build;
        if (builders.TryGetValue(name, out build))
            build();
        else
            Console.WriteLine("no scene builder yet for " + name);
    }
}
