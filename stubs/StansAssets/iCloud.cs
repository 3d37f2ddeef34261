// Stand-in for Stan's Assets iOS Native iCloud key-value store (iCloudManager, iCloudData): it holds the key
// "PlayerSave" with the text of host setting "icloud-save" ("name;type;value,..."), as another device would have left
// it, and no other key; a request answers on a later frame through OnCloudDataReceivedAction (subscribers are kept
// for this run).
using System;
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

    public void requestDataForKey(string key)
    {
        iCloudData data = new iCloudData(key, key == "PlayerSave" ? Stubs.HostSettings.Get("icloud-save", null) : null);
        Stubs.LaterFrames.Add(() => { if (received != null) received(data); });
    }
}
