// Stand-in for Stan's Assets iOS Native iCloud key-value store (iCloudManager, iCloudData): it holds the key
// "PlayerSave" with the text of host setting "icloud-save" ("name;type;value,..."), as another device would have left
// it, and no other key; a request answers on a later frame through OnCloudDataReceivedAction (subscribers are kept
// for this run). With host setting "icloud-change SECONDS", another device writes that same text to "PlayerSave" that
// many seconds after start, and OnStoreDidChangeExternally reports it; with no setting, the store never changes.
using System;
using System.Collections.Generic;
using System.Globalization;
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
    Action<List<iCloudData>> changed;
    public static event Action<iCloudData> OnCloudDataReceivedAction { add { Instance.received += value; } remove { Instance.received -= value; } }
    public static event Action<List<iCloudData>> OnStoreDidChangeExternally { add { Instance.changed += value; } remove { Instance.changed -= value; } }

    void Awake()
    {
        if (!Stubs.HostSettings.Has("icloud-change"))
            return;
        float at = float.Parse(Stubs.HostSettings.Get("icloud-change", "0"), CultureInfo.InvariantCulture);
        List<iCloudData> datas = new List<iCloudData> { new iCloudData("PlayerSave", Stubs.HostSettings.Get("icloud-save", null)) };
        Stubs.LaterFrames.Add(() => { if (changed != null) changed(datas); }, at - UnityEngine.Time.realtimeSinceStartup);
    }

    public void requestDataForKey(string key)
    {
        iCloudData data = new iCloudData(key, key == "PlayerSave" ? Stubs.HostSettings.Get("icloud-save", null) : null);
        Stubs.LaterFrames.Add(() => { if (received != null) received(data); });
    }
}
