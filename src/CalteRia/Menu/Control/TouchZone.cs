/*
 * Advances a touch press state for one screen rectangle by one step per call, using queries to the
 * input manager singleton. The caller stores the returned state and passes it back on the next
 * tick. A press counts as JustTriggered only when it is released inside the zone. Sliding off the
 * zone moves to DepressedExclusiveInput, which returns to BeingPressed if the touch comes back or
 * to Idle once nothing touches the screen.
 */
using Microsoft.Xna.Framework;
using CalteRia.Input;

namespace CalteRia.Menu.Control;

public static class TouchZone
{
    public enum PressState
    {
        Idle,
        JustPressed,
        BeingPressed,
        JustTriggered,
        DepressedExclusiveInput,
        /// <summary>
        /// Tick never enters this state itself; a caller must set it, and it stays until the screen
        /// is no longer touched.
        /// </summary>
        IgnoreUntilRelease,
    }
    public static PressState Tick(Rectangle zone, PressState state)
    {
        switch (state)
        {
            case PressState.Idle:
            // JustTriggered lasts a single tick, then is handled like Idle: a new press in the
            // zone starts over.
            case PressState.JustTriggered:
                state = InputManagerBase.Singleton.IsJustPressedPosition(zone) ? PressState.JustPressed : PressState.Idle;
                break;

            case PressState.JustPressed:
            case PressState.BeingPressed:
                if (InputManagerBase.Singleton.IsJustReleasedPosition(zone))
                {
                    state = PressState.JustTriggered;
                }
                else if (InputManagerBase.Singleton.IsPressedPosition(zone))
                {
                    state = PressState.BeingPressed;
                }
                else
                {
                    // Reached when the touch is neither released in the zone nor pressed in it,
                    // meaning it moved outside.
                    state = PressState.DepressedExclusiveInput;
                }

                break;
            case PressState.DepressedExclusiveInput:
            {
                if (InputManagerBase.Singleton.IsPressedPosition(zone))
                {
                    state = PressState.BeingPressed;
                }
                else if(!InputManagerBase.Singleton.IsTouchingScreen())
                {
                    state = PressState.Idle;
                }

                break;
            }
            case PressState.IgnoreUntilRelease:
            {
                if (!InputManagerBase.Singleton.IsTouchingScreen())
                {
                    state = PressState.Idle;
                }

                break;
            }
        }

        return state;
    }
}
