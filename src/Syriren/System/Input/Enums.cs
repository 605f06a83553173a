/*
 * Declares the virtual buttons and player actions used by input code; each enum ends with Count,
 * equal to its number of real members.
 */
using System.ComponentModel;

namespace Syriren.System.Input;

public enum SyrirenVirtualButton
{
    JumpAttack = 0,
    Jump = 1,
    Attack = 2,
    SpecialAttack = 3,
    Backflip = 4,
    CheerUpRevive = 5,
    Taunt = 6,
    
    DPadUp = 7,
    DPadDown = 8,
    DPadLeft = 9,
    DPadRight = 10,
    StickUp = 11,
    StickDown = 12,
    StickLeft = 13,
    StickRight = 14,
    
    /// <summary>
    /// Whole-pad and whole-stick entries, following their four single-direction values.
    /// </summary>
    DPad = 15,
    Stick = 16,
    
    /// <summary>
    /// Browsable(false) hides Count from property grids; here it equals 17.
    /// </summary>
    [Browsable(false)]
    Count
}
/// <summary>
/// Order here is independent of SyrirenVirtualButton; the two enums do not share numeric values.
/// </summary>
public enum PlayerActions
{
    PlayerJump,
    PlayerAttack,
    PlayerBackflip,
    PlayerSpecialAttack,
    PlayerMoveAnalogUp,
    PlayerMoveAnalogDown,
    PlayerMoveAnalogLeft,
    PlayerMoveAnalogRight,
    PlayerMoveDigitalUp,
    PlayerMoveDigitalDown,
    PlayerMoveDigitalLeft,
    PlayerMoveDigitalRight,
    PlayerTaunt,
    PlayerCheerUpRevive,
    PlayerVictoryCheat,
    PlayerJumpAttack,
    /// <summary>
    /// Equals 16, the number of actions listed above.
    /// </summary>
    Count
}
