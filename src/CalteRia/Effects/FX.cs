using CalteRia.Attributes;
using CalteRia.GameObject;

namespace CalteRia.Effects
{
    /// <summary>An effect that plays its animation once: it goes away at the end unless it is Persistent or not DieOnFinish.</summary>
    [SyrirenSerializable]
    public class FX : AnimatedGameObject
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool DieOnFinish { get; set; } = true;

        /// <summary>Kept when the effect's creator goes away.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool Persistent { get; set; }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (Creator != null && Creator.Disposed && !Persistent)
                Disposed = true;
            else if (DieOnFinish && Animator.Finished)
                Disposed = true;
        }
    }
}
