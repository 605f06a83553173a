/*
 * Wraps a set of particle systems, one per definition with a non-empty content path, as a single
 * scene object. Init or Reset loads the systems, and the object forwards its position, flip,
 * angle, speed, shader and finish settings to each one and ticks them together. Tick advances
 * every instance against the shared TimeLimit, which stops emitters once when it is crossed;
 * outside editor mode the object turns inactive when every system reports Finished. In the editor,
 * RenderEditor drives ticking from wall-clock time, and moving the object restarts systems that
 * have finished or run past the limit. Disposal and Uninit release every system, passing the pool
 * flag, and then empty the list.
 */
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Helper;
using CalteRia.Scene;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Graphics
{
    public class ParticleFX : GameObject2d, IAutoScrollObject
    {
        /// <summary>
        /// Pairs one particle system with the definition it came from and how long it has run, so
        /// the time limit can be applied to each system separately.
        /// </summary>
        internal class ParticleSystemInstance
        {
            public ParticleSystem ParticleSystem;
            /// <summary>
            /// Seconds accumulated by Tick, set back to zero by Reset and compared against the
            /// owner's TimeLimit.
            /// </summary>
            public float TimeAlive = 0;
            public ParticleFXSystemDefinition Definition;

            public void Init()
            {
                ParticleSystem.Init();
            }

            /// <summary>
            /// Passes the pool flag on to the system and then drops the reference, so this instance
            /// is not used again after this call.
            /// </summary>
            public void Uninit(bool pooled)
            {
                ParticleSystem.Uninit(pooled);
                ParticleSystem = null;
            }

            public void Reset()
            {
                ParticleSystem.Reset();
                TimeAlive = 0;
            }

            /// <summary>
            /// Emitters are stopped only on the tick where TimeAlive first reaches timeLimit. With
            /// a limit of 2 and steps of 0.5, the tick that moves from 1.5 to 2.0 stops them, and
            /// later ticks do not repeat the stop. A limit of zero or less turns this off. The
            /// system is ticked in every case, so particles already emitted keep moving.
            /// </summary>
            public void Tick(float deltaTime,float timeLimit)
            {
                float lastTimeAlive = TimeAlive;
                TimeAlive += deltaTime;

                if( timeLimit>0  && TimeAlive>=timeLimit)
                {
                    if(lastTimeAlive < timeLimit)
                    {
                        //  1回目だけ発生させる
                        ParticleSystem.StopEmitters();
                    }
                    
                }

                ParticleSystem.Tick(deltaTime);
            }
        }

        [GameObjectAttributes]
        [Category("Class")]
        [Description("")]
        public List<ParticleFXSystemDefinition> Definitions { get; set; } = new List<ParticleFXSystemDefinition>();


        [GameObjectAttributes]
        [Category("Class")]
        [Description("Should this particle start with auto-scrolling applied?")]
        public bool StartWithAutoScroll { get; set; } = true;



        float _lastEditorTick = 0;

        public bool CanAutoScroll { get; set; }
        public bool CanDespawnOutsideAutoScroll { get { return true; } }

        // No influence to spawning
        public bool ShouldSpawnFromAutoScrollEdge { get { return false; } }


        /// <summary>
        /// Yields the sub-layers of all contained systems lazily, in list order, one system after
        /// another.
        /// </summary>
        public override IEnumerable<Playfield.ISubLayer> SubLayers
        {
            get
            {
                foreach( var psi in _particleSystemInstances)
                {
                    foreach(var layer in psi.ParticleSystem.SubLayers)
                    {
                        yield return layer;
                    }
                }
            }
        }

        public override Microsoft.Xna.Framework.Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Only a real change is pushed down, which keeps each system's Position in step
                // with the object.
                if (base.Position != value)
                {

                    base.Position = value;

                    foreach (ParticleSystemInstance psi in _particleSystemInstances)
                    {
                        psi.ParticleSystem.Position = value;
                    }

                }


                // Before initialization the new value also becomes each system's starting point.
                if (!Initialized)
                {
                    foreach (ParticleSystemInstance psi in _particleSystemInstances)
                    {
                        psi.ParticleSystem.InitialPosition = value;
                    }
                }

                //  エディタモードの場合は、パーティクル排出時にパーティクル排出位置を合わせる
                if (ContextManager.Singleton.EditorMode)
                {
                    foreach (ParticleSystemInstance psi in _particleSystemInstances)
                    {
                        // A system restarts at the new position when it has finished or its
                        // TimeAlive has reached TimeLimit. With TimeLimit at zero, every TimeAlive
                        // of zero or more matches, so every system restarts on each move. Reset
                        // zeroes TimeAlive before the emitters start again.
                        if (psi.ParticleSystem.Finished ||
                            psi.TimeAlive >= TimeLimit)
                        {
                            psi.ParticleSystem.InitialPosition = value;
                            psi.Reset();
                            psi.ParticleSystem.StartEmitters();
                        }
                    }
                }

            }
        }


        /// <summary>
        /// The flag is set on the base first, and the stored value is then read back for the
        /// systems.
        /// </summary>
        public override bool HorizontalFlipped { get => base.HorizontalFlipped; set { 
                base.HorizontalFlipped = value;
                foreach(ParticleSystemInstance psi in _particleSystemInstances)
                {
                    psi.ParticleSystem.HorizontalFlipped = HorizontalFlipped;
                }
            } }

        //
        //  一定時間を過ぎると、エミッターのストップ
        //

        [GameObjectAttributes]
        [Category("Class")]
        [Description("Time limit for this FX project. If set to non-zero, then stop any looping emitters at this limit.")]
        public float TimeLimit
        {
            get; set;
        }


        /// <summary>
        /// Applied to systems that already exist; Reset later sets each system's angle offset back
        /// to default without changing this field.
        /// </summary>
        Types.AnglePair _angleOffset;
        public Types.AnglePair AngleOffsetRadians
        {
            get { return _angleOffset; }
            set
            {
                _angleOffset = value;

                foreach (ParticleSystemInstance psi in _particleSystemInstances)
                {
                    psi.ParticleSystem.AngleOffsetRadians = value;
                }
            }
        }


        /// <summary>
        /// Defaults to true; Reset copies the current value into every system.
        /// </summary>
        bool _shouldFinishWhenStopped = true;
        public bool ShouldFinishWhenStopped
        {
            get
            {
                return _shouldFinishWhenStopped;
            }
            set
            {
                _shouldFinishWhenStopped = value;

                foreach (ParticleSystemInstance psi in _particleSystemInstances)
                {
                    psi.ParticleSystem.ShouldFinishWhenStopped = value;
                }
            }
        }


        /// <summary>
        /// Filled from Definitions by Init or Reset, and emptied by Uninit and on disposal.
        /// </summary>
        List<ParticleSystemInstance> _particleSystemInstances = new List<ParticleSystemInstance>();

        Microsoft.Xna.Framework.Vector3 _passiveSpeed = Microsoft.Xna.Framework.Vector3.Zero;
        public Microsoft.Xna.Framework.Vector3 PassiveSpeed
        {
            get
            {
                return _passiveSpeed;
            }
            set
            {
                _passiveSpeed = value;

                //  子システムにも伝える
                foreach (ParticleSystemInstance psi in _particleSystemInstances)
                {
                    psi.ParticleSystem.PassiveSpeed = value;
                }
            }
        }

        public override bool Disposed
        {
            get
            {
                return base.Disposed;
            }
            set
            {
                // Systems are released only on the change from not disposed to disposed, so
                // setting true twice does not uninit twice.
                bool lastDisposed = Disposed;
                base.Disposed = value;

                if (Disposed && !lastDisposed)
                {
                    foreach (ParticleSystemInstance psi in _particleSystemInstances)
                    {
                        psi.Uninit(PoolObject);
                    }
                    _particleSystemInstances.Clear();
                }
            }
        }
        /// <summary>
        /// Has the same effect as setting PassiveSpeed: the speed is stored and copied to every
        /// system.
        /// </summary>
        public void ApplyAutoScrollMotion(Microsoft.Xna.Framework.Vector3 speed)
        {
            _passiveSpeed = speed;

            //  子システムにも伝える
            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.ParticleSystem.PassiveSpeed = _passiveSpeed;
            }
        }

        public float AutoScrollSpeedFactor
        {
            get
            {
                //  このインスタンスがスクロールモーションに召喚したオブジェクトはこの速度にする
                return EngineSettings.Singleton.AutoScrollParticleSpeedFactor;
            }
        }

        /// <summary>
        /// Definitions with a null or empty path are skipped. Each other definition loads a project
        /// through the content manager and receives the current forced shader index. Each system is
        /// initialised and reset as it is created, then initialised again through its instance
        /// wrapper.
        /// </summary>
        public override void Init()
        {
            base.Init();

            foreach (var psdef in Definitions)
            {
                if(!string.IsNullOrEmpty(psdef.Path))
                {
                    var psi = new ParticleSystemInstance()
                    {
                        ParticleSystem = new ParticleSystem()
                        {
                            Project = ContextManager.Singleton.LoadContent<ParticleSystemProject>(psdef.Path),
                            ForceShaderIndex = _forcedShaderIndex
                        }
                    };
                    psi.ParticleSystem.Init();
                    psi.ParticleSystem.Reset();

                    _particleSystemInstances.Add(psi);
                }
            }

            //  初期化
            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.Init();
            }
        }

        public override void Uninit()
        {
            base.Uninit();

            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.Uninit(PoolObject);
            }
            _particleSystemInstances.Clear();
        }

        public override string GetEditorTexture()
        {
            return @"Editor\Objects\FX";
        }

        /// <summary>
        /// CanAutoScroll is restored from StartWithAutoScroll on every reset. If the list is empty,
        /// as after Uninit or disposal, systems are rebuilt from Definitions. Each system is then
        /// placed at the current position with a default angle offset and the current finish
        /// setting, and its time is zeroed.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            CanAutoScroll = StartWithAutoScroll;

            if (_particleSystemInstances.Count == 0)
            {
                foreach (var psdef in Definitions)
                {
                    if (!string.IsNullOrEmpty(psdef.Path))
                    {
                        var psi = new ParticleSystemInstance()
                        {
                            ParticleSystem = new ParticleSystem()
                            {
                                Project = ContextManager.Singleton.LoadContent<ParticleSystemProject>(psdef.Path)
                            }
                        };
                        psi.ParticleSystem.Init();

                        _particleSystemInstances.Add(psi);
                    }
                }
            }



            foreach (ParticleSystemInstance psi in _particleSystemInstances)

            {
                psi.ParticleSystem.AngleOffsetRadians = default(Types.AnglePair);
                psi.ParticleSystem.InitialPosition = Position;
                psi.ParticleSystem.Position = Position;
                psi.ParticleSystem.ShouldFinishWhenStopped = ShouldFinishWhenStopped;
                psi.Reset();
            }
        }


        /// <summary>
        /// A zero delta leaves TimeAlive unchanged but still ticks each system and runs the
        /// all-finished check.
        /// </summary>
        public void ForceStart()
        {
            Tick(0);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Starts as true, so an object holding no systems at all counts as finished.
            bool everyFinished = true;
            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.Tick(deltaTime, TimeLimit);

                if (!psi.ParticleSystem.Finished)
                {
                    everyFinished = false;
                }
            }

            //  ゲームとしてすでにこいつは使っていないので、自動的にActiveをOffにすべき。
            //  すべてのパーティクルシステムが停止していたら再生停止とみなす
            if (everyFinished)
            {
                // In editor mode Active is left unchanged even when everything has finished.
                if (!ContextManager.Singleton.EditorMode)
                {
                    Active = false;
                }
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            float currentTime = DateHelper.GetRunningTime();
            // The delta is wall-clock time since the last editor render, capped at 0.05 seconds.
            // For example, a 2 second pause between renders advances the systems by only 0.05. The
            // first call measures from zero, so it is capped as well.
            float diff = Math.Min(currentTime - _lastEditorTick, 0.05f);

            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.Tick(diff, TimeLimit);
            }

            _lastEditorTick = currentTime;
        }


        //  すべてのパーティクルシステムに技術的なルールをそろえる
        int _forcedShaderIndex = -1;
        /// <summary>
        /// Stored so that systems created later by Init receive it, and applied at once to the
        /// systems that already exist.
        /// </summary>
        public void SetForcedShaderIndex(int shaderIndex)
        {
            _forcedShaderIndex = shaderIndex;
            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.ParticleSystem.ForceShaderIndex = _forcedShaderIndex;
            }
        }

        public void StartEmitters()
        {
            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.ParticleSystem.StartEmitters();
            }
        }

        public void StopEmitters()
        {
            foreach (ParticleSystemInstance psi in _particleSystemInstances)
            {
                psi.ParticleSystem.StopEmitters();
            }
        }

        /// <summary>
        /// Only pooled objects stop their emitters and turn inactive when focus is lost.
        /// </summary>
        public override void LoseFocus()
        {
            base.LoseFocus();
            if (PoolObject)
            {
                StopEmitters();
                Active = false;
            }
        }

        /// <summary>
        /// Sets the target on every particle instance currently held in every emitter pattern of
        /// every system.
        /// </summary>
        public void SetTargetWorldPosition(Microsoft.Xna.Framework.Vector3 targetPosition)
        {

            // 
            // すべてのパーティクルにTargetPositionを一律で適用する
            // 

            foreach(var instance in _particleSystemInstances)
            {
                foreach (var pattern in instance.ParticleSystem.EmitterPatterns)
                {
                    foreach (var p in pattern.ParticleInstances)
                    {
                        p.TargetWorldPosition = targetPosition;
                    }
                }
            }
        }
    }
}
