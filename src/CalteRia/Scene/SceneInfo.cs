/*
 * Base class whose virtual scene hooks (setup, teardown, reset, focus changes, a per-tick step
 * given deltaTime) do nothing unless overridden.
 */
namespace CalteRia.Scene;

#region SceneInfo

public class SceneInfo
{
    public virtual void Init()
    {
    }

    public virtual void Uninit()
    {
    }

    public virtual void Reset() { }

    public virtual void RegainFocus()
    {
    }

    public virtual void LoseFocus()
    {
    }

    public virtual void PostTick(float deltaTime) { }
}

#endregion
