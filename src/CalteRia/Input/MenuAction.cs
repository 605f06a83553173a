namespace CalteRia.Input
{
    /// <summary>
    /// An enum that represents all possible values of what a menu mapped action can be
    /// <para>
    /// Each corresponds to the states of <xref ref="MenuActionMapper"/>'s isPressed, justPressed and justReleased arrays
    /// </para>
    /// </summary>
    /// <note type="implement-note">
    /// While there are three arrays representing the three differnt array states, there is nothing imperative of the actions must be in a particular order
    /// </note>
    public enum MenuAction
    {
        /// <summary>
        /// Each value indexes the state arrays; Count sizes them, so add new actions before Count.
        /// </summary>
        Accept,
        Cancel,
        Pause,
        Start,
        Back,
        X,
        Y,
        Move,
        PageLeft,
        PageRight,
        Count
    }
}
