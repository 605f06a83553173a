using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Microsoft.Xna.Framework;
using CalteRia.Helper;
using CalteRia.Utilities;
using CalteRia.Scene;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Data;
using CalteRia.Types;
using System.IO;

namespace CalteRia.Physic
{
    /// <summary>
    /// Component that controls attributes of a RigidBody
    /// </summary>
    public class RigidBody
    {
        private const int EXTENDED_TILE_BOUND = 512;
        private enum AxisOrder
        {
            X,
            Y,
            Z,
            Count,
        }

        #region Private properties
        private Vector3 _playfieldCollision;
        private Vector3 _cameraCollision;
        private PlayfieldFlag _playfieldCollisionType;
        private bool _wasInsidePit;
        private bool _invalidQuadrant;
        private Point _quadrant;
        private bool _hasReceivedPacket;
        private float _timeSinceLastPacketReceived;
        private Vector3? _localPositionAtLastPacketReceived;
        private Vector3? _remotePositionAtLastPacketReceived;
        private bool _gravityModified;
        private bool _enabled = true;
        private Vector3 _previousGravityAccelFactor = Vector3.One;
        private Vector3 _previousGravityMaxFactor = Vector3.One;
        #endregion //Private properties
        #region Constructor
        /// <summary>
        /// Constructs the base for a CollisionComponent
        /// </summary>
        /// <param name="owner">The game object that owns this component.</param>
        /// <param name="collisionRect">The initial collision rectangle.</param>
		public RigidBody(GameObject2d owner, Rectangle collisionRect)
        {
            LinkWithCollidedObjects = false;
            LinkParent = null;
            LinkDisplacement = Vector3.Zero;
            PushedAgainst = null;
            Owner = owner;
            Displacement = new Vector3Displacement(owner);
            PreviousPosition = Vector3.Zero;
            PlayfieldCollision = Vector3.Zero;
            CollisionRect = collisionRect;
            CollisionMask = CollisionFlag.ALL;
            CollisionType = CollisionFlag.NONE;
            FallThru = false;
            PlayfieldType = PlayfieldFlag.NONE;
            CollideWithTiles = PlayfieldFlag.ALL;
            LinkedChildren = new List<RigidBody>();
            CollideWithBoundaryX = true;
            CollideWithBoundaryY = true;
            CollideWithCameraBoundaryTop = true;
            CollideWithCameraBoundaryBottom = true;
            ExtendTileBoundaryX = false;
            ExtendTileBoundaryY = true;
        }
        #endregion //Constructor

        #region Public properties
        /// <summary>
        /// Can the body go up through fall through tiles.
        /// </summary>
        public bool CanGoUpThroughFallThrough { get; set; } = true;

        /// <summary>
        /// Position of the object
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return Displacement.Position;
            }
            set
            {
                // Only X or Y changes invalidate the cached quadrant, so Z motion does not force a
                // recompute.
                _invalidQuadrant = _invalidQuadrant || Math.Abs(Displacement.Position.X - value.X) > float.Epsilon ||
                    Math.Abs(Displacement.Position.Y - value.Y) > float.Epsilon;
                Displacement.Position = value;
            }
        }
        /// <summary>
        /// Floor height under the object
        /// </summary>
        public float FloorHeight { get; private set; }

        /// <summary>
        /// Floor height under the object ignoring pits (0 if it's inferior to it)
        /// </summary>
        public float FloorHeightIgnoringPits { get; private set; }

        /// <summary>
        /// The position of this object before it ticked
        /// </summary>
        public Vector3 PreviousPosition { get; private set; }

        /// <summary>
        /// The last position (not fully valid, if a collision has occured)
        /// </summary>
        public Vector3 IntermediatePosition { get; set; }

        /// <summary>
        /// Is this object currently colliding with the playfield
        /// </summary>
        public bool CollidingWithPlayfield
        {
            get
            {
                return PlayfieldCollision != Vector3.Zero;
            }
        }

        /// <summary>
        /// The game object that owns this component.
        /// </summary>
        public GameObject2d Owner { get; private set; }

        /// <summary>
        /// Position/speed of the object
        /// </summary>
        public Vector3Displacement Displacement { get; private set; }

        /// <summary>
        /// Playfield collision depth
        /// </summary>
        public Vector3 PlayfieldCollision
        {
            get
            {
                return _playfieldCollision;
            }
            set
            {
                _playfieldCollision = value;
            }
        }

        /// <summary>
        /// Ignore collisions with walls, to be used only when pursuing or fleeing a specific actor
        /// </summary>
        public bool IgnoreWalls { get; set; }

        /// <summary>
        /// Camera bounds colllision depth
        /// </summary>
        public Vector3 CameraCollision
        {
            get
            {
                return _cameraCollision;
            }
            set
            {
                _cameraCollision = value;
            }
        }

        /// <summary>
        /// Offset of the camera bounds in horizontal direction
        /// </summary>
        public int CameraBoundsOffsetHorizontal { get; set; }

        /// <summary>
        /// Offset of the camera bounds in vertical direction
        /// </summary>
        public int CameraBoundsOffsetVertical { get; set; }

        /// <summary>
        /// What sort of collision is this object associated with.
        /// </summary>
        public CollisionFlag CollisionType { get; set; }

        /// <summary>
        /// What type of collision should this object listen for.
        /// </summary>
        public CollisionFlag CollisionMask { get; set; }

        /// <summary>
        /// If false, this object will be ignored during tick and collision.
        /// </summary>
        public bool Enabled
        {
			get
            {
                return _enabled;
            }
			// The collision manager caches are invalidated on any set, even when the value is
			// unchanged.
			set
            {
                // Tell the collision manager to update its caches.
                if (Scene2d.Active != null)
                {
                    Scene2d.Active.CollisionManager.InvalidateRigidBody(this);
                    Scene2d.Active.CollisionManager.InvalidateGameObject(Owner);
                }

                // If we're disabling..
                if (value == false)
                {
                    // ..then undo stuff that would keep it around..
                    PlayfieldCollision = Vector3.Zero;
                    CleanupLinkedChildren();
                }

                _enabled = value;
            }
        }

        /// <summary>
        /// Should this component fall through.
        /// </summary>
        public bool FallThru { get; set; }
        /// <summary>
        /// Did it actually fall through.
        /// </summary>
        public bool FellThru { get; set; }

        /// <summary>
        /// Collision bounding box.
        /// </summary>
        public Rectangle CollisionRect { get; set; }

        /// <summary>
        /// The type of physical collision this object should listen for.
        /// </summary>
        public PlayfieldFlag CollideWithTiles { get; set; }
        /// <summary>
        /// What is the type of the tile?
        /// </summary>
        public PlayfieldFlag PlayfieldType { get; set; }
        /// <summary>
        /// Should this object collide with the X boundaries of the playfield.
        /// </summary>
        public bool CollideWithBoundaryX { get; set; }
        /// <summary>
        /// Should this object collide with the Y boundaries of the playfield.
        /// </summary>
        public bool CollideWithBoundaryY { get; set; }
        /// <summary>
        /// Should this object collide with the bottom of the camera bounds.
        /// </summary>
        public bool CollideWithCameraBoundaryBottom { get; set; }
        /// <summary>
        /// Should this object collide with the top of the camera bounds.
        /// </summary>
        public bool CollideWithCameraBoundaryTop { get; set; }
        /// <summary>
        /// Should this object extend the playfield tile boundary on the X axis
        /// </summary>
        public bool ExtendTileBoundaryX { get; set; }
        /// <summary>
        /// Should this object extend the playfield tile boundary on the Y axis
        /// </summary>
        public bool ExtendTileBoundaryY { get; set; }
        /// <summary>
        /// Can the bottom of pit be treated like a floor?
        /// </summary>
        public bool CanTreatPitLikeFloor { get; set; }
        /// <summary>
        /// Quadrant of this actor
        /// </summary>
        public Point Quadrant
        {
            get
            {
                if (_invalidQuadrant)
                {
                    _invalidQuadrant = false;
                    // A quadrant is a 256-pixel cell (>> 8) containing the centre of the collision
                    // rectangle. Example: centre X 700 gives quadrant X 2.
                    _quadrant.X = (int)(Position.X + CollisionRect.X + (CollisionRect.Width / 2)) >> 8;
                    _quadrant.Y = (int)(Position.Y + CollisionRect.Y + (CollisionRect.Height / 2)) >> 8;
                }
                return _quadrant;
            }
        }
        /// <summary>
        /// Is there playfield collision in the horizontal direction and is the collision caused by it's own displacement.
        /// <para>Will be true, even when touching the collider, if displacement leads there and true when it goes through it</para>
        /// </summary>
        public bool HasCollidedWithPlayfieldOnX
        {
            get
            {
                // True when pushed against the direction of max speed, or when this tick's speed
                // differs from the actual movement (the body was blocked).
                return PlayfieldCollision.X != 0f && ((PlayfieldCollision.X > 0f) == (Displacement.MaxSpeed.X < 0f) || !(Displacement.Speed.X == PreviousDisplacement.X));
            }
        }

        /// <summary>
        /// Is there playfield collision in the vertical direction and is the collision caused by it's own displacement.
        /// <para>Will be true, even when touching the collider, if displacement leads there and true when it goes through it</para>
        /// </summary>
        public bool HasCollidedWithPlayfieldOnY
        {
            get
            {
                return PlayfieldCollision.Y != 0f && ((PlayfieldCollision.Y > 0f) == (Displacement.MaxSpeed.Y < 0f) || !(Displacement.Speed.Y == PreviousDisplacement.Y));
            }
        }

        /// <summary>
        /// Is there playfield collision in the altitude direction and is the collision caused by it's own displacement.
        /// <para>Will be true, even when touching the collider, if displacement leads there and true when it goes through it</para>
        /// </summary>
        public bool HasCollidedWithPlayfieldOnZ
        {
            get
            {
                return PlayfieldCollision.Z != 0f && ((PlayfieldCollision.Z > 0f) == (Displacement.MaxSpeed.Z < 0f) || !(Displacement.Speed.Z == PreviousDisplacement.Z));
            }
        }

        /// <summary>
        /// Returns the displacement between this frame and the previous one
        /// </summary>
        public Vector3 PreviousDisplacement
        {
            get
            {
                return Position - PreviousPosition;
            }
        }
        /// <summary>
        /// Returns the playfield flag of the last playfield collision of the last tick.
        /// It's reset at next tick so it must be read after body tick but before next one.
        /// </summary>
        public PlayfieldFlag PlayfieldCollisionType
        {
            get
            {
                return _playfieldCollisionType;
            }
        }
        /// <summary>
        /// List of all the child objects to move along with this object.
        /// </summary>
        public List<RigidBody> LinkedChildren { get; set; }
        /// <summary>
        /// Should this component check for linking with incoming collided objects.
        /// </summary>
        public bool LinkWithCollidedObjects { get; set; }
        /// <summary>
        /// What components is this one linked with.
        /// </summary>
        public RigidBody LinkParent { get; set; }
        /// <summary>
        /// Is this links permanent or temporary.
        /// </summary>
        public bool LinkIsPermanent { get; set; }
        /// <summary>
        /// Should this link be ignored.
        /// </summary>
        public bool LinkIgnore { get; set; }
        /// <summary>
        /// Must fall through at the same time as link parent.
        /// </summary>
        public bool FallthroughLink { get; set; }
        /// <summary>
        /// Displacements caused by the linkage.
        /// </summary>
        public Vector3 LinkDisplacement { get; set; }
        /// <summary>
        /// Process response to colliding with another object.
        /// </summary>
        public RigidBody PushedAgainst { get; set; }
        /// <summary>
        /// playfield speed to be applied to body without changing acception speed.
        /// </summary>
        public Vector3 PlayfieldPassiveSpeed { get; set; }
        /// <summary>
        /// whether the playfield passive speed is applied to the body.
        /// </summary>
        public bool IsAffectedByPlayfieldPassiveSpeed { get; set; }
        /// <summary>
        /// should the body be able to move for real.
        /// </summary>
        public bool IsMovedByTick { get; set; }
        /// <summary>
        /// Whether the actor collided with a pit tile the during last body tick.
        /// </summary>
        public bool IsInsidePit { get; set; }
        /// <summary>
        /// whether the body can be pushed on X axis (like on a moving list) when not controlled by the player.
        /// </summary>
        public bool DisableRepulseOnX { get; set; }
        /// <summary>
        /// whether the body can be pushed on Y axis (like on a moving list) when not controlled by the player.
        /// </summary>
        public bool DisableRepulseOnY { get; set; }
        /// <summary>
        /// whether the the body's replicated enabled state will be ignored.
        /// </summary>
        public bool IgnoreReplicatedEnabled { get; set; }
        /// <summary>
        /// whether network predictions and blending are allowed for the owner object.
        /// </summary>
        public bool NetworkPredictAndBlendDisplacementEnabled { get; set; }
        /// <summary>
        /// whether the owner object has network predictions and blending enabled.
        /// </summary>
        public bool NetworkPredictAndBlendDisplacement
        {
            get
            {
                // Prediction applies only to players that are simulated proxies on this machine.
                return Owner is IPlayer && Owner.Role == NetworkRole.SimulatedProxy && NetworkPredictAndBlendDisplacementEnabled;
            }
        }
        #endregion //Public properties

        #region Public methods
        /// <summary>
        /// Start it over.
        /// </summary>
        public void Reset()
        {
            _invalidQuadrant = true;
            PreviousPosition = Position;
            _localPositionAtLastPacketReceived = null;
            _remotePositionAtLastPacketReceived = null;
            IntermediatePosition = Position;
            FallThru = false;
            FellThru = false;
            PlayfieldCollision = Vector3.Zero;
            _playfieldCollisionType = PlayfieldFlag.NONE;
            _gravityModified = false;
            CleanupLinkedChildren();
            LinkWithCollidedObjects = false;
            LinkParent = null;
            LinkIsPermanent = false;
            LinkIgnore = false;
            FallthroughLink = false;
            Displacement.ResetSpeed();
            LinkDisplacement = Vector3.Zero;
            CollideWithBoundaryX = true;
            CollideWithBoundaryY = true;
            CollideWithCameraBoundaryTop = true;
            CollideWithCameraBoundaryBottom = true;
            ExtendTileBoundaryX = false;
            ExtendTileBoundaryY = true;
            PushedAgainst = null;
            IsAffectedByPlayfieldPassiveSpeed = true;
            IsMovedByTick = true;
            IsInsidePit = false;
            DisableRepulseOnX = false;
            DisableRepulseOnY = false;
            NetworkPredictAndBlendDisplacementEnabled = true;
            IgnoreWalls = false;
            _timeSinceLastPacketReceived = 0f;
            _hasReceivedPacket = false;
        }

        /// <summary>
        /// Ask the body to tick.
        /// </summary>
        /// <param name="deltaTime">How much time has passed since the last frame.</param>
        public virtual void Tick(float deltaTime)
        {
            // A disabled body skips the tick completely, and keeps last tick's collision state.
            if (Enabled)
            {
                // Bodies not moved here record their previous position in PostTick instead.
                if (IsMovedByTick)
                {
                    PreviousPosition = Displacement.Position;
                    IntermediatePosition = Displacement.Position;
                }
                _playfieldCollisionType = PlayfieldFlag.NONE;
                PlayfieldCollision = Vector3.Zero;
                PushedAgainst = null;
                // Stored so that pit detection in the 3D sweep can keep a body that is already in
                // a pit.
                _wasInsidePit = IsInsidePit;
                IsInsidePit = false;

                // When predicting and blending displacement use our special calculation to account for latency, otherwise take the normal route
                if (NetworkPredictAndBlendDisplacement && Displacement.Enabled && _hasReceivedPacket)
                {
                    Displacement.Position = GetPredictedAndBlendedPosition(deltaTime);
                    _invalidQuadrant = true;
                }
                else
                {
                    if (Displacement.Tick(deltaTime))
                    {
                        _invalidQuadrant = true;
                    }
                }
                // Passive speed is consumed once. It must be set again each tick to keep pushing.
                if (IsAffectedByPlayfieldPassiveSpeed && PlayfieldPassiveSpeed != Vector3.Zero)
                {
                    Displacement.Position += PlayfieldPassiveSpeed * deltaTime;
                    _invalidQuadrant = true;
                    PlayfieldPassiveSpeed = Vector3.Zero;
                }
                // Gravity modifiers last for one tick only, so they must be applied again before
                // every Tick.
                ResetGravityModifier();
            }
        }
        /// <summary>
        /// Apply a factor on the body movements so that it changes the gravity around it.
        /// </summary>
        /// <param name="accelRatio">The multiplication factor to apply to acceleration when modifying gravity. (e.g. 0.5f is half the speed).</param>
        /// <param name="maxSpeedRatio">The multiplication factor to apply to max speed when modifying gravity. (e.g. 0.5f is half the speed)</param>
        public void ApplyGravityModifier(Vector3 accelRatio, Vector3 maxSpeedRatio)
        {
            if (Owner.CanApplyGravityModifier)
            {
                // Undoes any earlier modifier first, so the saved factors are always the
                // unmodified ones.
                ResetGravityModifier();

                _previousGravityAccelFactor = Displacement.AccelerationFactor;
                _previousGravityMaxFactor = Displacement.MaxSpeedFactor;

                Displacement.AccelerationFactor = accelRatio;
                Displacement.MaxSpeedFactor = maxSpeedRatio;

                _gravityModified = true;
            }
        }

        private void ResetGravityModifier()
        {
            if (_gravityModified)
            {
                Displacement.AccelerationFactor = _previousGravityAccelFactor;
                Displacement.MaxSpeedFactor = _previousGravityMaxFactor;

                _gravityModified = false;
            }
        }

        /// <summary>
        /// Computes the predicted and blended position of the body when it's sim-proxied
        /// </summary>
        /// <param name="deltaTime">How much time has passed since the last frame.</param>
        /// <returns>The position of the body theoretically pointing to the right current location of it's owner. (There can be desynchronization)</returns>
        private Vector3 GetPredictedAndBlendedPosition(float deltaTime)
        {
            // Blends from the locally predicted state toward the remote state over one network
            // update interval. Example: interval 0.1s and 0.05s since the packet give blendFactor
            // 0.5.
            _timeSinceLastPacketReceived += deltaTime;
            // The prediction maths assumes a Displacement.Factor of 1.
            Assert.Throw(Displacement.Factor == 1.0f, "Unsupported value for Factor when networking.");
            float blendFactor = Math.Min(_timeSinceLastPacketReceived / Owner.UpdateNetworkFrequency, 1.0f);
            Vector3 blendedSpeed = Displacement.LocalSpeedAtLastPacketReceived + ((Displacement.RemoteSpeedAtLastPacketReceived - Displacement.LocalSpeedAtLastPacketReceived) * blendFactor);
            Vector3 blendedMaxSpeed = Displacement.LocalMaxSpeedAtLastPacketReceived + ((Displacement.RemoteMaxSpeedAtLastPacketReceived - Displacement.LocalMaxSpeedAtLastPacketReceived) * blendFactor);
            //Clamp the blended speed down to the blended max speed (X)
            if ((Displacement.RemoteAccelerationAtLastPacketReceived.X > 0f && blendedSpeed.X > blendedMaxSpeed.X) ||
                (Displacement.RemoteAccelerationAtLastPacketReceived.X < 0f && blendedSpeed.X < blendedMaxSpeed.X))
            {
                blendedSpeed = blendedSpeed.WithX(blendedMaxSpeed.X);
            }
            //Clamp the blended speed down to the blended max speed (Y)
            if ((Displacement.RemoteAccelerationAtLastPacketReceived.Y > 0f && blendedSpeed.Y > blendedMaxSpeed.Y) ||
                (Displacement.RemoteAccelerationAtLastPacketReceived.Y < 0f && blendedSpeed.Y < blendedMaxSpeed.Y))
            {
                blendedSpeed = blendedSpeed.WithY(blendedMaxSpeed.Y);
            }
            //Clamp the blended speed down to the blended max speed (Z)
            if ((Displacement.RemoteAccelerationAtLastPacketReceived.Z > 0f && blendedSpeed.Z > blendedMaxSpeed.Z) ||
                (Displacement.RemoteAccelerationAtLastPacketReceived.Z < 0f && blendedSpeed.Z < blendedMaxSpeed.Z))
            {
                blendedSpeed = blendedSpeed.WithZ(blendedMaxSpeed.Z);
            }
            // Acceleration is integrated from the packet time, and is dropped on any axis that
            // already sits at the max speed.
            Vector3 acceleration = Displacement.RemoteAccelerationAtLastPacketReceived * _timeSinceLastPacketReceived;
            if (blendedSpeed.X == blendedMaxSpeed.X)
            {
                acceleration = acceleration.WithX(0f);
            }
            else
            {
                //Clamp the acceleration down to the blended max speed (X)
                if ((Displacement.RemoteAccelerationAtLastPacketReceived.X > 0f && acceleration.X > blendedMaxSpeed.X) ||
                    (Displacement.RemoteAccelerationAtLastPacketReceived.X < 0f && acceleration.X < blendedMaxSpeed.X))
                {
                    acceleration = acceleration.WithX(blendedMaxSpeed.X);
                }
            }
            if (blendedSpeed.Y == blendedMaxSpeed.Y)
            {
                acceleration = acceleration.WithY(0f);
            }
            //Clamp the acceleration down to the blended max speed (Y)
            else if ((Displacement.RemoteAccelerationAtLastPacketReceived.Y > 0f && acceleration.Y > blendedMaxSpeed.Y) ||
                (Displacement.RemoteAccelerationAtLastPacketReceived.Y < 0f && acceleration.Y < blendedMaxSpeed.Y))
            {
                acceleration = acceleration.WithY(blendedMaxSpeed.Y);
            }
            if (blendedSpeed.Z == blendedMaxSpeed.Z)
            {
                acceleration = acceleration.WithZ(0f);
            }
            //Clamp the acceleration down to the blended max speed (Z)
            else if ((Displacement.RemoteAccelerationAtLastPacketReceived.Z > 0f && acceleration.Z > blendedMaxSpeed.Z) ||
                (Displacement.RemoteAccelerationAtLastPacketReceived.Z < 0f && acceleration.Z < blendedMaxSpeed.Z))
            {
                acceleration = acceleration.WithZ(blendedMaxSpeed.Z);
            }
            Vector3 localPosition = Position;
            if (_localPositionAtLastPacketReceived.HasValue)
            {
                localPosition = _localPositionAtLastPacketReceived.Value + (blendedSpeed * _timeSinceLastPacketReceived) + (0.5f * (acceleration * _timeSinceLastPacketReceived));
            }
            //Calculate the predicted position on each machine, in addition to the blended position
            Vector3 remotePosition = Position;
            if (_remotePositionAtLastPacketReceived.HasValue)
            {
                remotePosition = _remotePositionAtLastPacketReceived.Value + (Displacement.RemoteSpeedAtLastPacketReceived * _timeSinceLastPacketReceived) + (0.5f * (acceleration * _timeSinceLastPacketReceived));
            }
            Vector3 blendedPosition = localPosition + ((remotePosition - localPosition) * blendFactor);
            // If the difference between the current and the blended positions isn't large enough to merit correcting then just return the current position
            //Do not modify Z, as it is managed by GravityReaction
            if (Helper.SyrirenMath.ToVector2(blendedPosition - Position).LengthSquared() < (float)Math.Pow(Data.EngineSettings.Singleton.NetworkActorPositionCorrectionThreshold, 2))
            {
                return Position.WithZ(blendedPosition.Z);
            }
            return blendedPosition;
        }

        /// <summary>
        /// Reset the previously set position once in a sim-proxy mode.
        /// </summary>
        public void ResetNetworkPredictAndBlendDisplacement()
        {
            _localPositionAtLastPacketReceived = null;
            _remotePositionAtLastPacketReceived = null;
        }

        /// <summary>
        /// Unlink from all linked children.
        /// </summary>
        public void CleanupLinkedChildren()
        {
            foreach (RigidBody item in LinkedChildren)
            {
                item.LinkParent = null;
                item.FallthroughLink = false;
                item.LinkDisplacement = Vector3.Zero;
            }
            LinkedChildren.Clear();
        }

        /// <summary>
        /// Ask the linked object to tick.
        /// </summary>
        /// <param name="deltaTime">How much time has passed.</param>
        public virtual void TickLinks(float deltaTime)
        {
            if (Enabled)
            {
                //Do Falling through links
                foreach (RigidBody item in LinkedChildren)
                {
                    // A child of a one-way platform that is falling through stops following its
                    // parent.
                    if ((PlayfieldType & PlayfieldFlag.FALLTHRU) != 0 && item.FallThru)
                    {
                        item.FallthroughLink = true;
                        item.LinkDisplacement = Vector3.Zero;
                    }

                    if (!item.FallthroughLink)
                    {
                        // Children move by the parent's actual displacement over the tick, after
                        // the parent has been resolved.
                        item.Position += PreviousDisplacement;
                        item.LinkDisplacement = PreviousDisplacement;
                    }
                }
                //Do Cleanup
                Rectangle checkRect = CollisionRect.OffsetExt(Position);
                // Children stay linked while their position is within 2 pixels of the parent's
                // rectangle, or while the link is permanent.
                checkRect.Inflate(2, 2);
                // The loop runs backwards because items are removed from the list during it.
                for (int i = LinkedChildren.Count - 1; i >= 0; i--)
                {
                    RigidBody currItem = LinkedChildren[i];
                    bool isInactive;
                    // Network children are only unlinked when a packet has cleared their parent.
                    if (currItem.Owner != null && currItem.Owner.IsNetworkObject) {
                        isInactive = currItem.LinkParent == null;  // Do not check on linked objects on a simulated proxy since we don't have the "Active" data atm cause we didn't get a Packet yet
                    } else {
                        isInactive = !(currItem.LinkIsPermanent || checkRect.Contains(currItem.Position));
                    }
                    if (isInactive) {
                        LinkedChildren.Remove(currItem);
                        currItem.LinkParent = null;
                        currItem.FallthroughLink = false;
                        currItem.LinkDisplacement = Vector3.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Ask the body to tweak its state after each body have ticked.
        /// </summary>
        /// <param name="deltaTime">How much time has passed since the last frame.</param>
        public virtual void PostTick(float deltaTime)
        {
            if (!IsMovedByTick)
            {
                PreviousPosition = Displacement.Position;
                IntermediatePosition = Displacement.Position;
            }
            if (Scene2d.Active.Is3D)
            {
                // The floor is never higher than the current altitude. The rectangle shrinks by 1
                // so adjacent tiles are not sampled.
                FloorHeight = Math.Min(FindFloorHeight3D(CollisionRect.InflateExt(-1, -1), Position.ToVector2()).Height, Position.Z);
                FloorHeightIgnoringPits = Math.Max(FloorHeight, 0);
            }
        }

        /// <summary>
        /// Ask the body to see if it should fall through.
        /// </summary>
        /// <param name="deltaTime">Delta time</param>
        public virtual void TickFallThru(float deltaTime)
        {
            FallThru = false;
            FellThru = false;
        }

        /// <summary>
        /// Move a body without dealing with actual velocity, wall-collisions or dynamic playfield...
        /// </summary>
        /// <param name="speed">Amount to move in the desired direction(WILL BE MULTIPLIED BY DELTA TIME)</param>
        public void ApplyAutoScrollMotion(Vector3 speed)
        {
            PlayfieldPassiveSpeed = speed;
            CollideWithBoundaryX = false;
            CollideWithBoundaryY = false;
        }

        /// <summary>
        /// Break links to the collision manager.
        /// </summary>
        public virtual void Destroy()
        {
			if (Scene2d.Active != null)
			{
				Scene2d.Active.CollisionManager.InvalidateRigidBody(this);
			}
            Owner = null;
        }

        /// <summary>
        /// Write the current body to a binary documents
        /// </summary>
        /// <param name="packetWriter">The binary writer to serialize to</param>
        /// <param name="forGameSync">Is in the context of a network game sync</param>
        public void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(Enabled);
            // The layout must match ReadPacket: enabled flag, then displacement, parent flag plus
            // id, a count byte and child ids. The count is written as a byte, so it wraps above
            // 255.
            if (Enabled || forGameSync)
            {
                Displacement.WritePacket(packetWriter);
                if (LinkParent != null)
                {
                    packetWriter.Write(true);
                    NetworkHelper.Write(packetWriter, LinkParent.Owner.Id);
                }
                else
                {
                    packetWriter.Write(false);
                }
                packetWriter.Write((byte)LinkedChildren.Count);
                foreach (RigidBody c in LinkedChildren)
                {
                    NetworkHelper.Write(packetWriter, c.Owner.Id);
                }
            }
        }

        /// <summary>
        /// Read the current body from a binary document
        /// </summary>
        /// <param name="packetReader">The binary reader to deserialize</param>
        /// <param name="forGameSync">Is in the context of a network game sync</param>
        public void ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            // Captures the local position before Displacement.ReadPacket overwrites it, to serve
            // as the blend start point.
            if (NetworkPredictAndBlendDisplacement)
            {
                _localPositionAtLastPacketReceived = Position;
            }
            bool tempEnabled = packetReader.ReadBoolean();
            if (Enabled != tempEnabled && !IgnoreReplicatedEnabled)
            {
                Enabled = tempEnabled;
            }
            if (tempEnabled || forGameSync)
            {
                Displacement.ReadPacket(packetReader);
                bool hasLinkedParent = packetReader.ReadBoolean();
                if (hasLinkedParent)
                {
                    GameObjectHandle handle = new GameObjectHandle(NetworkHelper.ReadGuid(packetReader));
                    Actor2d target = handle.To<Actor2d>();
                    if (target != null)
                    {
                        LinkParent = target.BodyComponent;
                    }
                }
                // Children are rebuilt from the packet each time. Ids that do not resolve to an
                // Actor2d are skipped.
                for (int i = 0; i < LinkedChildren.Count; i++)
                {
                    LinkedChildren[i].LinkParent = null;
                }
                LinkedChildren.Clear();
                byte linkCount = packetReader.ReadByte();
                for (int i = 0; i < linkCount; i++)
                {
                    GameObjectHandle handle = new GameObjectHandle(NetworkHelper.ReadGuid(packetReader));
                    Actor2d target = handle.To<Actor2d>();
                    if (target != null)
                    {
                        LinkedChildren.Add(target.BodyComponent);
                        target.BodyComponent.LinkParent = this;
                    }
                }
                
            }
            // Set even for disabled bodies, which turns prediction on for the next tick.
            _hasReceivedPacket = true;
            _timeSinceLastPacketReceived = 0f;
        }

        /// <summary>
        /// Collect the network informations and sync what needs to be synced
        /// </summary>
        public void DoneGameSync()
        {
            _localPositionAtLastPacketReceived = Position;
            IntermediatePosition = Position;
            PreviousPosition = Position;
        }

        /// <summary>
        /// Collect the network informations and sync what needs to be synced
        /// </summary>
        /// <param name="forGameSync">Is in the context of a network game sync</param>
        public void PostReadPacket(bool forGameSync)
        {
            if (forGameSync)
            {
                DoneGameSync();
                return;
            }
            if (NetworkPredictAndBlendDisplacement)
            {
                bool hasRemotePosition = _remotePositionAtLastPacketReceived.HasValue;
                if (_localPositionAtLastPacketReceived.HasValue)
                {
                    // A remote position within the threshold is accepted as it is, and prediction
                    // is suspended until the next packet.
                    if (Helper.SyrirenMath.ToVector2(_localPositionAtLastPacketReceived.Value - Owner.Position).LengthSquared() < (float)Math.Pow(Data.EngineSettings.Singleton.NetworkActorPositionCorrectionThreshold, 2))
                    {
                        _hasReceivedPacket = false;
                        return;
                    }
                    _remotePositionAtLastPacketReceived = Position;
                    // On the first packet the body snaps to the remote position. Later packets
                    // restore the local position and blend toward the remote one.
                    if (!hasRemotePosition)
                    {
                        Owner.Position = _remotePositionAtLastPacketReceived.Value;
                        PreviousPosition = Owner.Position;
                    }
                    else
                    {
                        Owner.Position = _localPositionAtLastPacketReceived.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Check for colliding with a playfield
        /// </summary>
        /// <returns>Is colliding with the playfield</returns>
        public bool CheckCollidingWithPlayfield()
        {
            Vector2 _;
            return CheckCollidingWithPlayfield(out _);
        }

        /// <summary>
        /// Check for colliding with a playfield
        /// </summary>
        /// <param name="collisionDir">The direction of the collision</param>
        /// <returns>Is colliding with the playfield</returns>
        public bool CheckCollidingWithPlayfield(out Vector2 collisionDir)
        {
            Rectangle collisionWorldSpace = GetCollisionAtWorldPos();
            return Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(collisionWorldSpace, CollideWithTiles, true, true, out collisionDir);
        }

        /// <summary>
        /// Finds a spot to spawn a body to avoid wall collisions.
        /// </summary>
        /// <param name="right">Check right first if true.</param>
        /// <returns>Returns a spawn point.</returns>
        public Vector2 GetSpawnSpot2D(bool right)
        {
            Rectangle scollisionRect = GetCollisionAtWorldPos();
            Vector2 desiredPoint = new Vector2(Position.X, Position.Y);
            Vector2 collisionDir = Vector2.Zero;
            Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(scollisionRect, CollideWithTiles, true, true, out collisionDir);
            float dirX;
            if (right)
            {
                dirX = -1f;
            }
            else
            {
                dirX = 1f;
            }
            Rectangle collisionRectPos = scollisionRect;
            // Steps the box sideways by the reported depth until it is free, and separately
            // upward, then keeps whichever result is closer to the start.
            while (collisionDir.X != 0f)
            {
                collisionRectPos.X += (int)(dirX * Math.Abs(collisionDir.X));
                Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(collisionRectPos, CollideWithTiles, true, true, out collisionDir);
            }
            Rectangle rectPosMovedUp = scollisionRect;
            Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(scollisionRect, CollideWithTiles, true, true, out collisionDir);
            while (collisionDir.Y != 0f)
            {
                rectPosMovedUp.Y -= (int)Math.Abs(collisionDir.Y);
                Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(rectPosMovedUp, CollideWithTiles, true, true, out collisionDir);
            }
            Vector2 newPosXDir = new Vector2(collisionRectPos.X - CollisionRect.X, collisionRectPos.Y - CollisionRect.Y);
            float newPosXDirDistance = (newPosXDir - desiredPoint).Length();
            Vector2 newPosUpDir = new Vector2(rectPosMovedUp.X - CollisionRect.X, rectPosMovedUp.Y - CollisionRect.Y);
            float newPosUpDirDistance = (newPosUpDir - desiredPoint).Length();
            if (newPosXDirDistance < newPosUpDirDistance)
            {
                return newPosXDir;
            }
            return newPosUpDir;
        }

        /// <summary>
        /// Find a position outside the walls
        /// </summary>
        /// <param name="position">Impacting position</param>
        /// <param name="dir">The direction in which to move the object if it's inside a wall</param>
        /// <param name="allowPits">should we allow pits?</param>
        /// <returns>The resulting position</returns>
        public Vector3 FindPositionOutsideWalls3D(Vector3 position, Vector2? dir = null, bool allowPits = false)
        {
            Vector2 positionXY = position.ToVector2();
            Vector2 v = dir ?? Vector2.UnitY;
            Rectangle playfieldRect = Scene2d.Active.Playfield.CollisionLayer.GetLayerRect();
            // At most 32 steps of 4 pixels (128 pixels) are tried in the given direction before
            // retrying along +Y.
            int count = 32;
            while (count > 0)
            {
                Rectangle rectCollision = CollisionRect.OffsetExt(positionXY);
                if (!playfieldRect.Contains(rectCollision))
                {
                    if (playfieldRect.X > rectCollision.X)
                    {
                        positionXY = positionXY.WithX(playfieldRect.X);
                    }
                    else if (rectCollision.X + rectCollision.Width > playfieldRect.X + playfieldRect.Width)
                    {
                        positionXY = positionXY.WithX(playfieldRect.X + playfieldRect.Width - rectCollision.Width);
                    }
                    if (playfieldRect.Y > rectCollision.Y)
                    {
                        positionXY = positionXY.WithY(playfieldRect.Y);
                    }
                    else if (rectCollision.Y + rectCollision.Height > playfieldRect.Y + playfieldRect.Height)
                    {
                        positionXY = positionXY.WithY(playfieldRect.Y + playfieldRect.Height - rectCollision.Height);
                    }
                }
                HeightmapInfo height = FindFloorHeight3D(CollisionRect, positionXY);
                if (ReferenceEquals(height, HeightmapInfo.Invalid))
                {
                    break;
                }
                PlayfieldFlag heightMask = (Scene2d.Active.AllowSpawningOverPits | allowPits ? (PlayfieldFlag.PIT | PlayfieldFlag.LIQUID) : PlayfieldFlag.LIQUID);
                // A spot is accepted when it is liquid (or a pit, when pits are allowed), has a
                // real height, and the floor is less than 8 above the target altitude.
                if ((height.Flag & heightMask) != 0 && height.Height < 32767f && height.Height - position.Z < 8f)
                {
                    return new Vector3(positionXY, position.Z);
                }
                positionXY += v * 4f;
                count--;
            }
            if (dir != null)
            {
                return FindPositionOutsideWalls3D(position, null, allowPits);
            }
            _log.Warn(string.Format("Failed to RepositionOutsideWalls {0} (initial={1} desired={2} last tested={3})", Owner.Name, Position, position, positionXY));
            return position;
        }

        /// <summary>
        /// Restrain the object in camera bounds.
        /// </summary>
        /// <param name="cameraBounds">Bounds to restrain size with.</param>
        public void DoCameraCollision(Rectangle cameraBounds)
        {
            CameraCollision = Vector3.Zero;
            //Dont collide with camera bounds if we're gonna damage and collide with enemies (spawn close to use to avoid being get trapped)
            if ((CollisionMask & CollisionFlag.CAMERA) == CollisionFlag.CAMERA)
            {
                Vector3 tempPosition = Position;
                // Camera bounds are tested against the screen projection: Y minus floor height
                // minus the owner's camera-follow Z offset.
                Vector3 offsetToCenter = (Owner.CameraFollowPosition ?? Owner.Position) - tempPosition;
                Rectangle inflatedCameraBounds = cameraBounds.InflateExt(-CameraBoundsOffsetHorizontal, -CameraBoundsOffsetVertical);
                float floorHeight = Math.Max(0, FloorHeight);
                // A very high floor value (32767 and above) is treated as no floor, and the
                // altitude is used instead.
                if (floorHeight < 0 || floorHeight >= 32767)
                {
                    floorHeight = tempPosition.Z;
                }
                Vector3 colDepth = Vector3.Zero;
                Rectangle expectedBounds = new Rectangle((int)tempPosition.X + CollisionRect.X, (int)(tempPosition.Y - floorHeight - offsetToCenter.Z) + CollisionRect.Y, CollisionRect.Width, CollisionRect.Height);
                //offset in the horizontal direction to respect the camera bounds boundaries
                if (expectedBounds.Left < inflatedCameraBounds.Left)
                {
                    float diffX = inflatedCameraBounds.Left - expectedBounds.Left;
                    // The corrected positions are floored to whole pixels.
                    tempPosition.X = (float)Math.Floor(tempPosition.X + diffX);
                    colDepth.X = diffX;
                }
                else if (expectedBounds.Right > inflatedCameraBounds.Right)
                {
                    float diffX = inflatedCameraBounds.Right - expectedBounds.Right;
                    tempPosition.X = (float)Math.Floor(tempPosition.X + diffX);
                    colDepth.X = diffX;
                }
                if (expectedBounds.Top < inflatedCameraBounds.Top && CollideWithCameraBoundaryTop)
                {
                    float diffY = inflatedCameraBounds.Top - expectedBounds.Top;
                    tempPosition.Y = (float)Math.Floor(tempPosition.Y + diffY);
                    colDepth.Y = diffY;
                }
                else if (expectedBounds.Bottom > inflatedCameraBounds.Bottom && CollideWithCameraBoundaryBottom)
                {
                    float diffY = inflatedCameraBounds.Bottom - expectedBounds.Bottom;
                    tempPosition.Y = (float) Math.Floor(tempPosition.Y + diffY);
                    colDepth.Y = diffY;
                }
                CameraCollision = colDepth;
                Position = tempPosition;
            }
        }

        /// <summary>
        /// Find the 3d floor height at a specified position
        /// </summary>
        /// <param name="bounds">Bound</param>
        /// <param name="pos">Position</param>
        /// <returns>The resulting height info</returns>
        public static HeightmapInfo FindFloorHeight3D(Rectangle bounds, Vector2 pos)
        {
            Scene2d scene = Scene2d.Active;
            if (scene == null)
                return HeightmapInfo.Empty;
            HeightmapInfo heightmapInfo = HeightmapInfo.Empty;
            Playfield playfield = scene.Playfield;
            TileLayer layer = playfield.CollisionLayer;
            if (layer != null && (bounds.Width > layer.TileScale || bounds.Height > layer.TileScale))
            {
                heightmapInfo = playfield.GetHeightAtPos((new Vector2(bounds.Center.X, bounds.Center.Y)) + pos);
            }
            HeightmapInfo heightmapInfo2 = playfield.GetHeightAtPos((new Vector2(bounds.Left, bounds.Top)) + pos);
            HeightmapInfo heightmapInfo3 = playfield.GetHeightAtPos((new Vector2(bounds.Right - 1, bounds.Top)) + pos);
            // Right and Bottom are exclusive, hence the -1 to sample the last pixel inside the
            // rectangle.
            HeightmapInfo heightmapInfo4 = playfield.GetHeightAtPos((new Vector2(bounds.Left, bounds.Bottom - 1)) + pos);
            HeightmapInfo heightmapInfo5 = playfield.GetHeightAtPos((new Vector2(bounds.Right - 1, bounds.Bottom - 1)) + pos);
            heightmapInfo = ((heightmapInfo2.Height > heightmapInfo.Height) ? heightmapInfo2 : heightmapInfo);
            heightmapInfo = ((heightmapInfo3.Height > heightmapInfo.Height) ? heightmapInfo3 : heightmapInfo);
            heightmapInfo = ((heightmapInfo4.Height > heightmapInfo.Height) ? heightmapInfo4 : heightmapInfo);
            return ((heightmapInfo5.Height > heightmapInfo.Height) ? heightmapInfo5 : heightmapInfo);
        }

        /// <summary>
        /// Decides whether a tile can block movement on this axis. On X and Y it compares the
        /// tile's height with the neighbour the body is coming from (one tile back along the
        /// offset's sign); tiles outside the layer or with empty height always block.
        /// </summary>
        private bool CanCollideWithTileOnAxis(Playfield playfield, TileLayer collisionLayer, int tileX, int tileY, Vector2 heightLookupPos, float posZ, AxisOrder axis, float offset)
        {
            if (axis == AxisOrder.Z)
            {
                return true;
            }
            if (IgnoreWalls)
            {
                return false;
            }
            Vector2 prevPos = heightLookupPos;
            int offsetCheckX = tileX;
            int offsetCheckY = tileY;
            if (axis == AxisOrder.X)
            {
                offsetCheckX -= Math.Sign(offset);
                prevPos.X -= Math.Sign(offset) * playfield.CollisionLayer.TileScale;
            }
            else
            {
                offsetCheckY -= Math.Sign(offset);
                prevPos.Y -= Math.Sign(offset) * playfield.CollisionLayer.TileScale;
            }
            Vector2 origin = new Vector2(tileX, tileY);
            Vector2 court = new Vector2(offsetCheckX, offsetCheckY);
            if (court.X < 0f || court.X >= collisionLayer.Width || court.Y < 0f || court.Y >= collisionLayer.Height || origin.X < 0f || origin.X >= collisionLayer.Width || origin.Y < 0f || origin.Y >= collisionLayer.Height)
            {
                return true;
            }
            HeightmapInfo heightAtOrigin = playfield.Heightmap[(int)origin.Y][(int)origin.X];
            HeightmapInfo heightAtCourt = playfield.Heightmap[(int)court.Y][(int)court.X];
            if (ReferenceEquals(heightAtCourt, HeightmapInfo.Empty) || ReferenceEquals(heightAtOrigin, HeightmapInfo.Empty))
            {
                return true;
            }
            // Same-or-lower ground, or a step both heights are below the body's altitude, does not
            // block.
            if (heightAtOrigin.Height <= heightAtCourt.Height)
            {
                return false;
            }
            if (posZ >= heightAtOrigin.Height && posZ >= heightAtCourt.Height)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Call this to handle hits with a tile layer.
        /// </summary>
        /// <param name="playfield">The playfield that owns the layer object.</param>
        /// <param name="collisionLayer">The layer that owns the tile</param>
        public virtual void DoPlayfieldCollision3D(Playfield playfield, TileLayer collisionLayer)
        {
            // Sweeps from IntermediatePosition (start of tick) to Displacement.Position (after
            // Displacement.Tick) in sub-steps, resolving X, then Y, then Z on each step; the
            // result is written back to Position, IntermediatePosition and, when this is the
            // owner's body, Owner.Position.
            Vector3 dir = Displacement.Position - IntermediatePosition;
            Vector3 dirOrigin = dir;
            Rectangle collisionRect = CollisionRect;
            float normLen = dir.Length();
            float factor = 1f;
            // Moves longer than one tile are split so no sub-step exceeds TileScale - 1, which
            // keeps a fast body from skipping over a one-tile wall. Example: TileScale 16 and a
            // move of length 40 give factor 15/40 = 0.375, so three sub-steps.
            if (normLen > collisionLayer.TileScale)
            {
                factor = Math.Min(1f, (collisionLayer.TileScale - 1) / normLen);
                const float epsilon = 0.01f; //Somewhat arbitrary...
                // A very long move (more than about 100 tiles at epsilon 0.01) would need over a
                // hundred sub-steps; it is capped at epsilon instead.
                if (factor < epsilon)
                {
                    // A body without authority that uses prediction has its blend anchors dropped
                    // and skips collision for this tick, rather than sweeping the whole jump.
                    if (Owner != null && !Owner.HasAuthority && NetworkPredictAndBlendDisplacementEnabled)
                    {
                        ResetNetworkPredictAndBlendDisplacement();
                        return;
                    }

                    // This is a hack until we understand why this is happening.
                    //  Or alternatively, this could be the right thing to do to pop us to the last good depth
                    const string template = "Step size too small on {0} at position: {1} from: {2}";
                    string message = string.Format(template, Owner != null ? Owner.Name : "Invalid owner", Displacement.Position, IntermediatePosition);
                    _log.Info(message);
                    factor = epsilon;
                }
            }
            float currentFactor = 0f;
            Vector3 intermediatePosition = IntermediatePosition;
            bool stop = false;
            // Each pass advances currentFactor by factor until it reaches 1; stop ends the sweep
            // early once an X or Y push has happened.
            while (normLen > 0 && !stop && currentFactor < 1f)
            {
                AxisOrder axis = AxisOrder.X;
                do
                {
                    bool hasCollided = false;
                    // The offset is measured from the start-of-tick position, so each pass covers
                    // the cumulative fraction of the move, capped at the full move.
                    float offset = Helper.SyrirenMath.GetItem(dir, (int)axis) * Math.Min(1f, factor + currentFactor);
                    if (offset != 0f)
                    {
                        float justBeforeOffset = Helper.SyrirenMath.GetItem(IntermediatePosition, (int)axis);
                        Vector3 oldIntermediatePosition =  intermediatePosition;
                        intermediatePosition = intermediatePosition.WithItem((int)axis, justBeforeOffset + offset);
                        int firstX = 0;
                        int lastX = 0;
                        int firstY = 0;
                        int lastY = 0;
                        // The tile range covers the rectangle at both the old and the new sub-step
                        // position, so the whole swept area is checked.
                        if (dir.X > 0f)
                        {
                            firstX = (int)((collisionRect.X + oldIntermediatePosition.X) / collisionLayer.TileScale);
                            lastX = (int)Math.Ceiling((double)(collisionRect.Right + intermediatePosition.X) / collisionLayer.TileScale) - 1;
                        }
                        else if (dir.X < 0f)
                        {
                            firstX = (int)((collisionRect.X + intermediatePosition.X) / collisionLayer.TileScale);
                            lastX = (int)Math.Ceiling((double)(collisionRect.Right + oldIntermediatePosition.X) / collisionLayer.TileScale) - 1;
                        }
                        else
                        {
                            firstX = (int)((collisionRect.X + intermediatePosition.X) / collisionLayer.TileScale);
                            lastX = (int)Math.Ceiling((double)(collisionRect.Right + intermediatePosition.X) / collisionLayer.TileScale) - 1;
                        }
                        if (dir.Y > 0f)
                        {
                            firstY = (int)((oldIntermediatePosition.Y + collisionRect.Y) / collisionLayer.TileScale);
                            lastY = (int)Math.Ceiling((double)(intermediatePosition.Y + collisionRect.Y + collisionRect.Height) / collisionLayer.TileScale) - 1;
                        }
                        else if (dir.Y < 0f)
                        {
                            firstY = (int)((intermediatePosition.Y + collisionRect.Y) / collisionLayer.TileScale);
                            lastY = (int)Math.Ceiling((double)(oldIntermediatePosition.Y + collisionRect.Y + collisionRect.Height) / collisionLayer.TileScale) - 1;
                        }
                        else
                        {
                            firstY = (int)((intermediatePosition.Y + collisionRect.Y) / collisionLayer.TileScale);
                            lastY = (int)Math.Ceiling((double)(intermediatePosition.Y + collisionRect.Y + collisionRect.Height) / collisionLayer.TileScale) - 1;
                        }
                        // Tile indices are clamped into the layer. An empty layer collapses the
                        // range to tile 0.
                        firstX = firstX.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                        firstY = firstY.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);
                        lastX = lastX.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                        lastY = lastY.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);
                        for (int y = firstY; y <= lastY && !hasCollided; y++)
                        {
                            int ylocal = y;
                            // The scan starts from the side the body is moving toward, so the
                            // nearest tile in that direction is hit first.
                            if (dirOrigin.Y <= 0f)
                            {
                                ylocal = lastY - (y - firstY);
                            }
                            for (int x = firstX; x <= lastX && !hasCollided; x++)
                            {
                                int xlocal = x;
                                if (dirOrigin.X < 0f)
                                {
                                    xlocal = lastX - (x - firstX);
                                }
                                collisionRect = CollisionRect;
                                Vector2 lookupPos = new Vector2(xlocal * collisionLayer.TileScale + collisionLayer.TileScale / 2, ylocal * collisionLayer.TileScale + collisionLayer.TileScale / 2);
                                // Edge tiles sample the height at the rectangle's actual edge
                                // rather than at the tile centre.
                                if (xlocal == firstX)
                                {
                                    lookupPos.X = collisionRect.X + intermediatePosition.X;
                                }
                                else if (xlocal == lastX)
                                {
                                    lookupPos.X = collisionRect.Right + intermediatePosition.X;
                                }
                                else if (dirOrigin.X < 0f)
                                {
                                    lookupPos.X = collisionRect.X + intermediatePosition.X;
                                }
                                else if (dirOrigin.X > 0f)
                                {
                                    lookupPos.X = collisionRect.Right + intermediatePosition.X;
                                }
                                if (ylocal == firstY)
                                {
                                    lookupPos.Y = intermediatePosition.Y + collisionRect.Y;
                                }
                                else if (ylocal == lastY)
                                {
                                    lookupPos.Y = intermediatePosition.Y + collisionRect.Y + collisionRect.Height;
                                }
                                else if (dirOrigin.Y < 0f)
                                {
                                    lookupPos.Y = intermediatePosition.Y + collisionRect.Y;
                                }
                                else if (dirOrigin.Y > 0f)
                                {
                                    lookupPos.Y = intermediatePosition.Y + collisionRect.Y + collisionRect.Height;
                                }
                                //get height under the player on the future position
                                HeightmapInfo heightBelow = playfield.GetHeightAtPos(lookupPos);
                                //the current height without gravity
                                float heightOnFuturePosition = heightBelow.Height;
                                //The player was outside the edge of the pit, so it's on the ground.
                                bool isOnGround = Math.Floor(IntermediatePosition.Z) >= heightOnFuturePosition && dir.Z < 0f;

                                int currentX = xlocal;
                                int currentY = ylocal;
                                Tile currentTile = collisionLayer.TileMap[currentY][currentX];
                                // The Z axis always tests the tile. X and Y test it only when the
                                // heightmap shows a step up from the tile the body is coming from.
                                if (CanCollideWithTileOnAxis(playfield, collisionLayer, xlocal, ylocal, lookupPos, oldIntermediatePosition.Z, axis, offset))
                                {
                                    PlayfieldFlag tileMask = currentTile.Mask;
                                    if (CanTreatPitLikeFloor)
                                    {
                                        // With CanTreatPitLikeFloor set, pit tiles lose their pit
                                        // flag and negative heights are raised to 0, so the pit
                                        // bottom holds the body like a floor.
                                        tileMask &= ~PlayfieldFlag.PIT;
                                        // If it's completely inside the bottom of a tile, it's still on the ground, +0 is necessary here since the comparison needs to be strictly positive
                                        heightOnFuturePosition = Math.Max(heightOnFuturePosition, 0);
                                    }
                                    if (heightOnFuturePosition > intermediatePosition.Z)
                                    {
                                        // This could be optimized by caching
                                        playfield.ConvertPosToHeightMapTile(lookupPos);
                                        Rectangle tileBounds = collisionLayer.GetTileBounds(xlocal, ylocal);

                                        // Collision correct only uses 2D vectors, so constructing them manually is faster
                                        Vector3 depth = Vector3.Zero;

                                        Vector2 intermediatePosition2d = intermediatePosition.ToVector2();
                                        // If it's below this object, the collision trajectory is properly repulsed (don't do it if we get out from the ground)
                                        if (intermediatePosition.Z < heightOnFuturePosition && axis == AxisOrder.Z && (tileMask & PlayfieldFlag.PIT) == 0)
                                        {
                                            depth.Z = intermediatePosition.Z - heightOnFuturePosition;
                                        }

                                        // Account for falling below
                                        if (intermediatePosition.Z < heightOnFuturePosition && !isOnGround)
                                        {
                                            Vector2 speed = Vector2.Zero;
                                            if (axis == AxisOrder.Z)
                                                speed = dir.ToVector2();
                                            else
                                                speed = speed.WithItem((int)axis, offset);
                                            // Pretends, it's in the bottom part of a tile to continue to fall do until there's a floor
                                            //Do not extend borders as we want to calculate ACTUAL distance and not an (invalid) extended or wrong distance
                                            //which will eventually (in the end) lead to wrong collision
                                            depth = currentTile.GetIntersectionDepth(intermediatePosition2d, CollisionRect, speed, tileBounds, heightBelow).ToVector3();
                                            // 3D logic adjustment to make sure it's pushed along the correct axis.
                                            if (Math.Abs(depth.GetItem((int)axis)) > Math.Abs(offset))
                                            {
                                                depth = depth.WithItem((int)axis, -offset);
                                            }
                                        }
                                        

                                        if (depth != Vector3.Zero)
                                        {
                                            bool impactedSomething = false;
                                            if (axis == AxisOrder.Y)
                                            {
                                                if (dir.Y != 0f)
                                                {
                                                    dir.Y += depth.Y;
                                                    intermediatePosition.Y += depth.Y;
                                                    impactedSomething = true;
                                                    Vector2 depthOnAdjacentTile = lookupPos;
                                                    depthOnAdjacentTile.Y += depth.Y;
                                                    int depthOnAdjacentTileX = ((int)depthOnAdjacentTile.X / collisionLayer.TileScale).Clamp(0, collisionLayer.Width - 1);
                                                    int adjacentTileY = (int)((depthOnAdjacentTile.Y - intermediatePosition.Z) / collisionLayer.TileScale).Clamp(0f, collisionLayer.Height - 1);
                                                    if (Math.Abs(depth.Y) < collisionLayer.TileScale)
                                                    {
                                                        if (depthOnAdjacentTileX != currentX || adjacentTileY != currentY)
                                                        {
                                                            Vector2 adjustedDepthOnAdjacentTile = playfield.ConvertPosToHeightMapTile(depthOnAdjacentTile);
                                                            Rectangle adjacentTileBounds = collisionLayer.GetTileBounds((int)adjustedDepthOnAdjacentTile.X, (int)adjustedDepthOnAdjacentTile.Y);
                                                            Tile adjacentTile = collisionLayer.TileMap[adjacentTileY][depthOnAdjacentTileX];
                                                            // So nothing pass below diagonals
                                                            if ((adjacentTile.Mask & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) != 0)
                                                            {
                                                                Vector2 depthToTestAgainstDiag = adjacentTile.GetIntersectionDepth(depthOnAdjacentTile, collisionRect, dir.ToVector2(), adjacentTileBounds, heightBelow);

                                                                // Revert the altitude if the depth is non null to force a non altitude variation
                                                                if (depthToTestAgainstDiag.Length() != 0)
                                                                {
                                                                    float oldTempPosition = Helper.SyrirenMath.GetItem(IntermediatePosition, (int)axis);
                                                                    intermediatePosition = intermediatePosition.WithItem((int)axis, oldTempPosition);
                                                                    dir.Y += depth.Y;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Physical limits
                                                if (Math.Abs(depth.Y) > Math.Abs(PlayfieldCollision.Y) && impactedSomething)
                                                {
                                                    _playfieldCollisionType |= tileMask;
                                                    _playfieldCollision.Y += depth.Y;
                                                }
                                            }
                                            else if (axis == AxisOrder.X)
                                            {
                                                if (dir.X != 0f)
                                                {
                                                    dir.X += depth.X;
                                                    intermediatePosition.X += depth.X;
                                                    impactedSomething = true;
                                                    Vector2 depthOnAdjacentTile = lookupPos;
                                                    depthOnAdjacentTile.X += depth.X;
                                                    int depthOnAdjacentTileX = ((int)depthOnAdjacentTile.X / collisionLayer.TileScale).Clamp(0, collisionLayer.Width - 1);
                                                    int adjacentTileY = (int)((depthOnAdjacentTile.Y - intermediatePosition.Z) / collisionLayer.TileScale).Clamp(0f, collisionLayer.Height - 1);
                                                    if (Math.Abs(depth.X) < collisionLayer.TileScale)
                                                    {
                                                        if (depthOnAdjacentTileX != currentX || adjacentTileY != currentY)
                                                        {
                                                            Vector2 adjustedDepthOnAdjacentTile = playfield.ConvertPosToHeightMapTile(depthOnAdjacentTile);
                                                            Rectangle adjacentTileBounds = collisionLayer.GetTileBounds((int)adjustedDepthOnAdjacentTile.X, (int)adjustedDepthOnAdjacentTile.Y);
                                                            Tile adjacentTile = collisionLayer.TileMap[adjacentTileY][depthOnAdjacentTileX];
                                                            if ((adjacentTile.Mask & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) != 0)
                                                            {
                                                                Vector2 depthToTestAgainstDiag = adjacentTile.GetIntersectionDepth(depthOnAdjacentTile, collisionRect, dir.ToVector2(), adjacentTileBounds, heightBelow);

                                                                if (depthToTestAgainstDiag.Length() != 0)
                                                                {
                                                                    float oldTempPosition = Helper.SyrirenMath.GetItem(IntermediatePosition, (int)axis);
                                                                    intermediatePosition = intermediatePosition.WithItem((int)axis, oldTempPosition);
                                                                    dir.X += depth.X;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                //Physical limits
                                                if (Math.Abs(depth.X) > Math.Abs(PlayfieldCollision.X) && impactedSomething)
                                                {
                                                    _playfieldCollisionType |= tileMask;
                                                    _playfieldCollision.X += depth.X;
                                                }
                                            }
                                            else if (depth.Z != 0)
                                            {
                                                // Z depth is recorded only while the body is below
                                                // the floor. A body that is moving on Z is snapped
                                                // onto the floor height.
                                                if (intermediatePosition.Z < heightOnFuturePosition)
                                                {
                                                    _playfieldCollision.Z = depth.Z;
                                                    _playfieldCollisionType |= tileMask;
                                                }
                                                if (dir.Z != 0)
                                                {
                                                    intermediatePosition.Z = heightOnFuturePosition;
                                                    impactedSomething = true;
                                                }
                                            }
                                            // An X or Y impact ends the sweep after this pass
                                            // finishes all its axes. A Z landing does not stop it.
                                            stop = stop || (impactedSomething && axis != AxisOrder.Z);
                                        }
                                    }
                                    //Pretend to be on the floor to apply speed modifier
                                    if (isOnGround && axis == AxisOrder.Z && intermediatePosition.Z == heightOnFuturePosition && Displacement.Speed.Z < 0f)
                                    {
                                        SpeedModifer modifier = currentTile.Modifier;
                                        if ((tileMask & PlayfieldFlag.MODIFY_SPEED) == PlayfieldFlag.MODIFY_SPEED && !Scene2d.Active.FreezeTileSpeedModifiers && (!modifier.Solid || isOnGround))
                                        {
                                            bool goingLeft = Displacement.Speed.X < 0f;
                                            bool goingUp = Displacement.Speed.Y < 0f;
                                            PlayfieldPassiveSpeed = new Vector3((goingLeft ? modifier.AddLeft : modifier.AddRight), (goingUp ? modifier.AddUp : modifier.AddDown), 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!hasCollided)
                    {
                        axis++;
                    }
                } 
                while (axis < AxisOrder.Count);
                currentFactor += factor;
            }
            collisionRect = CollisionRect;
            // The pit test uses the tile under the centre of the rectangle. Note that the X centre
            // is computed from the rectangle's Width.
            int playfieldXOrigin = (int)(collisionRect.X + collisionRect.Width / 2 + intermediatePosition.X) / collisionLayer.TileScale;
            int playfieldYOrigin = (int)(collisionRect.Y + collisionRect.Height / 2 + intermediatePosition.Y) / collisionLayer.TileScale;
            Vector2 originalPos = new Vector2(playfieldXOrigin * collisionLayer.TileScale + collisionLayer.TileScale / 2, playfieldYOrigin * collisionLayer.TileScale + collisionLayer.TileScale / 2);

            // Check if it's in a pit
            HeightmapInfo heightUnderObject = playfield.GetHeightAtPos(originalPos);
            int tileX = ((int)(originalPos.X + collisionLayer.TileScale / 2) / collisionLayer.TileScale).Clamp(0, collisionLayer.Width - 1);
            int tileY = (int)((originalPos.Y - Math.Max(intermediatePosition.Z, 0) + collisionLayer.TileScale / 2) / collisionLayer.TileScale).Clamp(0f, collisionLayer.Height - 1);
            tileX = tileX.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
            tileY = tileY.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);
            //Check if it's a pit and if we're comming from a previous pit tile (to avoid to pass through the pit border in priority...).
            //Consider it's touching a pit only if we're inside a pit completly since we are completly inside a pit when we're outside its borders
            if ((collisionLayer.TileMap[tileY][tileX].Mask & PlayfieldFlag.PIT) != 0 || 
                _wasInsidePit)
            {
                if ((int)intermediatePosition.Z < heightUnderObject.PitDetectionHeight)
                {
                    IsInsidePit = true;
                    Owner.OnInsidePit(heightUnderObject.PitDetectionHeight);
                }
            }

            //Additional world space physical levelbounds (not the visible ones: the "physical" ones)
            if (CollideWithBoundaryX && (CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
            {
                if (intermediatePosition.X + collisionRect.Left < 0f)
                {
                    _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float neededOffset = -intermediatePosition.X - collisionRect.Left;
                    _playfieldCollision.X = neededOffset;
                    intermediatePosition.X += neededOffset;
                }
                if (intermediatePosition.X + CollisionRect.Right > collisionLayer.Width * collisionLayer.TileScale)
                {
                    _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float neededOffset = -(intermediatePosition.X + CollisionRect.Right - collisionLayer.Width * collisionLayer.TileScale);
                    _playfieldCollision.X = neededOffset;
                    intermediatePosition.X += neededOffset;
                }
            }
            if (CollideWithBoundaryY && (CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
            {
                if (intermediatePosition.Y + collisionRect.Top < 0f)
                {
                    _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float neededOffset = -intermediatePosition.Y - collisionRect.Top;
                    _playfieldCollision.Y = neededOffset;
                    intermediatePosition.Y += neededOffset;
                }
                if (intermediatePosition.Y + CollisionRect.Bottom > collisionLayer.Height * collisionLayer.TileScale)
                {
                    _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float neededOffset = -(intermediatePosition.Y + CollisionRect.Bottom - collisionLayer.Height * collisionLayer.TileScale);
                    _playfieldCollision.Y = neededOffset;
                    intermediatePosition.Y += neededOffset;
                }
            }
            Position = new Vector3(intermediatePosition.X, intermediatePosition.Y, intermediatePosition.Z);
            IntermediatePosition = Position;
            if (Owner is IObjectWithBodyComponent withBodyComponent && withBodyComponent.BodyComponent == this)
            {
                Owner.Position = Position;
            }
        }

        /// <summary>
        /// Call this to handle hits with a tile layer.
        /// </summary>
        /// <param name="collisionLayer">The layer that owns the tile.</param>
        public virtual void DoPlayfieldCollision(TileLayer collisionLayer)
        {
            // 2D sweep on X and Y only; Z is kept. It uses the same sub-step splitting as the 3D
            // version.
            Vector2 intermediatePosition = new Vector2(IntermediatePosition.X, IntermediatePosition.Y);
            if (CollisionMask != 0)
            {
                Vector3 normDistance = Displacement.Position - IntermediatePosition;
                Rectangle collisionRect = CollisionRect;
                float normLen = normDistance.Length();
                float factor = 1f;
                if (normLen > collisionLayer.TileScale)
                {
                    factor = Math.Min(1f, (collisionLayer.TileScale - 1) / normLen);
                }
                float currentFactor = 0f;
                bool stop = false;
                bool fellThruOneway = false;
               
                while (normLen > 0f && !stop && currentFactor < 1f)
                {
                    bool doVerticalAxisCollision = false;
                    do
                    {
                        // Each sub-step moves and resolves X first, then Y.
                        if (doVerticalAxisCollision)
                        {
                            intermediatePosition.Y += normDistance.Y * Math.Min(factor, 1f - currentFactor);
                        }
                        else
                        {
                            intermediatePosition.X += normDistance.X * Math.Min(factor, 1f - currentFactor);
                        }
                        if ((doVerticalAxisCollision && normDistance.Y != 0f) || (!doVerticalAxisCollision && normDistance.X != 0f))
                        {
                            float height = Math.Max(collisionRect.Top, collisionRect.Bottom);
                            int firstX = (int)((collisionRect.X + intermediatePosition.X) / collisionLayer.TileScale);
                            int firstY = (int)((height - Math.Abs(collisionRect.Height) + intermediatePosition.Y) / collisionLayer.TileScale);
                            int lastX = (int)Math.Ceiling((collisionRect.Right + intermediatePosition.X) / collisionLayer.TileScale) - 1;
                            int lastY = (int)Math.Ceiling((height + intermediatePosition.Y) / collisionLayer.TileScale) - 1;
                            firstX = firstX.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                            firstY = firstY.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);
                            lastX = lastX.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                            lastY = lastY.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);
                            for (int i = firstY; i <= lastY; i++)
                            {
                                for (int j = firstX; j <= lastX; j++)
                                {
                                    collisionRect = CollisionRect;
                                    Tile tile = collisionLayer.TileMap[i][j];
                                    if (tile.CollidableWithTile(CollideWithTiles))
                                    {
                                        PlayfieldFlag tileMask = tile.Mask;
                                        // Quicksand tiles never block in this mode.
                                        if ((tileMask & PlayfieldFlag.QUICKSAND) != PlayfieldFlag.QUICKSAND)
                                        {
                                            Rectangle tileBounds = collisionLayer.GetTileBounds(j, i);
                                            // Border tiles are extended 512 pixels outward, so a
                                            // body cannot slip past the layer edge between checks.
                                            if (ExtendTileBoundaryX)
                                            {
                                                if (j <= 0)
                                                {
                                                    tileBounds.X -= EXTENDED_TILE_BOUND;
                                                    tileBounds.Width += EXTENDED_TILE_BOUND;
                                                }
                                                else if (j >= collisionLayer.Width - 1)
                                                {
                                                    tileBounds.Width += EXTENDED_TILE_BOUND;
                                                }
                                            }
                                            if (ExtendTileBoundaryY)
                                            {
                                                if (i <= 0)
                                                {
                                                    tileBounds.Y -= EXTENDED_TILE_BOUND;
                                                    tileBounds.Height += EXTENDED_TILE_BOUND;
                                                }
                                                else if (i >= collisionLayer.Height - 1)
                                                {
                                                    tileBounds.Height += EXTENDED_TILE_BOUND;
                                                }
                                            }
                                            // True when the body's bottom at the start of the tick
                                            // was at or above the tile top, which is the only case
                                            // where a one-way tile holds it.
                                            bool fellFromAbove = Math.Floor(IntermediatePosition.Y) + CollisionRect.Bottom <= tileBounds.Top;
                                            if ((tileMask & PlayfieldFlag.FALLTHRU) == PlayfieldFlag.FALLTHRU)
                                            {
                                                // One-way tiles are ignored on the X pass, while
                                                // falling through, or when moving up (or not from
                                                // above) with CanGoUpThroughFallThrough set.
                                                if (fellThruOneway || FallThru || FellThru ||
                                                    !doVerticalAxisCollision || ((normDistance.Y < 0f || !fellFromAbove) && CanGoUpThroughFallThrough))
                                                {
                                                    if (i != lastY)
                                                    {
                                                        continue;
                                                    }
                                                    // Only the bottom row of the scan records the
                                                    // fall-through, so FellThru is set after the sweep.
                                                    fellThruOneway = FallThru || FellThru;
                                                    continue;
                                                }
                                            }
                                            Vector2 depth = intermediatePosition.GetMinimumIntersectionDepth(collisionRect, Vector2.Zero, tileBounds);
                                            if (depth != Vector2.Zero)
                                            {
                                                bool anythingImpacted = false;
                                                SpeedModifer modifier = tile.Modifier;
                                                Vector3 colSpeed = Displacement.Speed;
                                                // A depth that points the same way as the motion
                                                // would push the body forward through the tile; it
                                                // is flipped to the opposite side. Example: tile
                                                // width 16, depth +4 while moving right becomes -12.
                                                if (depth.X != 0f && Math.Sign(normDistance.X) == Math.Sign(depth.X))
                                                {
                                                    depth.X = (tileBounds.Width - Math.Abs(depth.X)) * -Math.Sign(depth.X);
                                                }
                                                if (depth.Y != 0f && Math.Sign(normDistance.Y) == Math.Sign(depth.Y))
                                                {
                                                    depth.Y = (tileBounds.Height - Math.Abs(depth.Y)) * -Math.Sign(depth.Y);
                                                }
                                                // Speed-modifier tiles act only on the Y pass and
                                                // only on the bottom row. Solid modifier tiles act
                                                // only when landed on from above.
                                                if (doVerticalAxisCollision && (tileMask & PlayfieldFlag.MODIFY_SPEED) == PlayfieldFlag.MODIFY_SPEED && !Scene2d.Active.FreezeTileSpeedModifiers && i == lastY && (!modifier.Solid || fellFromAbove))
                                                {
                                                    bool goingLeft = Displacement.Speed.X < 0f;
                                                    bool goingUp = Displacement.Speed.Y < 0f;
                                                    float multUp = (goingUp ? modifier.MultUp : modifier.MultDown);
                                                    colSpeed.X = colSpeed.X * (goingLeft ? modifier.MultLeft : modifier.MultRight);
                                                    colSpeed.Y = colSpeed.Y * multUp;
                                                    PlayfieldPassiveSpeed = new Vector3((goingLeft ? modifier.AddLeft : modifier.AddRight), (goingUp ? modifier.AddUp : modifier.AddDown), 0);
                                                    // A negative vertical multiplier bounces the body.
                                                    // Speeds below half of the max Y speed are zeroed
                                                    // instead.
                                                    if (multUp < 0f)
                                                    {
                                                        if (Math.Abs(colSpeed.Y) < Math.Abs(Displacement.MaxSpeed.Y * 0.5f))
                                                        {
                                                            colSpeed.Y = 0f;
                                                        }
                                                        else
                                                        {
                                                            intermediatePosition.Y = (intermediatePosition.Y + collisionRect.Y + depth.Y) - CollisionRect.Y;
                                                            anythingImpacted = true;
                                                        }
                                                    }
                                                    anythingImpacted = true;
                                                }
                                                if (doVerticalAxisCollision)
                                                {
                                                    if (normDistance.Y != 0f)
                                                    {
                                                        intermediatePosition.Y = (intermediatePosition.Y + collisionRect.Y + depth.Y) - CollisionRect.Y;
                                                        anythingImpacted = true;
                                                    }
                                                    // A negative depth always overwrites the recorded Y
                                                    // collision.
                                                    if ((Math.Abs(depth.Y) > Math.Abs(PlayfieldCollision.Y) || Math.Sign(depth.Y) < 0) && anythingImpacted)
                                                    {
                                                        _playfieldCollisionType |= tileMask;
                                                        _playfieldCollision.Y = depth.Y;
                                                    }
                                                }
                                                else
                                                {
                                                    // Non-solid speed-modifier tiles do not block
                                                    // horizontal movement.
                                                    if ((tileMask & PlayfieldFlag.MODIFY_SPEED) != PlayfieldFlag.MODIFY_SPEED || Scene2d.Active.FreezeTileSpeedModifiers || modifier.Solid)
                                                    {
                                                        if (normDistance.X != 0f)
                                                        {
                                                            intermediatePosition.X = (intermediatePosition.X + collisionRect.X + depth.X) - CollisionRect.X;
                                                            anythingImpacted = true;
                                                        }
                                                    }
                                                    if (Math.Abs(depth.X) > Math.Abs(PlayfieldCollision.X) && anythingImpacted)
                                                    {
                                                        _playfieldCollisionType |= tileMask;
                                                        _playfieldCollision.X = depth.X;
                                                    }
                                                }
                                                stop = stop || anythingImpacted;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        doVerticalAxisCollision = !doVerticalAxisCollision;
                    } while (doVerticalAxisCollision);
                    currentFactor += factor;
                }
                // FellThru is set when falling through was requested, already happened, or a
                // one-way tile was crossed on this tick.
                if ((FallThru || FellThru) || fellThruOneway)
                {
                    FellThru = true;
                }
                if (CollideWithBoundaryX && (CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
                {
                    if (intermediatePosition.X + collisionRect.Left < 0f)
                    {
                        _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                        float neededOffset = -intermediatePosition.X - collisionRect.Left;
                        _playfieldCollision.X = neededOffset;
                        intermediatePosition.X += neededOffset;
                    }
                    if (intermediatePosition.X + CollisionRect.Right > collisionLayer.Width * collisionLayer.TileScale)
                    {
                        _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                        float neededOffset = -(intermediatePosition.X + CollisionRect.Right - collisionLayer.Width * collisionLayer.TileScale);
                        _playfieldCollision.X = neededOffset;
                        intermediatePosition.X += neededOffset;
                    }
                }
                if (CollideWithBoundaryY && (CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
                {
                    if (intermediatePosition.Y + collisionRect.Top < 0f)
                    {
                        _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                        float neededOffset = -intermediatePosition.Y - collisionRect.Top;
                        _playfieldCollision.Y = neededOffset;
                        intermediatePosition.Y += neededOffset;
                    }
                    if (intermediatePosition.Y + CollisionRect.Bottom > collisionLayer.Height * collisionLayer.TileScale)
                    {
                        _playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                        float neededOffset = -(intermediatePosition.Y + CollisionRect.Bottom - collisionLayer.Height * collisionLayer.TileScale);
                        _playfieldCollision.Y = neededOffset;
                        intermediatePosition.Y += neededOffset;
                    }
                }
            }
            Position = new Vector3(intermediatePosition.X, intermediatePosition.Y, Position.Z);
            IntermediatePosition = Position;
            var gameObjectWithBodyComponent = Owner as IObjectWithBodyComponent;
            if (gameObjectWithBodyComponent != null && gameObjectWithBodyComponent.BodyComponent == this)
            {
                Owner.Position = Position;
            }
        }
        /// <summary>
        /// Ray cast against this Rigid Body to see if the specified <see cref="RayCastInfo"/> hits it
        /// </summary>
        /// <param name="ray">RayCastInfo to check against</param>
        /// <param name="resultIntersection">Resulting position where the <see cref="RayCastInfo"/> intersects this Rigid Body</param>
        /// <returns>Whether the specified <see cref="RayCastInfo"/> hits this Rigid Body</returns>
        public bool RayCast(RayCastInfo ray, out Vector2 resultIntersection)
        {
            resultIntersection = Vector2.Zero;
            // One-way platform bodies are invisible to rays that ignore fall-through.
            if ((ray.CollisionMask & CollisionFlag.PLAYFIELD) != 0 && ray.IgnoreFallThru && (PlayfieldType & PlayfieldFlag.FALLTHRU) != 0)
            {
                return false;
            }
            if ((ray.CollisionMask & CollisionFlag.PLAYFIELD) != 0 && (CollisionType & CollisionFlag.PLAYFIELD) != 0 && (ray.IgnorePlayfieldBodies || (PlayfieldType & ray.TileMask) == 0))
            {
                return false;
            }
            return Helper.SyrirenMath.Raycast(GetCollisionAtWorldPos(), ray, out resultIntersection);
        }

        /// <summary>
        /// Get the collision box of the rigid body in world space.
        /// </summary>
        /// <returns>The collision box of the rigid body.</returns>
        public virtual Rectangle GetCollisionAtWorldPos()
        {
            Rectangle data = CollisionRect;
            // The position is truncated toward zero, so negative fractions round up.
            data.X += (int)Position.X;
            data.Y += (int)Position.Y;
            return data;
        }

        /// <summary>
        /// Render the debug view of this component.
        /// </summary>
        public virtual void RenderDebug()
        {
            Renderer renderer = Renderer.Singleton;
            Rectangle collision = GetCollisionAtWorldPos();
            // Debug collisions with negative Z values
            if (Scene2d.Active?.Is3D ?? false)
            {
                collision.Y -= (int)Position.Z;
            }
            renderer.DrawRectangle(collision, CollidingWithPlayfield ? Color.Red : Color.Gray, 0f, false);
        }

        /// <summary>
        /// Log the state of the rigid body to the logger (for crash debugging).
        /// </summary>
        public void LogDump()
        {
            _log.Info(string.Format("[RigidBody] Enabled={0} FloorHeight={1} IsInsidePit={2} PlayfieldCollision={3} CameraCollision={4} CollisionMask={5}" +
                " CollisionType={6} PlayfieldType={7} CollideWithTiles={8} LinkedChildren={9} CollideWithBoundaryX={10} CollideWithBoundaryY={11}",
                Enabled, FloorHeight, IsInsidePit, PlayfieldCollision, CameraCollision, CollisionMask, CollisionType, PlayfieldType, CollideWithTiles,
                LinkedChildren.Count, CollideWithBoundaryX, CollideWithBoundaryY));
            Displacement?.LogDump();
        }
        #endregion //Public Methods
        #region Variables
        private static Logger _log = LogManager.GetCurrentClassLogger();
        #endregion  //Variables
    }
}
