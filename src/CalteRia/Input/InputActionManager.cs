using System.Collections.Generic;
using System.Linq;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;

namespace CalteRia.Input
{
    /// <summary>The input action sets of the project (EngineSettings.ActionSets), and the lookups of actions by name.</summary>
    public class InputActionManager
    {
        public static InputActionManager Singleton { get; set; }

        public InputActionManager()
        {
            Singleton = this;
        }

        /// <summary>Set while the action sets are read, so that bindings keep their stored values.</summary>
        public bool Serializing { get; private set; }

        public List<InputActionSet> ActionSets { get; private set; } = new List<InputActionSet>();

        public void Init()
        {
            Serializing = true;
            try
            {
                ActionSets = ContextManager.Singleton.LoadContent<List<InputActionSet>>(EngineSettings.Singleton.ActionSets, true, false);
            }
            finally
            {
                Serializing = false;
            }
        }

        /// <summary>Writes the bindings of every action (a remapping), in the order of the sets.</summary>
        public void WriteSave(System.IO.BinaryWriter writer)
        {
            foreach (InputAction action in ActionSets.SelectMany(s => s.Actions))
            {
                writer.Write(action.Inputs.Count);
                foreach (InputData input in action.Inputs)
                    input.WriteSave(writer);
            }
        }

        /// <summary>Takes back the bindings WriteSave wrote, for the same action sets.</summary>
        public void ReadSave(System.IO.BinaryReader reader, int version)
        {
            foreach (InputAction action in ActionSets.SelectMany(s => s.Actions))
            {
                int count = reader.ReadInt32();
                action.Inputs = new List<InputData>();
                for (int i = 0; i < count; i++)
                {
                    var input = new InputData();
                    input.ReadSave(reader, version);
                    action.Inputs.Add(input);
                }
            }
        }

        public InputActionSet GetActionSet(string name)
        {
            return ActionSets.FirstOrDefault(s => s.Name == name);
        }

        public InputActionSet GetSetOfAction(string actionName)
        {
            return ActionSets.FirstOrDefault(s => s.Actions.Any(a => a.Name == actionName));
        }

        public InputAction GetAction(InputActionIDBase id)
        {
            foreach (InputActionSet set in ActionSets)
            {
                foreach (InputAction action in set.Actions)
                {
                    if (action.Name == id.ID)
                        return action;
                }
            }
            return null;
        }

        public InputDirectionAction GetDirectionAction(string name)
        {
            return ActionSets.SelectMany(s => s.DirectionActions).FirstOrDefault(a => a.Name == name);
        }

        /// <summary>The inputs bound to the action that the controller's input type can press.</summary>
        public bool GetInputsForAction(BaseController controller, InputActionID action, out IEnumerable<InputData> inputs)
        {
            InputAction found = action == null ? null : GetAction(action);
            SyrirenInputType inputType = controller.GetControllerType();
            inputs = found?.Inputs.Where(i => InputData.IsInputSourceSupportedByInputType(i.Source, inputType)).ToList();
            return inputs != null && inputs.Any();
        }
    }
}
