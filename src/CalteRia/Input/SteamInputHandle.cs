using Steamworks;

namespace CalteRia.Input
{
    /// <summary>
    /// Lazily resolved Steam Input handle for a named action or action set; the lookup runs at most
    /// once after Steam is initialised.
    /// </summary>
    public class SteamInputHandle
    {
        // We can cache the handle by hand to save on speed a lot, because these are constant per player so we save on the manifest fetch
        private ulong _handle = 0;
        // don't try to find if we already did it once
        private bool _triedToFind = false;
        public HandleType HandleSource { get; private set; }
        public string ActionName { get; private set; } = null;
        public bool Valid { get { return Handle != 0; } }
        public ulong Handle
        {
            get
            {
                // If Steam is not initialised yet, the lookup is put off until a later read
                // instead of being marked as tried.
                if (_handle == 0 && !_triedToFind && SteamHelper.Initialized)
                {
                    // If we know it's digital we can speed this up a bit
                    if (HandleSource == HandleType.Digital || HandleSource == HandleType.Unknown)
                    {
                        // With Unknown every probe runs in turn, and each probe overwrites
                        // _handle, so a failing later probe resets a digital or analog hit to 0.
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

                    // A failed lookup is never retried; the handle stays 0 and Valid stays false
                    // for the life of this object.
                    _triedToFind = true;
                }
                return _handle;
            }
        }

        public SteamInputHandle(string actionName, HandleType type = HandleType.Digital)
        {
            // Names are lowercased, so lookups and dictionary keys do not depend on case.
            ActionName = actionName.ToLower();
            HandleSource = type;
        }

        public enum HandleType
        {
            Digital,
            Analog,
            ActionSet,

            Unknown
        }
    }
}
