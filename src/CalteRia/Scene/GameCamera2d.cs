using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.FX;
using CalteRia.Helper;
using CalteRia.Scene.HUD;

namespace CalteRia.Scene
{
    /// <summary>
    /// A view of the scene: it draws into its own render target the area of Size / Zoom whose top
    /// left corner is its position, follows its targets (the players' actors), and shakes.
    /// </summary>
    [SyrirenSerializable]
    public class GameCamera2d : GameObject2d
    {
        public enum CameraStyle
        {
            Horizontal,
            Vertical,
            Free
        }

        /// <summary>How fast the camera catches up with its targets (part of the distance per second).</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public float FollowSpeed { get; set; } = 8f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool CameraCollisionsEnabled { get; set; } = true;

        [Browsable(false)]
        public CameraStyle CameraType { get; set; }

        [Browsable(false)]
        public float Zoom { get; set; } = 1f;

        /// <summary>The view on the screen (game pixels).</summary>
        [Browsable(false)]
        public Rectangle RenderView { get; private set; }

        [Browsable(false)]
        public Vector2 Size => new Vector2(RenderView.Width, RenderView.Height);

        [Browsable(false)]
        public RenderTarget2D RenderTarget { get; private set; }

        [Browsable(false)]
        public Viewport RenderViewport { get; private set; }

        [Browsable(false)]
        public Matrix RenderProjection { get; private set; }

        [Browsable(false)]
        public ColorFadeFX Fader { get; } = new ColorFadeFX();

        /// <summary>The HUD drawn over this view only; none by default.</summary>
        [Browsable(false)]
        public GameHUD HUD { get; set; }

        /// <summary>The player this view must keep in frame, if any.</summary>
        [Browsable(false)]
        public IPlayer MustFrameActor { get; set; }

        /// <summary>When set, the camera jumps to its targets instead of moving there, even while paused.</summary>
        [Browsable(false)]
        public bool ForceReset { get; set; } = true;

        [Browsable(false)]
        public bool DisableCameraShake { get; set; }

        private readonly List<GameObject2d> _targets = new List<GameObject2d>();
        private Vector2 _shake;
        private float _shakeDuration;
        private float _shakeTime;

        [Browsable(false)]
        public Vector2 CenterPos => Position2D + Size / Zoom / 2;

        [Browsable(false)]
        public bool IsShaking => _shakeTime > 0;

        [Browsable(false)]
        public Vector2 ShakeOffset => IsShaking ? new Vector2(
            (float)Math.Round(SyrirenMath.GetRandom(-_shake.X, _shake.X) * _shakeTime / _shakeDuration),
            (float)Math.Round(SyrirenMath.GetRandom(-_shake.Y, _shake.Y) * _shakeTime / _shakeDuration)) : Vector2.Zero;

        /// <summary>A camera of a scene is one of the views the scene draws.</summary>
        public override void Init()
        {
            base.Init();
            (Scene as Scene2d)?.AddCamera(this);
        }

        public override void Uninit()
        {
            (Scene as Scene2d)?.RemoveCamera(this);
            base.Uninit();
        }

        /// <summary>Places the view on the screen and makes its render target.</summary>
        public void SetRenderView(int x, int y, int width, int height)
        {
            RenderView = new Rectangle(x, y, width, height);
            if (RenderTarget == null || RenderTarget.Width != width || RenderTarget.Height != height)
            {
                RenderTarget?.Dispose();
                RenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, Math.Max(1, width), Math.Max(1, height), false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            }
            RenderViewport = new Viewport(0, 0, Math.Max(1, width), Math.Max(1, height));
            RenderProjection = Matrix.CreateOrthographicOffCenter(0, Math.Max(1, width), Math.Max(1, height), 0, 0, 1);
        }

        /// <summary>The part of the scene the view shows.</summary>
        public Rectangle GetScreenZone()
        {
            Vector2 size = Size / (Zoom <= 0 ? 1 : Zoom);
            return new Rectangle((int)Position2D.X, (int)Position2D.Y, (int)size.X, (int)size.Y);
        }

        /// <summary>The area the camera's bounds keep bodies in.</summary>
        public Rectangle GetCollisionBounds()
        {
            return GetScreenZone();
        }

        public void AddTarget(GameObject2d target)
        {
            if (!_targets.Contains(target))
                _targets.Add(target);
        }

        public void RemoveTarget(GameObject2d target)
        {
            _targets.Remove(target);
        }

        /// <summary>Moves toward the middle of the targets; the players' actors are the targets when none was given.</summary>
        public void UpdatePosition(float deltaTime)
        {
            if (Scene2d.Active != null)
            {
                foreach (var players in Scene2d.Active.Players.Values)
                {
                    foreach (IPlayer player in players)
                    {
                        if (player is GameObject2d actor && !actor.Disposed)
                            AddTarget(actor);
                    }
                }
            }
            _targets.RemoveAll(t => t.Disposed);
            if (_targets.Count > 0)
            {
                Vector2 center = Vector2.Zero;
                foreach (GameObject2d target in _targets)
                    center += target.Position2D;
                center /= _targets.Count;
                Vector2 wanted = center - Size / (Zoom <= 0 ? 1 : Zoom) / 2;
                if (CameraType == CameraStyle.Horizontal)
                    wanted.Y = Position2D.Y;
                else if (CameraType == CameraStyle.Vertical)
                    wanted.X = Position2D.X;
                Position2D = ForceReset ? wanted : Vector2.Lerp(Position2D, wanted, MathHelper.Clamp(FollowSpeed * deltaTime, 0, 1));
                ForceReset = false;
            }
            if (_shakeTime > 0)
                _shakeTime = Math.Max(0, _shakeTime - deltaTime);
            Fader.Tick(deltaTime);
        }

        public void ApplyCameraShake(Vector2 initialShake, float duration)
        {
            if (DisableCameraShake || duration <= 0)
                return;
            _shake = initialShake;
            _shakeDuration = duration;
            _shakeTime = duration;
        }

        public void ClearCameraShake()
        {
            _shakeTime = 0;
        }

        /// <summary>Starts drawing the view for that player (the HUD shows that player's data).</summary>
        public void StartRender(int playerIndex)
        {
            RenderPlayerIndex = playerIndex;
        }

        [Browsable(false)]
        public int RenderPlayerIndex { get; private set; }

        /// <summary>The HUD drawn into the scene's view, under the overlays.</summary>
        public void RenderHUDWrapped()
        {
            HUD?.RenderUnderGame();
        }

        public void RenderHUD()
        {
            HUD?.Render();
        }

        /// <summary>The camera's fade, over its whole view.</summary>
        public void RenderWipeTransition()
        {
            Fader.Render(Vector2.Zero, Size);
        }
    }
}
