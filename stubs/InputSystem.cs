// Stand-in for Unity's Input System package (UnityEngine.InputSystem): an action that reads the keys and the gamepad stick the host holds.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>What the player holds, set by the host: keys by their control names, and the gamepad's left stick.</summary>
    public static class HeldInput
    {
        public static readonly HashSet<string> Keys = new HashSet<string>();
        public static Vector2 LeftStick;
    }

    /// <summary>One control path, or a 2DVector composite of four parts.</summary>
    public class InputBinding
    {
        internal string path;
        internal readonly Dictionary<string, string> parts = new Dictionary<string, string>();

        internal Vector2 Read()
        {
            if (path != null)
            {
                return path == "<Gamepad>/leftStick" ? HeldInput.LeftStick : Vector2.zero;
            }
            Vector2 value = new Vector2(Held("Right") - Held("Left"), Held("Up") - Held("Down"));
            float length = value.magnitude;
            return length > 1f ? new Vector2(value.x / length, value.y / length) : value;
        }

        private float Held(string part) =>
            parts.TryGetValue(part, out string control) && HeldInput.Keys.Contains(control.Substring(control.IndexOf('/') + 1)) ? 1f : 0f;
    }

    public struct CompositeSyntax
    {
        private readonly InputBinding composite;

        internal CompositeSyntax(InputBinding composite)
        {
            this.composite = composite;
        }

        public CompositeSyntax With(string name, string binding)
        {
            composite.parts[name] = binding;
            return this;
        }
    }

    public class InputAction
    {
        private readonly List<InputBinding> bindingList = new List<InputBinding>();
        private bool isEnabled;

        public InputAction(string name = null, string expectedControlType = null)
        {
        }

        public IReadOnlyList<InputBinding> bindings => bindingList;

        /// <summary>Only the "2DVector" composite is stood in for.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            InputBinding binding = new InputBinding();
            bindingList.Add(binding);
            return new CompositeSyntax(binding);
        }

        public void AddBinding(string path) => bindingList.Add(new InputBinding { path = path });
        public void Enable() => isEnabled = true;
        public void Disable() => isEnabled = false;

        /// <summary>Zero while disabled; else the binding that reads the largest value.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 value = Vector2.zero;
            if (isEnabled)
            {
                foreach (InputBinding binding in bindingList)
                {
                    Vector2 read = binding.Read();
                    if (read.magnitude > value.magnitude) value = read;
                }
            }
            return (TValue)(object)value;
        }
    }
}
