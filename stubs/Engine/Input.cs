// Stand-in for the input system: action assets, maps and actions, pressed by the Host or tests (no devices)
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        public List<InputActionMap> actionMaps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            actionMaps.Add(map);
            return map;
        }

        // "Map/Action" or an action name looked up in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (InputActionMap map in actionMaps)
            {
                string name = actionNameOrId;
                int slash = name.IndexOf('/');
                if (slash >= 0)
                {
                    if (!string.Equals(map.name, name.Substring(0, slash), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    name = name.Substring(slash + 1);
                }
                InputAction action = map.FindAction(name);
                if (action != null)
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in asset '" + name + "'");
            }
            return null;
        }
    }

    public sealed class InputActionMap
    {
        public string name;
        public List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name)
        {
            this.name = name;
        }

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names match here; the Input System also finds an action by its ID.
            InputAction found = actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
            }
            return found;
        }
    }

    public sealed class InputAction
    {
        public string name;

        private int pressedFrame = -1;

        public InputAction(string name = null)
        {
            this.name = name;
        }

        public bool enabled { get; private set; }

        public void Enable()
        {
            // Only the flag changes: no bindings or devices are resolved, so the action is pressed
            // only through Press.
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        // Stand-in only: the action is pressed in the next engine frame (an enabled action only).
        public void Press()
        {
            if (enabled)
            {
                pressedFrame = Time.frameCount + 1;
            }
        }

        public bool WasPressedThisFrame()
        {
            return enabled && pressedFrame == Time.frameCount;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
    }
}
