namespace CalteRia.Graphics.Animations
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using CalteRia.GameObject;
    using CalteRia.Helper;
    using CalteRia.Input;
    using CalteRia.Scene;
    using CalteRia.Utilities;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public abstract class AnimationMessageSystem
    {
        #region Static

        private const string SPAWN_FX_DEFAULT_ANCHOR_NAME = "FX";

        protected static AnimationMessageSystem _singleton;
        public static AnimationMessageSystem Singleton => _singleton;
        #endregion // Static

        #region Event Handling - Overridable

        #region Message Data Parsing/Caching
        /// <summary>
        /// Pairs each engine message type with a factory; Init copies these into
        /// _messageDataConstructors so subclasses can add or replace entries.
        /// </summary>
        private readonly (CustomMessageTypes Type, Func<AnimationCustomMessageData> Constructor)[] ENGINE_CUSTOM_MESSAGE_DATA_TYPES =
        {
            // Defines the base AnimationCustomMessageData types which we will be supporting across all games
            (CustomMessageTypes.Spawn, () => new SpawnAnimationMessageData()),
            (CustomMessageTypes.CombatReaction, () => new CombatReactionAnimationMessageData()),
            (CustomMessageTypes.ThrowReaction, () => new ThrowReactionAnimationMessageData()),
            (CustomMessageTypes.ShakeObject, () => new ShakeObjectAnimationMessageData()),
            (CustomMessageTypes.ActivateSpawner, () => new ActivateSpawnerAnimationMessageData()),
            (CustomMessageTypes.CameraShake, () => new CameraShakeAnimationMessageData()),
            (CustomMessageTypes.PlayfieldFlash, () => new PlayfieldFlashAnimationMessageData()),
            (CustomMessageTypes.ActivateTriggerHandle, () => new ActivateTriggerHandleAnimationMessageData()),
        };

        /// <summary>
        /// Lookup for constructors
        /// </summary>
        protected Dictionary<CustomMessageTypes, Func<AnimationCustomMessageData>> _messageDataConstructors = new Dictionary<CustomMessageTypes, Func<AnimationCustomMessageData>>();
        
        /// <summary>
        /// Lookup for known messages, which we can optimize by only parsing the data once
        /// </summary>
        protected Dictionary<(CustomMessageTypes Type, string Value), AnimationCustomMessageData> _messageDataCache = new Dictionary<(CustomMessageTypes Type, string Value), AnimationCustomMessageData>();
        #endregion // Message Data Parsing/Caching
        #endregion // Event Handling - Overridable

        #region Methods

        /// <summary>
        /// Returns null when the type has no registered constructor or the parsed data is not a T.
        /// </summary>
        public T GetCustomMessageData<T>(CustomMessageTypes type, string value) where T : AnimationCustomMessageData
        {
            var baseData = GetCustomMessageData(type, value);
            return baseData is T cast ? cast : null;
        }
        public AnimationCustomMessageData GetCustomMessageData(CustomMessageTypes type, string value)
        {
            AnimationCustomMessageData data;

            // Lookup usage data for this message. The cache helps us track all messages which are known to be used at
            // least once, so we can optimize the lookup.
            bool found;
            // The cache is read and written under its own lock; parsing happens outside the lock,
            // so two threads may both parse the same message and the last write wins.
            lock (_messageDataCache)
                found = _messageDataCache.TryGetValue((type, value), out data);
            
            if (!found)
            {
                // Add usage data for this message. Should only be called once per message.
                if(!_messageDataConstructors.TryGetValue(type, out var constructor))
                    return null;
                    
                // Once constructed, we feed in the unique data value to it.
                data = constructor();
                // Message values are colon-separated fields handed to the data's Parse.
                data.Parse(value.Split(':'));
                    
                // Correctly add to cache.
                lock (_messageDataCache)
                    _messageDataCache[(type, value)] = data;
            }
            
            return data;
        }

        /// <summary>
        /// Must run before GetCustomMessageData, or every lookup returns null because no
        /// constructors are registered.
        /// </summary>
        public virtual void Init()
        {
            // Setup up all the custom message data to be supported...
            foreach (var entry in ENGINE_CUSTOM_MESSAGE_DATA_TYPES)
            {
                var type = entry.Type;
                var ctor = entry.Constructor;
                _messageDataConstructors[type] = ctor;
            }
        }

        /// <summary>
        /// Should be called when reloading game content.
        /// </summary>
        public void ClearCache()
        {
            // Clearing forces every message string to be parsed again, so edited content is picked
            // up.
            lock (_messageDataCache)
                _messageDataCache.Clear();
        }

        #region Event Handling - Overridable

        public virtual void HandleStringMessage(IAnimatedGameObject self, Animator2d animator, string messageName)
        {
        }

        public virtual void HandleCustomMessage(IAnimatedGameObject self, Animator2d animator, AnimationCustomMessage message)
        {
            var type = message.Type;
            
            // Handle Spawn custom message type
            if (type == CustomMessageTypes.Spawn)
            {
                var data = message.GetData<SpawnAnimationMessageData>();
                
                // Validation...
                if (data == null)
                    return;
                
                // Handle spawning a FX prefab on SELF object
                var gameObject = self.GameObject;
                // The spawn base position comes from the object; the anchor offset is added on top
                // of it.
                var animatorMessagePos = self.GetAnimatorSpawnMessagePosition(animator);
                
                var offset = Vector3.Zero;
                // USER LOGIC: We need to flip the anchor point not the facing direction because
                //             the sprite data is flipped as well and can make it appear that
                //             both the sprite and the anchor points are in the right positions.
                if (!string.IsNullOrEmpty(data.AnchorName) && animator.TryGetAnchorPointByName(data.AnchorName, out var anchorPoint))
                {
                    var anchorVec3 = SyrirenMath.To3D(anchorPoint);
                    // The anchor is mirrored by the animator's own flip, because the sprite art is
                    // already flipped and flipping by facing would double it.
                    offset = SyrirenMath.InvertFacing(anchorVec3, !animator.HorizontalFlipped);
                }
                else
                {
                    // USER LOGIC: When no FX anchor has been setup, we go with the implied FX so we have a consistent
                    //             default no matter if the game designer forgot to set their anchors on the art
                    if (animator.TryGetAnchorPointByName(SPAWN_FX_DEFAULT_ANCHOR_NAME, out anchorPoint))
                    {
                        var anchorVec3 = SyrirenMath.To3D(anchorPoint);
                        offset = SyrirenMath.InvertFacing(anchorVec3, !animator.HorizontalFlipped);
                    }
                }
                // The small Y offset is added whether or not an anchor was found.
                offset.Y += 0.1f; // Put it ON TOP of the object when drawing in the level
                
                // The fx object is dereferenced right after the assert, so the null check below
                // only guards code after that point.
                var fx = GameObjectPoolManager.Singleton.SpawnObject(data.Path, animatorMessagePos + offset, false);
                Assert.Throw(fx != null, "Failed to spawn object '{0}'.", data.Path);
                
                fx.Creator = self.GameObject;
                
                // If we have an object we can set some values on it
                if (fx != null)
                {
                    // First ever application of animation name after Animator on IAnimatedGameObject is defined...
                    if (!string.IsNullOrEmpty(data.AnimationName) && fx is IAnimatedGameObject anim)
                        anim.Animator.CurrentAnimationName = data.AnimationName;
                    
                    // Setup link
                    if (data.IsLinked)
                    {
                        // The link keeps the same offset used at spawn, so the effect stays at the
                        // anchor while following the object.
                        fx.LinkType = self.GetAnimatorSpawnMessageLinkType(animator);
                        fx.LinkAttachmentOffset = offset;
                        fx.Link = self.GameObject;
                    }
                    
                    // Setup flip
                    switch (data.FlipSetting)
                    {
                        // Unknown flip settings fall back to following the parent.
                        default:
                        case SpawnAnimationMessageData.FlipSettings.Parent:
                        {
                            fx.HorizontalFlipped = gameObject.HorizontalFlipped;
                            break;
                        }
                        case SpawnAnimationMessageData.FlipSettings.InvertParent:
                        {
                            fx.HorizontalFlipped = !gameObject.HorizontalFlipped;
                            break;
                        }
                        case SpawnAnimationMessageData.FlipSettings.Flip:
                        {
                            fx.HorizontalFlipped = true;
                            break;
                        }
                        case SpawnAnimationMessageData.FlipSettings.NoFlip:
                        {
                            fx.HorizontalFlipped = false;
                            break;
                        }
                    }
                    
                    if (self.GameObject != null)
                        self.GameObject.OnSpawnedObject(fx);
                }
            }
            // Handle CameraShake custom message type
            else if (type == CustomMessageTypes.CameraShake)
            {
                var data = message.GetData<CameraShakeAnimationMessageData>();

                // Validation...
                if (data == null)
                    return;
                
                var scene = Scene2d.Active;
                if (scene == null)
                    return;
                
                var offsetVec2 = new Vector2(data.OffsetX, data.OffsetY);
                
                // Apply camera shake to the main camera of the scene
                // Apply rumble to all controller as one...
                scene.ApplyGeneralCameraShake(offsetVec2, data.Duration, RumbleLevel.None, SyrirenInputType.Max, 0);
                // SyrirenInputType.Max with index 0 addresses all controllers together, as the
                // comment above states.
                if (data.RumbleLevel != RumbleLevel.None)
                    InputManagerBase.Singleton.SetRumble(SyrirenInputType.Max, 0, data.RumbleLevel, data.RumbleDuration);
            }
            // Handle PlayfieldFlash custom message type
            else if (type == CustomMessageTypes.PlayfieldFlash)
            {
                var data = message.GetData<PlayfieldFlashAnimationMessageData>();

                // Validation...
                if (data == null)
                    return;
                
                var scene = Scene2d.Active;
                if (scene == null)
                    return;
                
                // Layers other than Foreground and Background start no flash.
                if (data.Layer == PlayfieldFlashAnimationMessageData.PlayfieldFlashLayer.Foreground)
                    scene.ForegroundColorOverlay.StartFlash(data.StartColor, data.EndColor, data.BlendDuration, data.Alpha, data.TotalDuration);
                else if (data.Layer == PlayfieldFlashAnimationMessageData.PlayfieldFlashLayer.Background)
                    scene.BackgroundColorOverlay.StartFlash(data.StartColor, data.EndColor, data.BlendDuration, data.Alpha, data.TotalDuration);
            }
        }
        #endregion // Event Handling - Overridable

        #endregion // Methods
    }
}
