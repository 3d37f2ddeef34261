// Stand-in for the Unity engine's WWW/WWWForm downloads and Unity Analytics: there is no network, so a request
// completes on the next frame with the error "no network", except file: URLs: a GET reads the file, a POST stores
// the form's file (or its fields) there. Analytics.CustomEvent prints the event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        byte[] file;

        public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value)); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { file = file ?? contents; }
        internal byte[] upload { get { return file ?? Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly int frame = Time.frameCount;
        readonly byte[] result = new byte[0];
        readonly string failure;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u) || !u.IsFile)
            {
                failure = "no network";
                return;
            }
            try
            {
                if (form != null)
                    File.WriteAllBytes(u.LocalPath, form.upload);
                else
                    result = File.ReadAllBytes(u.LocalPath);
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        public bool isDone { get { return Time.frameCount != frame; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return isDone ? failure : null; } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.LoadImage(isDone ? result : new byte[0]);
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics " + customEventName + " {" + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)) + "}");
        }
    }
}
