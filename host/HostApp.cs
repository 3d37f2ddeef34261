/*
 * Drives the game without a player from a text command stream. Start turns `--name value`
 * arguments into host settings, resets the engine, PlayMaker and static state, builds the first
 * scene and steps one frame. Execute then runs each command line against the live scene. Commands
 * advance the frame loop, act on objects and components found by name, run PlayMaker actions, read
 * or set their variables, or read and write tagged values in one save file. Commands that change
 * input or objects step at least one frame before they reply. A failing command prints a single
 * `error:` line, and Execute returns false only for `quit`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Plays Unity's part: sets the save folder, screen and seed, loads the first scene, steps the player
// loop and carries out typed commands.
public static class HostApp
{
    /// <summary>
    /// Scenes.Build looks up a method named Build plus this exact string, so it must match
    /// BuildAudioPreperation letter for letter.
    /// </summary>
    public const string FirstScene = "AudioPreperation";
    /// <summary>
    /// The one ES2 file that `put`, `save` and `saves` use; a single value in it is addressed by
    /// appending `?tag=NAME` to this name.
    /// </summary>
    const string SaveFile = "defaultFile.txt";
    /// <summary>
    /// Numbers are parsed and printed with the invariant culture, so input like `0.5` and output
    /// like `time 1.25` read the same under any machine locale.
    /// </summary>
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Must run before any Execute call. A `--key` followed by another `--` token, or by nothing,
    /// gets the value "true": `--seed 7 --fast --width 800` sets seed=7, fast=true, width=800.
    /// Settings are read first because the save path, resolution and seed depend on them. Statics
    /// are reset before the first scene is built, so its components see first-start values.
    /// </summary>
    public static void Start(string[] args)
    {
        Stubs.HostSettings.Clear();
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--"))
                continue;
            // The next token is a value only if it does not start with `--`; `++i` then skips it
            // so it is not also read as a key.
            bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
            Stubs.HostSettings.Set(args[i].Substring(2), hasValue ? args[++i] : "true");
        }
        EngineLoop.Reset();
        PlayMakerGlobals.Reset();
        // Defaults to a `save` folder under the current directory, made absolute; CreateDirectory
        // does nothing when the folder already exists.
        Application.persistentDataPath = Path.GetFullPath(Stubs.HostSettings.Get("save", "save"));
        Directory.CreateDirectory(Application.persistentDataPath);
        // A non-numeric width, height or seed throws here and escapes Start, since only Execute
        // catches exceptions.
        Screen.SetResolution(int.Parse(Stubs.HostSettings.Get("width", "1280")), int.Parse(Stubs.HostSettings.Get("height", "720")), true);
        // A fixed seed gives the same random sequence on every run, so command scripts repeat
        // exactly.
        UnityEngine.Random.InitState(int.Parse(Stubs.HostSettings.Get("seed", "1")));
        // LoadSceneNow and every later `scene` command build their objects through this hook, so
        // it has to be set before the first load.
        EngineLoop.sceneBuilder = Scenes.Build;
        FreshStatics();
        // Both resets happen before the first scene's components exist, and GS.HostStart is called
        // only after that scene is built.
        GameSparks.Core.GS.HostReset();
        Firebase.Database.FirebaseDatabase.HostReset();
        EngineLoop.LoadSceneNow(FirstScene);
        GameSparks.Core.GS.HostStart();
        // One step lets the new scene's objects run a frame before the first command is read.
        EngineLoop.Step();
    }

    // A start is a new process: the game's statics and the server stand-in's listeners go back to the values the
    // first start found.
    static Dictionary<FieldInfo, object> firstStatics;

    /// <summary>
    /// The first call runs the static constructor of each non-generic type in the game assembly,
    /// and of each type in a GameSparks namespace in the other assembly. It then records the
    /// writable static fields: all of them in the game assembly, only delegate-typed ones in the
    /// other. Every call, the first included, writes the record back, so a second Start in one
    /// process begins from the same static values. Literal and readonly fields are not recorded.
    /// </summary>
    static void FreshStatics()
    {
        if (firstStatics == null)
        {
            firstStatics = new Dictionary<FieldInfo, object>();
            foreach (Type t in typeof(PopupHandler).Assembly.GetTypes().Concat(typeof(GameSparks.Core.GS).Assembly.GetTypes()))
            {
                bool game = t.Assembly == typeof(PopupHandler).Assembly;
                // Open generic types are skipped because their static fields cannot be read; in
                // the other assembly a type without a namespace is skipped too.
                if (t.ContainsGenericParameters || (!game && (t.Namespace == null || !t.Namespace.StartsWith("GameSparks"))))
                    continue;
                // Running the static constructor first makes the record hold initialised values,
                // not defaults that a later constructor run would replace.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly && (game || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                        firstStatics[f] = f.GetValue(null);
            }
        }
        // On the first call this writes back the values that were just read, so the state is
        // unchanged.
        foreach (KeyValuePair<FieldInfo, object> f in firstStatics)
            f.Key.SetValue(null, f.Value);
    }

    /// <summary>
    /// Tokens are split on whitespace, so an argument can hold spaces only where a command joins
    /// the rest of the line back (`put`, `global`, `fsm`). A blank line returns true and prints
    /// nothing. A command given too few words throws on the missing index, and that is printed as
    /// an error line.
    /// </summary>
    public static bool Execute(string line, TextWriter o)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries turns runs of
        // spaces into one break.
        string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
            return true;
        try
        {
            switch (w[0])
            {
                case "quit":
                    return false;
                case "scene":
                    // The scene name is printed after the step, so it reports what the engine made
                    // active.
                    UnityEngine.SceneManagement.SceneManager.LoadScene(w[1]);
                    EngineLoop.Step();
                    o.WriteLine("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                    break;
                case "frames":
                    Run(int.Parse(w[1]));
                    o.WriteLine("time " + Time.time.ToString("0.00", inv));
                    break;
                case "seconds":
                    // Seconds become whole frames, rounded up: if EngineLoop.frameTime were 0.02,
                    // `seconds 0.05` would be 2.5 frames and run 3.
                    Run(Mathf.CeilToInt(float.Parse(w[1], inv) / EngineLoop.frameTime));
                    o.WriteLine("time " + Time.time.ToString("0.00", inv));
                    break;
                case "call":
                    // `call OBJ Component Member args...`: the result line is printed first, then
                    // one frame is stepped.
                    o.WriteLine(Call(Find(w[1]), w[2], w[3], w.Skip(4).ToArray()));
                    EngineLoop.Step();
                    break;
                case "drag":
                    EventSystem.SimulateDrag(Find(w[1]), new Vector2(float.Parse(w[2], inv), float.Parse(w[3], inv)), 10);
                    EngineLoop.Step();
                    o.WriteLine("dragged " + w[1]);
                    break;
                case "key":
                    // Key names match KeyCode members ignoring case, so `key escape` and `key
                    // Escape` press the same key.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    EngineLoop.Step();
                    o.WriteLine("key " + w[1]);
                    break;
                case "action":
                    o.WriteLine(RunAction(w[1], w.Skip(2).ToArray()));
                    EngineLoop.Step();
                    break;
                case "global":
                    // `global NAME` prints a global variable and `global NAME VALUE` sets it
                    // first; see Variable.
                    o.WriteLine("global " + Variable(PlayMakerGlobals.Instance.Variables, w.Skip(1).ToArray()));
                    break;
                case "fsm":
                    o.WriteLine("fsm " + w[1] + " " + Variable(Find(w[1]).GetComponent<PlayMakerFSM>().FsmVariables, w.Skip(2).ToArray()));
                    break;
                case "active":
                    // Unlike Find, this looks at all objects, not only active ones, so an object
                    // switched off earlier can be switched on again; only the first one with that
                    // name is used.
                    GameObject target = EngineLoop.AllObjects().FirstOrDefault(g => g.name == w[1]);
                    if (target == null)
                        throw new ArgumentException("no object " + w[1]);
                    target.SetActive(bool.Parse(w[2]));
                    EngineLoop.Step();
                    // Prints activeSelf, the object's own flag, which can be true while an
                    // inactive parent still hides it.
                    o.WriteLine(w[1] + (target.activeSelf ? " active" : " inactive"));
                    break;
                case "scroll":
                    Input.SetScroll(new Vector2(0, float.Parse(w[1], inv)));
                    EngineLoop.Step();
                    o.WriteLine("scrolled " + w[1]);
                    break;
                case "pinch":
                    // Spreads two fingers by the given number of pixels over 10 frames; Pinch
                    // steps each of those frames itself.
                    Pinch(float.Parse(w[1], inv), 10);
                    o.WriteLine("pinched " + w[1]);
                    break;
                case "put":
                    // Everything after the tag is joined with single spaces, so a string value may
                    // contain spaces, but runs of spaces shrink to one.
                    Put(w[1], string.Join(" ", w.Skip(2)));
                    o.WriteLine("saved " + w[1]);
                    break;
                case "save":
                    o.WriteLine(w[1] + " = " + Saved(w[1]));
                    break;
                case "saves":
                    // Lists every tag in the save file, each read back through Saved; when the
                    // file does not exist nothing is printed.
                    if (ES2.Exists(SaveFile))
                        foreach (string tag in ES2.LoadAll(SaveFile).GetTags())
                            o.WriteLine(tag + " = " + Saved(tag));
                    break;
                case "show":
                    Show(o);
                    break;
                default:
                    o.WriteLine("unknown command " + w[0]);
                    break;
            }
        }
        catch (Exception e)
        {
            // Members run through reflection, such as `call` targets or scene builders, arrive
            // wrapped in TargetInvocationException; the inner exception carries the message worth
            // printing.
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            o.WriteLine("error: " + e.Message);
        }
        return true;
    }

    /// <summary>
    /// Steps exactly `frames` times, so zero or a negative count steps nothing.
    /// </summary>
    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            EngineLoop.Step();
    }

    // Two fingers either side of the screen's centre move apart by `spread` pixels in all, over `frames` frames.
    static void Pinch(float spread, int frames)
    {
        // Each finger moves spread/frames/2 pixels outward per frame, from 100 pixels either side
        // of the centre. Example: spread 200 over 10 frames gives a step of 10, so each finger
        // moves from 110 to 200 pixels off-centre and the fingers end 400 apart. A negative spread
        // moves them inward.
        Vector2 centre = new Vector2(Screen.width, Screen.height) / 2, step = new Vector2(spread / frames / 2, 0);
        for (int i = 1; i <= frames; i++)
        {
            Vector2 half = new Vector2(100, 0) + step * i;
            // deltaPosition equals the per-frame move, so code that reads deltas sees the same
            // spread. Both touches report Moved on every frame, never Began or Ended.
            Input.SetTouches(new Touch { fingerId = 0, position = centre - half, deltaPosition = -step, phase = TouchPhase.Moved },
                new Touch { fingerId = 1, position = centre + half, deltaPosition = step, phase = TouchPhase.Moved });
            EngineLoop.Step();
        }
    }

    // NAME#N is the Nth active object of that name, counting from 0 in `show` order.
    static GameObject Find(string name)
    {
        // Splitting at the last `#` lets a name contain `#` itself. `Button#1` is the second
        // active object named Button. An index past the count gives null and the error below, and
        // a non-numeric suffix makes int.Parse throw. A name without `#` goes to GameObject.Find
        // unchanged.
        int hash = name.LastIndexOf('#');
        GameObject go = hash < 0 ? GameObject.Find(name) : EngineLoop.AllObjects()
            .Where(g => g.activeInHierarchy && g.name == name.Substring(0, hash)).ElementAtOrDefault(int.Parse(name.Substring(hash + 1)));
        if (go == null)
            throw new ArgumentException("no active object " + name);
        return go;
    }

    /// <summary>
    /// Takes the first component whose type name, without namespace, matches. It then takes the
    /// first public instance method with that name and argument count, so overloads of equal arity
    /// are not told apart. If no method fits and there are no arguments, a public field or property
    /// of that name is read and printed instead. A returned IEnumerator is started as a coroutine;
    /// the cast throws for a component that is not a MonoBehaviour, and that is printed as an
    /// error.
    /// </summary>
    static string Call(GameObject go, string component, string method, string[] args)
    {
        Component c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == component);
        if (c == null)
            throw new ArgumentException(go.name + " has no " + component);
        if (method == "PurchaseCallback" || method == "ProcessPurchase")
            throw new ArgumentException("a purchase's outcome comes from the store alone");
        MethodInfo m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
        FieldInfo field = c.GetType().GetField(method);
        PropertyInfo property = c.GetType().GetProperty(method);
        // A method of the name wins over a field or property; GetField and GetProperty without
        // flags see only public members.
        if (m == null && args.Length == 0 && (field != null || property != null))
            return component + "." + method + " = " + (field != null ? field.GetValue(c) : property.GetValue(c));
        if (m == null)
            throw new ArgumentException(component + " has no public " + method + " taking " + args.Length + " arguments");
        ParameterInfo[] ps = m.GetParameters();
        object[] values = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
            values[i] = Convert(args[i], ps[i].ParameterType);
        object result = m.Invoke(c, values);
        if (result is System.Collections.IEnumerator)
            ((MonoBehaviour)c).StartCoroutine((System.Collections.IEnumerator)result);
        // Void methods return null, so they print only `called Comp.Method`, and so do coroutines.
        return "called " + component + "." + method + (result == null || result is System.Collections.IEnumerator ? "" : " = " + result);
    }

    /// <summary>
    /// GameObject and Component parameters are given as object names and resolved with Find, NAME#N
    /// included. Enums ignore case. Anything else goes through ChangeType with the invariant
    /// culture, so "1.5" becomes a float of 1.5.
    /// </summary>
    static object Convert(string s, Type t)
    {
        if (t == typeof(string))
            return s;
        if (t.IsEnum)
            return Enum.Parse(t, s, true);
        if (t == typeof(GameObject))
            return Find(s);
        if (typeof(Component).IsAssignableFrom(t))
            return Find(s).GetComponent(t);
        return System.Convert.ChangeType(s, t, inv);
    }

    /// <summary>
    /// Creates one action by type name from the HutongGames.PlayMaker.Actions namespace of the game
    /// assembly. It attaches the action to the state machine on the shared FSM object, creating the
    /// object or component if absent. Reset defaults come first, then the NAME=VALUE pairs, and
    /// OnEnter is called once. The reply says whether OnEnter marked the action finished.
    /// </summary>
    static string RunAction(string type, string[] pairs)
    {
        Type t = typeof(PopupHandler).Assembly.GetType("HutongGames.PlayMaker.Actions." + type);
        if (t == null)
            throw new ArgumentException("no action " + type);
        GameObject owner = GameObject.Find("FSM");
        if (owner == null)
            owner = new GameObject("FSM");
        PlayMakerFSM fsm = owner.GetComponent<PlayMakerFSM>() ?? owner.AddComponent<PlayMakerFSM>();
        FsmStateAction action = (FsmStateAction)Activator.CreateInstance(t);
        action.Init(fsm.Fsm);
        // Reset runs after Init and before the pairs, so the given values override its defaults
        // instead of being overwritten by them.
        action.Reset();
        foreach (string pair in pairs)
        {
            // A pair without '=' gives -1 here, and Substring throws. The value is everything
            // after the first '=', so it may itself contain '='.
            int eq = pair.IndexOf('=');
            FieldInfo f = t.GetField(pair.Substring(0, eq));
            if (f == null)
                throw new ArgumentException(type + " has no field " + pair.Substring(0, eq));
            f.SetValue(action, FsmValue(f.FieldType, pair.Substring(eq + 1)));
        }
        action.OnEnter();
        return "ran " + type + (action.Finished ? " (finished)" : "");
    }

    // "$NAME" binds a string field to the global variable NAME, so a test reads what the action stored;
    // arrays are comma-separated, a Vector3 is "x,y,z", an owner default names its object.
    static object FsmValue(Type t, string s)
    {
        // Arrays recurse per element, so an FsmString[] given as `$a,$b` binds two globals; an
        // element cannot contain a comma.
        if (t.IsArray)
        {
            string[] items = s.Split(',');
            Array a = Array.CreateInstance(t.GetElementType(), items.Length);
            for (int i = 0; i < items.Length; i++)
                a.SetValue(FsmValue(t.GetElementType(), items[i]), i);
            return a;
        }
        FsmVariables globals = PlayMakerGlobals.Instance.Variables;
        // The `$` bindings are tested before the literal cases, so a literal string starting with
        // `$` cannot be given to an FsmString, FsmInt, FsmFloat or FsmBool field.
        if (s.StartsWith("$") && t == typeof(FsmString)) return globals.GetFsmString(s.Substring(1));
        if (s.StartsWith("$") && t == typeof(FsmInt)) return globals.GetFsmInt(s.Substring(1));
        if (s.StartsWith("$") && t == typeof(FsmFloat)) return globals.GetFsmFloat(s.Substring(1));
        if (s.StartsWith("$") && t == typeof(FsmBool)) return globals.GetFsmBool(s.Substring(1));
        if (t == typeof(FsmVector3))
        {
            // Fewer than three numbers throws on the missing index; numbers beyond the third are
            // ignored.
            float[] v = s.Split(',').Select(x => float.Parse(x, inv)).ToArray();
            return new FsmVector3 { Value = new Vector3(v[0], v[1], v[2]) };
        }
        if (t == typeof(FsmOwnerDefault)) return new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = new FsmGameObject { Value = Find(s) } };
        if (t == typeof(FsmString)) return new FsmString { Value = s };
        if (t == typeof(FsmInt)) return new FsmInt { Value = int.Parse(s, inv) };
        if (t == typeof(FsmFloat)) return new FsmFloat { Value = float.Parse(s, inv) };
        if (t == typeof(FsmBool)) return new FsmBool { Value = bool.Parse(s) };
        if (t == typeof(FsmGameObject)) return new FsmGameObject { Value = Find(s) };
        if (t == typeof(FsmEvent)) return new FsmEvent(s);
        // Any other field type falls back to Convert, so object names resolve through Find and
        // enums parse ignoring case.
        return Convert(s, t);
    }

    /// <summary>
    /// Tries int, then float, then bool, and otherwise keeps the string: `7` gives int 7, `7.5`
    /// float 7.5, `True` bool true, `abc` the text. An integer too large for int, such as
    /// 3000000000, comes back as a float.
    /// </summary>
    static object Parse(string s)
    {
        int i;
        float f;
        bool b;
        if (int.TryParse(s, NumberStyles.Integer, inv, out i)) return i;
        if (float.TryParse(s, NumberStyles.Float, inv, out f)) return f;
        if (bool.TryParse(s, out b)) return b;
        return s;
    }

    // NAME VALUE sets a variable of a state machine, or the globals; NAME alone prints it.
    static string Variable(FsmVariables v, string[] w)
    {
        // The variable written follows the value's parsed type, not the variable's declared type.
        // `score 5` sets the FsmInt named score, while `score 5.0` fails the integer parse and
        // sets the FsmFloat of that name. The reply is read back through Find and shows (none)
        // when Find returns null.
        string name = w[0], s = string.Join(" ", w.Skip(1));
        object value = Parse(s);
        if (w.Length > 1)
        {
            if (value is int) v.GetFsmInt(name).Value = (int)value;
            else if (value is float) v.GetFsmFloat(name).Value = (float)value;
            else if (value is bool) v.GetFsmBool(name).Value = (bool)value;
            else v.GetFsmString(name).Value = s;
        }
        NamedVariable n = v.Find(name);
        return name + " = " + (n == null ? "(none)" : n.RawValue);
    }

    /// <summary>
    /// The saved type follows the text. An int stays int. An integer beyond int range is saved as
    /// long, tested before float, so 3000000000 stays exact. After that come float, bool, and
    /// otherwise the whole string.
    /// </summary>
    static void Put(string tag, string s)
    {
        string path = SaveFile + "?tag=" + tag;
        object value = Parse(s);
        long ticks;
        if (value is int) ES2.Save<int>((int)value, path);
        else if (long.TryParse(s, NumberStyles.Integer, inv, out ticks)) ES2.Save<long>(ticks, path);
        else if (value is float) ES2.Save<float>((float)value, path);
        else if (value is bool) ES2.Save<bool>((bool)value, path);
        else ES2.Save<string>(s, path);
    }

    /// <summary>
    /// Loads the tag as object, so any saved type can be printed. Arrays are joined with commas and
    /// other values use the invariant culture, so a float prints as `1.5`. A tag the file lacks
    /// prints (none).
    /// </summary>
    static string Saved(string tag)
    {
        string path = SaveFile + "?tag=" + tag;
        if (!ES2.Exists(path))
            return "(none)";
        object v = ES2.Load<object>(path);
        return v is Array ? string.Join(",", ((Array)v).Cast<object>()) : System.Convert.ToString(v, inv);
    }

    /// <summary>
    /// One line per active object: its path from the root, then each Text component's text in
    /// quotes and each InputField's text in brackets. Find counts NAME#N in this same filtered
    /// order.
    /// </summary>
    static void Show(TextWriter o)
    {
        foreach (GameObject go in EngineLoop.AllObjects().Where(g => g.activeInHierarchy))
        {
            StringBuilder sb = new StringBuilder(PathOf(go.transform));
            foreach (Text t in go.GetComponents<Text>())
                sb.Append(" \"").Append(t.text).Append('"');
            foreach (InputField f in go.GetComponents<InputField>())
                sb.Append(" [").Append(f.text).Append(']');
            o.WriteLine(sb.ToString());
        }
    }

    /// <summary>
    /// Recurses up to the root, giving paths like Screen/GarageCanvas/TopBar.
    /// </summary>
    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}
