// Stand-in for the engine's player loop (not a Unity API): loads a scene built in code and sends the scripts their messages frame by frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Every component of the scene, in creation order.</summary>
        internal static readonly List<Component> components = new List<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();

        /// <summary>Empties the scene, the time and the held input, for a new scene to be built.</summary>
        public static void NewScene()
        {
            components.Clear();
            started.Clear();
            Physics.touching.Clear();
            Gizmos.Drawn.Clear();
            HeldInput.Keys.Clear();
            HeldInput.LeftStick = Vector2.zero;
            Application.isPlaying = false;
            Time.time = 0f;
        }

        /// <summary>Sets a field as the scene loader does, private [SerializeField] fields included.</summary>
        public static void Set(object target, string field, object value)
        {
            FieldInfo info = target.GetType().GetField(field, Members) ?? throw new MissingFieldException(target.GetType().Name, field);
            info.SetValue(target, value);
        }

        /// <summary>Awake, then OnEnable, for each component in creation order.</summary>
        public static void Load()
        {
            for (int i = 0; i < components.Count; i++)
            {
                Wake(components[i]);
            }
            Application.isPlaying = true;
        }

        /// <summary>
        /// One frame, one fixed step: Start for new behaviours, every FixedUpdate, the physics step, every
        /// Update, every LateUpdate.
        /// </summary>
        public static void Step()
        {
            Time.time += Time.deltaTime;
            foreach (Component component in components.ToArray())
            {
                if (component is Behaviour { enabled: true } && started.Add(component)) Send(component, "Start");
            }
            SendToEnabled("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            SendToEnabled("Update");
            SendToEnabled("LateUpdate");
        }

        /// <summary>One scene-view pass: OnDrawGizmos on every script, OnDrawGizmosSelected on the selected object's.</summary>
        public static void DrawGizmos(GameObject selected)
        {
            foreach (Component component in components.ToArray())
            {
                Send(component, "OnDrawGizmos");
                if (component.gameObject == selected) Send(component, "OnDrawGizmosSelected");
            }
        }

        /// <summary>A component added once the scene is loaded is woken at once.</summary>
        internal static void Register(Component component)
        {
            components.Add(component);
            if (Application.isPlaying) Wake(component);
        }

        internal static void Send(GameObject target, string message, object argument)
        {
            foreach (Component component in components.ToArray())
            {
                if (component.gameObject == target) Send(component, message, argument);
            }
        }

        /// <summary>Calls the script's method of that name, private ones included, if it has one.</summary>
        internal static void Send(Component component, string message, params object[] arguments)
        {
            if (component is not MonoBehaviour) return;
            MethodInfo method = component.GetType().GetMethod(message, Members);
            try
            {
                method?.Invoke(component, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static void Wake(Component component)
        {
            Send(component, "Awake");
            if (component is Behaviour { enabled: true }) Send(component, "OnEnable");
        }

        private static void SendToEnabled(string message)
        {
            foreach (Component component in components.ToArray())
            {
                if (component is Behaviour { enabled: true }) Send(component, message);
            }
        }
    }
}
