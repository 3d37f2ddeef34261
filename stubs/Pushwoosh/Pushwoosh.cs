// Stand-in for the Pushwoosh push-notification plug-in: local notifications are kept in a list for this run and
// printed; a notification can be cancelled by id, and clearing the notification centre drops the ones already
// delivered (due by the device clock).
using System;
using System.Collections.Generic;
using Stubs;
using UnityEngine;

public class Pushwoosh
{
    class Note { public int id; public string text; public DateTime due; }
    class State { public List<Note> notes = new List<Note>(); public int lastId; }
    static State S { get { return LaterFrames.State<State>(); } }

    public static Pushwoosh Instance { get { return new Pushwoosh(); } }

    public int ScheduleLocalNotification(string text, int seconds)
    {
        Note n = new Note { id = ++S.lastId, text = text, due = DateTime.Now.AddSeconds(seconds) };
        S.notes.Add(n);
        Debug.Log("[Pushwoosh] #" + n.id + " \"" + text + "\" at " + n.due.ToString("u") + " (in " + seconds + " s)");
        return n.id;
    }

    public void ClearLocalNotification(int id)
    {
        Debug.Log("[Pushwoosh] #" + id + (S.notes.RemoveAll(n => n.id == id) > 0 ? " cancelled" : " not scheduled"));
    }

    public void ClearNotificationCenter()
    {
        int removed = S.notes.RemoveAll(n => n.due <= DateTime.Now);
        Debug.Log("[Pushwoosh] cleared " + removed + " delivered notifications, " + S.notes.Count + " scheduled");
    }
}
