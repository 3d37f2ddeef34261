/*
 * Base for the host tests. The constructor hooks the engine log and starts HostApp on a save
 * folder of its own plus any extra settings; Dispose unhooks the log, resets EngineLoop and
 * deletes the folder. Static helpers advance the engine by frames or seconds, run a command line
 * and return its trimmed output, and build bare UI objects, a canvas, a state machine or a filled
 * audio system. Tests run one at a time because HostApp and EngineLoop are driven through static
 * members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the host on a fresh save folder, as `dotnet run --project host --save DIR` does.
public abstract class HostTest : IDisposable
{
    protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "hosttest-" + Guid.NewGuid().ToString("N"));
    // What the test's run logged, and of that what came as a warning, error or exception.
    protected readonly List<string> log = new List<string>(), errors = new List<string>();

    void Keep(string message, string trace, LogType type)
    {
        log.Add(message);
        if (type != LogType.Log)
            errors.Add(message);
    }

    /// <summary>
    /// The log handler is added before HostApp.Start so startup messages are kept; settings follow
    /// the save pair, so {"--x"} gives {"--save", folder, "--x"}.
    /// </summary>
    protected HostTest(params string[] settings)
    {
        Application.logMessageReceived += Keep;
        string[] args = new string[settings.Length + 2];
        args[0] = "--save";
        args[1] = saveFolder;
        settings.CopyTo(args, 2);
        HostApp.Start(args);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Keep;
        EngineLoop.Reset();
        // A folder the run never created throws DirectoryNotFoundException, which is an
        // IOException, and is ignored.
        try { Directory.Delete(saveFolder, true); } catch (IOException) { }
    }

    protected static void Frames(int n) { HostApp.Run(n); }

    /// <summary>
    /// Rounds up to whole frames: with a frameTime of 0.02, 0.5 s runs 25 frames and 0.51 s runs
    /// 26.
    /// </summary>
    protected static void Seconds(float s) { HostApp.Run(Mathf.CeilToInt(s / EngineLoop.frameTime)); }

    protected static string Command(string line)
    {
        StringWriter o = new StringWriter();
        HostApp.Execute(line, o);
        return o.ToString().Trim();
    }

    protected static RectTransform Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    protected static RectTransform Canvas()
    {
        RectTransform canvas = Ui("Canvas", null);
        canvas.gameObject.AddComponent<UnityEngine.Canvas>();
        return canvas;
    }

    protected static PlayMakerFSM Fsm(string name)
    {
        return new GameObject(name).AddComponent<PlayMakerFSM>();
    }

    // The sounds the code plays by name, as the boot scene's AudioSystem holds them.
    protected static void Sounds(params string[] ids)
    {
        GameObject audio = new GameObject("AudioSystem");
        audio.SetActive(false);
        AudioSystem system = audio.AddComponent<AudioSystem>();
        system.soundEffects = new GameObject("SoundEffects");
        system.musicTracks = new GameObject("MusicTracks");
        foreach (string id in ids)
        {
            AudioFile file = new GameObject(id).AddComponent<AudioFile>();
            file.identifier = id;
            file.clips = new[] { AudioClip.Create(id, 4410, 1, 44100, false) };
            file.transform.SetParent(system.soundEffects.transform);
        }
        audio.SetActive(true);
    }
}
