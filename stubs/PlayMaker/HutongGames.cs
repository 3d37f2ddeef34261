// Stand-in for PlayMaker (HutongGames.PlayMaker): FSM variables, events, the Fsm an action runs in, the base
// of custom actions and the attributes the actions carry. The state machines themselves lived in the scenes;
// an Fsm here keeps its variables and logs the events it receives.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class NamedVariable
    {
        public string Name { get; set; }
        public abstract object RawValue { get; set; }
    }

    public class FsmVariable<T> : NamedVariable
    {
        public T Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = (T)value; } }
        public override string ToString() { return Value == null ? "" : Value.ToString(); }
    }

    public class FsmString : FsmVariable<string> { public FsmString() { Value = ""; } }
    public class FsmInt : FsmVariable<int> { public static implicit operator FsmInt(int v) { return new FsmInt { Value = v }; } }
    public class FsmFloat : FsmVariable<float> { }
    public class FsmBool : FsmVariable<bool> { }
    public class FsmGameObject : FsmVariable<GameObject> { }
    public class FsmVector3 : FsmVariable<Vector3> { }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption;
        public FsmGameObject GameObject = new FsmGameObject();
    }

    public class FsmEvent
    {
        public string Name { get; private set; }
        public FsmEvent(string name) { Name = name; }
    }

    public class FsmVariables
    {
        readonly Dictionary<(Type, string), NamedVariable> vars = new Dictionary<(Type, string), NamedVariable>();

        T Get<T>(string name) where T : NamedVariable, new()
        {
            NamedVariable v;
            if (!vars.TryGetValue((typeof(T), name), out v))
                vars[(typeof(T), name)] = v = new T { Name = name };
            return (T)v;
        }

        public NamedVariable Find(string name)
        {
            foreach (var kv in vars)
                if (kv.Key.Item2 == name) return kv.Value;
            return null;
        }

        public FsmString GetFsmString(string name) { return Get<FsmString>(name); }
        public FsmInt GetFsmInt(string name) { return Get<FsmInt>(name); }
        public FsmFloat GetFsmFloat(string name) { return Get<FsmFloat>(name); }
        public FsmBool GetFsmBool(string name) { return Get<FsmBool>(name); }
        public FsmString FindFsmString(string name) { return Get<FsmString>(name); }
        public FsmInt FindFsmInt(string name) { return Get<FsmInt>(name); }
        public FsmBool FindFsmBool(string name) { return Get<FsmBool>(name); }
    }

    public class Fsm
    {
        internal readonly List<string> events = new List<string>();
        public string Name { get; set; } = "FSM";
        public PlayMakerFSM Owner { get; internal set; }
        public GameObject GameObject { get { return Owner != null ? Owner.gameObject : null; } }
        public FsmVariables Variables { get; } = new FsmVariables();

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null) return null;
            return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject?.Value;
        }

        /// <summary>
        /// Nothing reacts to the event here, so no state transition runs, unlike PlayMaker, where a
        /// sent event can fire a transition of the state machine.
        /// </summary>
        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) Event(fsmEvent.Name);
        }

        internal void Event(string name)
        {
            events.Add(name);
            Debug.Log("[FSM " + (GameObject != null ? GameObject.name : "") + "/" + Name + "] event " + name);
        }
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; set; }
        public GameObject Owner { get { return Fsm != null ? Fsm.GameObject : null; } }
        public bool Finished { get; private set; }
        public void Init(Fsm fsm) { Fsm = fsm; Finished = false; }
        public virtual void Reset() { }
        public virtual void OnEnter() { }
        /// <summary>
        /// Only the Finished flag is set, and nothing moves the state on, whereas in PlayMaker a
        /// state sends FINISHED once all its actions have finished.
        /// </summary>
        public void Finish() { Finished = true; }
    }

    public enum ActionCategory { Camera, GUI, Rotation, StateMachine }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public string Category { get; private set; }
        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public string Text { get; private set; }
        public TooltipAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CompoundArrayAttribute : Attribute
    {
        public string Name { get; private set; }
        public string FirstArrayName { get; private set; }
        public string SecondArrayName { get; private set; }
        public CompoundArrayAttribute(string name, string firstArrayName, string secondArrayName)
        {
            Name = name; FirstArrayName = firstArrayName; SecondArrayName = secondArrayName;
        }
    }
}
