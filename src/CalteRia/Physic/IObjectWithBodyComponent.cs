namespace CalteRia.Physic
{
    /// <summary>
    /// A game object with a body
    /// </summary>
    public interface IObjectWithBodyComponent : IGameObject
    {
        /// <summary>
        /// Gives access to the object's rigid body.
        /// </summary>
        RigidBody BodyComponent { get; }
    }
}
