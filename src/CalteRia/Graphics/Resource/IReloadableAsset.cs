namespace CalteRia.Graphics.Resource
{
    /// <summary>An asset that can be loaded again from its file while the game runs (an animation set).</summary>
    public interface IReloadableAsset
    {
    }

    /// <summary>What holds a reloadable asset and loads it through ContextManager.LoadReloadableAsset.</summary>
    public interface IReloadableAssetUser
    {
    }
}
