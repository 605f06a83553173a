/*
 * Event argument types that carry an animation's string message or custom message to handlers.
 * Each stores its value once, in a get-only property set by the constructor.
 */
namespace CalteRia.Graphics.Animations
{
    using System;

    public class AnimationStringMessageEventArgs : EventArgs
    {
        public AnimationStringMessageEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; }
    }

    public class AnimationCustomMessageEventArgs : EventArgs
    {
        public AnimationCustomMessageEventArgs(AnimationCustomMessage message)
        {
            Message = message;
        }
        public AnimationCustomMessage Message { get; }
    }
}
