// Stand-in for Stan's Assets iOS Native iCloud key-value store (iCloudManager, iCloudData): the keys are kept in
// memory for this run; a request answers on a later frame through OnCloudDataReceivedAction (subscribers are kept
// for this run too).
using System;
using System.Collections.Generic;
using SA.Common.Pattern;

public class iCloudData
{
    public string key { get; private set; }
    public string stringValue { get; private set; }
    public bool IsEmpty { get { return string.IsNullOrEmpty(stringValue); } }
    public iCloudData(string key, string stringValue) { this.key = key; this.stringValue = stringValue; }
}

public class iCloudManager : Singleton<iCloudManager>
{
    Action<iCloudData> received;
    public static event Action<iCloudData> OnCloudDataReceivedAction { add { Instance.received += value; } remove { Instance.received -= value; } }
    readonly Dictionary<string, string> store = new Dictionary<string, string>();

    public void setString(string key, string val) { store[key] = val; }

    public void requestDataForKey(string key)
    {
        string val;
        store.TryGetValue(key, out val);
        iCloudData data = new iCloudData(key, val);
        Stubs.LaterFrames.Add(() => { if (received != null) received(data); });
    }
}
