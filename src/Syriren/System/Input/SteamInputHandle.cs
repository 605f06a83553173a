/*
 * Lazily resolves a Steam Input action name to a handle on the first read of Handle after Steam is
 * initialized. It records whether the name turned out to be a digital action, an analog action, or
 * an action set. Valid simply reports whether that lookup produced a non-zero handle.
 */
using CalteRia;
using Steamworks;
using System;

namespace Syriren.System.Input
{
    public class SteamInputHandle
    {
        public enum HandleType
        {
            Digital,
            Analog,
            ActionSet,
            Unknown
        }

        ulong       _handle;
        /// <summary>
        /// Set once a lookup has run with Steam initialized. Reads before that retry the lookup;
        /// reads after a failed lookup keep returning 0.
        /// </summary>
        bool        _triedToFind;

        public HandleType   HandleSource { get; private set; }
        public string       ActionName   { get; private set; }

        public bool Valid
        {
            get { return Handle != 0; }
        }

        public ulong Handle
        {
            get
            {
                if (_handle == 0 && !_triedToFind)
                {
                    if (SteamHelper.Initialized)
                    {
                        // With Unknown, the first kind that returns a non-zero handle sets
                        // HandleSource, which skips the later checks. A zero result lets the next
                        // kind run.
                        if (HandleSource == HandleType.Digital || HandleSource == HandleType.Unknown)
                        {
                            _handle = (ulong)SteamInput.GetDigitalActionHandle(ActionName);

                            if (_handle != 0)
                            {
                                HandleSource = HandleType.Digital;
                            }
                        }

                        if (HandleSource == HandleType.Analog || HandleSource == HandleType.Unknown)
                        {
                            _handle = (ulong)SteamInput.GetAnalogActionHandle(ActionName);

                            if (_handle != 0)
                            {
                                HandleSource = HandleType.Analog;
                            }
                        }

                        if (HandleSource == HandleType.ActionSet || HandleSource == HandleType.Unknown)
                        {
                            _handle = (ulong)SteamInput.GetActionSetHandle(ActionName);

                            if (_handle != 0)
                            {
                                HandleSource = HandleType.ActionSet;
                            }
                        }

                        _triedToFind = true;
                    }
                }

                return _handle;
            }
        }

        /// <summary>
        /// The default type is Digital; only Unknown probes all three kinds.
        /// </summary>
        public SteamInputHandle(string actionName, HandleType type = HandleType.Digital)
        {
            // The name is stored lower-cased, so every Steam lookup uses the lower-case form.
            ActionName = actionName.ToLower();
            HandleSource = type;
        }
    }
}
