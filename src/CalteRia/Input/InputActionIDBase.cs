using System;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;

namespace CalteRia.Input
{
    /// <summary>The name of an input action, which finds the action and its set in the InputActionManager.</summary>
    [SyrirenSerializable]
    public abstract class InputActionIDBase : CollectionIDString
    {
        protected InputActionIDBase()
        {
        }

        protected InputActionIDBase(string id) : base(id)
        {
        }

        public InputAction Action => IsEmpty ? null : InputActionManager.Singleton.GetAction(this);
        public InputActionSet Set => IsEmpty ? null : InputActionManager.Singleton.GetSetOfAction(ID);

        public virtual void Tick(SyrirenInputType controllerType, ulong handle, float deltaTime)
        {
            Action?.Tick(controllerType);
        }

        public virtual float GetValue(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            return Action?.GetValue(controllerType, justPressed, smooth) ?? 0;
        }

        public virtual bool IsJustTriggered(SyrirenInputType controllerType)
        {
            return Action?.IsJustTriggered(controllerType) ?? false;
        }

        public virtual bool IsJustReleased(SyrirenInputType controllerType)
        {
            return Action?.IsJustReleased(controllerType) ?? false;
        }

        public virtual bool IsReleased(SyrirenInputType controllerType)
        {
            return !IsTriggered(controllerType);
        }

        public virtual bool IsTriggered(SyrirenInputType controllerType)
        {
            return Action?.IsTriggered(controllerType) ?? false;
        }

        /// <summary>Turns the action off until its inputs are released.</summary>
        public void Reset()
        {
            Action?.Reset();
        }
    }

    /// <summary>The name of a direction action (four actions: up, down, left, right).</summary>
    [SyrirenSerializable]
    public abstract class InputDirectionActionIDBase : CollectionIDString
    {
        protected InputDirectionActionIDBase()
        {
        }

        protected InputDirectionActionIDBase(string id) : base(id)
        {
        }

        public InputDirectionAction Action => IsEmpty ? null : InputActionManager.Singleton.GetDirectionAction(ID);
        public bool IsValid => Action != null;

        public virtual void Tick(SyrirenInputType controllerType, ulong handle, float deltaTime)
        {
        }

        /// <summary>The direction, X right and Y up (as the sticks give it), each from -1 to 1.</summary>
        public virtual Vector2 GetDirection(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            // Stick values come signed along their axis (down and left below zero), keys as 1.
            return new Vector2(Math.Abs(Value(controllerType, InputDirection.Right, justPressed, smooth)) - Math.Abs(Value(controllerType, InputDirection.Left, justPressed, smooth)),
                               Math.Abs(Value(controllerType, InputDirection.Up, justPressed, smooth)) - Math.Abs(Value(controllerType, InputDirection.Down, justPressed, smooth)));
        }

        public virtual float GetDirection(SyrirenInputType controllerType, InputDirection dir, bool justPressed, bool smooth = false)
        {
            return Value(controllerType, dir, justPressed, smooth);
        }

        /// <summary>How far the direction's own input is pushed (subclasses may refuse the per-direction overload).</summary>
        float Value(SyrirenInputType controllerType, InputDirection dir, bool justPressed, bool smooth)
        {
            InputDirectionAction action = Action;
            if (action == null)
                return 0;
            InputActionID id = dir == InputDirection.Up ? action.Up : dir == InputDirection.Down ? action.Down : dir == InputDirection.Left ? action.Left : action.Right;
            return id.GetValue(controllerType, justPressed, smooth);
        }
    }
}
