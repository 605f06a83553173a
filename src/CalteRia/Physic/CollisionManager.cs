/*
 * Runs the per-frame physics and hit-detection pass for the active scene: rigid-body movement and
 * resolution, playfield and camera collisions, attack-versus-vulnerability box hits, and ray and
 * rectangle queries. Objects and bodies are not tracked directly; callers queue them through
 * InvalidateGameObject or InvalidateRigidBody, and the next UpdateBodiesCache or UpdateAttackCache
 * call moves them into or out of the working caches under a shared lock. Tick advances and
 * resolves bodies in a fixed order of stages, and DoAttackBoxCollision separately matches attack
 * boxes against the victim caches. Init must run first because the per-flag body lists it builds
 * drive every bit loop.
 */
namespace CalteRia.Physic
{
    using Range = CalteRia.Types.Range;
using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using CalteRia.Context;
    using CalteRia.Data;
    using CalteRia.Graphics;
    using CalteRia.Damage;
    using CalteRia.GameObject;
    using CalteRia.Graphics.Playfield;
    using CalteRia.Helper;
    using CalteRia.Scene;
    using CalteRia.Types;
    using CalteRia.Utilities;
    using NLog;

    /// <summary>
    /// Owns every collision cache for one scene; the caches are rebuilt only from queued
    /// invalidations, so any change to a body or hit box stays invisible here until it is
    /// invalidated and then flushed.
    /// </summary>
    public class CollisionManager
    {
        /// <summary>
        /// Both debug colours are drawn at a quarter alpha so overlapping attack and vulnerability
        /// boxes stay readable.
        /// </summary>
        private static Color COLOR_ATTACK_BOX = ColorHelper.WithAlpha(Color.Red, 0.25f);
        private static Color COLOR_VULNERABILITY_BOX = ColorHelper.WithAlpha(Color.Blue, 0.25f);
        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sentinel box index, used both as the empty result of the hit-box raycast and as an entry
        /// to skip when applying attacks.
        /// </summary>
        public const int INVALID_HIT_BOX_INDEX = -1;

        /// <summary>
        /// Static, so setting it makes both invalidation entry points return early for every
        /// instance and no new bodies or objects get queued.
        /// </summary>
        public static bool DisableInvalidate { get; set; }

        /// <summary>
        /// Bodies that are ticked each frame. Bodies that link with collided objects are pushed to
        /// the front, so they move before ordinary bodies.
        /// </summary>
        private ListOfUnique<RigidBody> _activeRigidBodies = new ListOfUnique<RigidBody>();
        /// <summary>
        /// Bodies waiting to be added or removed; filled from any caller under _threadLock and
        /// drained by UpdateBodiesCache.
        /// </summary>
        private HashSet<RigidBody> _invalidatedRigidBodies = new HashSet<RigidBody>();

        /// <summary>
        /// Objects whose attack boxes are tested each DoAttackBoxCollision; objects whose owning
        /// body is disabled are left out.
        /// </summary>
        private ListOfUnique<GameObject2d> _attackerCache = new ListOfUnique<GameObject2d>();
        /// <summary>
        /// Defender cache holds every active object with at least one typed, non-empty
        /// vulnerability box; the enemy and friendly caches are subsets of it, picked by flag.
        /// </summary>
        private ListOfUnique<GameObject2d> _defenderCache = new ListOfUnique<GameObject2d>();
        private ListOfUnique<GameObject2d> _enemyCache = new ListOfUnique<GameObject2d>();
        private ListOfUnique<GameObject2d> _friendlyCache = new ListOfUnique<GameObject2d>();
        /// <summary>
        /// Objects queued by InvalidateGameObject and reclassified in UpdateAttackCache; guarded by
        /// _threadLock.
        /// </summary>
        private HashSet<GameObject2d> _invalidatedObjects = new HashSet<GameObject2d>();
        /// <summary>
        /// One reused scratch list of victim box indices that hit. It is cleared for each victim,
        /// so no allocation happens per test.
        /// </summary>
        private List<int> _victimVulnerabilityBoxCollisionsDetected = new List<int>(8);

        /// <summary>
        /// Bodies whose CollisionMask is not NONE; only these are moved and resolved in
        /// TestBodyCollisions.
        /// </summary>
        private ListOfUnique<RigidBody> _cacheNeedTest = new ListOfUnique<RigidBody>();

        /// <summary>
        /// Maps each single CollisionFlag to the bodies whose CollisionType has that bit; a body
        /// with several bits sits in several lists.
        /// </summary>
        private Dictionary<CollisionFlag, ListOfUnique<RigidBody>> _cacheCollisionType = new Dictionary<CollisionFlag, ListOfUnique<RigidBody>>();
        /// <summary>
        /// Only the invalidation sets and the code that drains them take this lock; the caches
        /// themselves are read and written without it.
        /// </summary>
        private object _threadLock = new object();

        /// <summary>
        /// Running totals for the debug average: milliseconds summed over DoAttackBoxCollision
        /// calls and the call count.
        /// </summary>
        private double totalCollisionTime = 0;
        private int _totalCollisionCount = 0;

        #region Debug Display Information
        private int BodyCollisionCount { get; set; }
        private int BodyCollisionTestsCount { get; set; }
        private int CollisionTestsCount { get; set; }
        private int CollisionCount { get; set; }
        private int CollisionUselessTest { get; set; }
        private double CollisionLastTime { get; set; }
        private double CollisionPeakTime { get; set; }
        /// <summary>
        /// Mean attack-pass time in milliseconds, counted since the last Reset; both totals are
        /// cleared there.
        /// </summary>
        private double CollisionAverageTime { get { return totalCollisionTime / (double)_totalCollisionCount; } }
        #endregion

        #region Cache Update
        /// <summary>
        /// Creates one empty body list per CollisionFlag enum value. The bit loops elsewhere
        /// iterate up to this dictionary's count, so they do nothing until Init has run.
        /// </summary>
        public void Init()
        {
            _cacheCollisionType.Clear();
            foreach (CollisionFlag col in Enum.GetValues(typeof(CollisionFlag)).OfType<CollisionFlag>())
            {
                _cacheCollisionType.Add(col, new ListOfUnique<RigidBody>());
            }
        }

        /// <summary>
        /// Empties the active and classification caches and the timing stats, keeping the flag
        /// dictionary's keys. _cacheNeedTest and the pending invalidation sets are not cleared
        /// here.
        /// </summary>
        public void Reset()
        {
            _activeRigidBodies.Clear();
            foreach (ListOfUnique<RigidBody> bodies in _cacheCollisionType.Values)
            {
                bodies.Clear();
            }
            _attackerCache.Clear();
            _defenderCache.Clear();
            _enemyCache.Clear();
            _friendlyCache.Clear();

            CollisionPeakTime = 0.0;
            totalCollisionTime = 0.0;
            _totalCollisionCount = 0;

            // Outside editor mode, pending invalidations are flushed at once and one body
            // collision pass runs, so bodies start resolved before the first Tick.
            if (!ContextManager.Singleton.EditorMode)
            {
                UpdateBodiesCache();
                TestBodyCollisions();
            }
        }

        /// <summary>
        /// Drops everything, including the flag dictionary itself, so Init must be called again
        /// before this manager is reused.
        /// </summary>
        public void Uninit()
        {
            _activeRigidBodies.Clear();
            _attackerCache.Clear();
            _defenderCache.Clear();
            _enemyCache.Clear();
            _friendlyCache.Clear();

            _cacheNeedTest.Clear();
            _cacheCollisionType.Clear();
            // The invalidation sets are cleared under the lock because other callers may still be
            // queuing into them.
            Monitor.Enter(_threadLock);
            _invalidatedObjects.Clear();
            _invalidatedRigidBodies.Clear();
            Monitor.Exit(_threadLock);
        }
        #endregion

        #region Update
        /// <summary>
        /// Fixed stage order: flush queued bodies, integrate bodies, clamp to camera, collide with
        /// tiles, move linked bodies, resolve body-versus-body, collide with tiles again, then
        /// fall-through and post-tick steps. Tiles are tested twice so that pushes from body
        /// resolution cannot leave a body inside the playfield.
        /// </summary>
        public void Tick(float deltaTime)
        {
            // Applies the pending body additions and removals first, so every loop below sees this
            // frame's membership.
            UpdateBodiesCache();

            //Update Bodies
            for (int b = 0; b < _activeRigidBodies.Count; b++)
            {
                _activeRigidBodies[b].Tick(deltaTime);
            }
            TestCameraCollisions();
            TestPlayfieldCollisions();

            //Update linked bodies
            for (int b = 0; b < _activeRigidBodies.Count; b++)
            {
                _activeRigidBodies[b].TickLinks(deltaTime);
            }
            // Runs after TickLinks so that carried bodies are resolved at their parent-adjusted
            // positions.
            TestBodyCollisions();
            TestPlayfieldCollisions();

            //Cleanup
            for (int b = 0; b < _activeRigidBodies.Count; b++)
            {
                _activeRigidBodies[b].TickFallThru(deltaTime);
            }

            // Bodies that ignore the playfield but ride a link parent still need their owner moved
            // to the body's position; this loop copies it only when the body is that owner's main
            // BodyComponent.
            for (int b = 0; b < _activeRigidBodies.Count; b++)
            {
                RigidBody body = _activeRigidBodies[b];
                IObjectWithBodyComponent objWithBody = body.Owner as IObjectWithBodyComponent;
                if (((body.CollisionMask & (CollisionFlag.PLAYFIELD)) == 0)
                    && body.Enabled
                    && body.LinkParent != null
                    && objWithBody != null
                    && objWithBody.BodyComponent == body)
                {
                    body.Owner.Position = body.Position;
                }
            }
            for (int b = 0; b < _activeRigidBodies.Count; b++)
            {
                _activeRigidBodies[b].PostTick(deltaTime);
            }
        }

        /// <summary>
        /// Skipped when there is no active scene or camera, or when camera collisions are off;
        /// otherwise each active body is clamped against the same camera bounds.
        /// </summary>
        private void TestCameraCollisions()
        {
            GameCamera2d cam = Scene2d.Active?.CurrentCamera;
            if (cam == null || !cam.CameraCollisionsEnabled)
            {
                return;
            }
            Rectangle camBounds = cam.GetCollisionBounds();

            for (int i = 0; i < _activeRigidBodies.Count; i++)
            {
                _activeRigidBodies[i].DoCameraCollision(camBounds);
            }
        }

        /// <summary>
        /// Returns without testing when there is no playfield, when a 3D playfield has no
        /// heightmap, or when the collision layer has zero size. Only bodies whose mask includes
        /// PLAYFIELD are tested, with the 3D variant chosen from the playfield.
        /// </summary>
        private void TestPlayfieldCollisions()
        {
            Playfield playfield = Scene2d.Active.Playfield;
            if (playfield == null) { return; }
            TileLayer collisionLayer = playfield.CollisionLayer;
            if (playfield.Is3D && playfield.Heightmap == null) return;
            if (collisionLayer.Size == Vector2.Zero) { return; }

            for (int b = 0; b < _activeRigidBodies.Count; b++)
            {
                RigidBody body = _activeRigidBodies[b];
                if ((body.CollisionMask & CollisionFlag.PLAYFIELD) == CollisionFlag.PLAYFIELD)
                {
                    if (Scene2d.Active.Playfield.Is3D)
                    {
                        body.DoPlayfieldCollision3D(playfield, collisionLayer);
                    }
                    else
                    {
                        body.DoPlayfieldCollision(collisionLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a position to a 256-pixel grid cell by an arithmetic shift, which floors: X 700
        /// gives cell 2, and X -10 gives cell -1.
        /// </summary>
        private Point ToQuadrant(Vector3 vect)
        {
            return new Point((int)vect.X >> 8, (int)vect.Y >> 8);
        }

        /// <summary>
        /// Resolves body against body one axis at a time: first Y from the previous position, then
        /// X, and Z is applied last with no test. The result is written both to the body and to its
        /// displacement, so later stages see the resolved position.
        /// </summary>
        private void TestBodyCollisions()
        {
            BodyCollisionTestsCount = 0;
            BodyCollisionCount = 0;

            // Bodies are taken in cache order, and each is fully resolved before the next, so
            // front-pushed linking bodies settle first.
            for (int index = 0; index < _cacheNeedTest.Count; index++)
            {
                RigidBody body = _cacheNeedTest[index];
                if (body == null) { continue; }
                CollisionFlag bodyCollisionMask = body.CollisionMask;
                if (!body.Enabled || bodyCollisionMask == CollisionFlag.NONE) { continue; }

                Rectangle bodyCollisionRect = body.CollisionRect;
                Vector3 bodyPosition = body.Position;
                Point bodyQuadrant = body.Quadrant;

                // The running position starts from last frame's position, and the displacement is
                // the whole frame's intended move; each pass adds only its own axis component.
                Vector3 runningPosition = body.PreviousPosition;
                Vector3 displacement = body.Displacement.Position - body.PreviousPosition;

                // Pass 0 is vertical and pass 1 is horizontal. Resolving Y first lets a body land
                // on a platform before any sideways push is considered.
                bool testVertical = true;
                for (int testStep = 0; testStep < 2; testStep++)
                {
                    if (testVertical) { runningPosition.Y += displacement.Y; } else { runningPosition.X += displacement.X; }

                    // Walks the bit positions below the number of cached flags. A bit in the
                    // body's mask selects the list of bodies whose type has that bit, and
                    // TryGetValue skips bits that are not keys.
                    for (int respA = 0; respA < _cacheCollisionType.Count; respA++)
                    {
                        CollisionFlag colA = (CollisionFlag)((int)bodyCollisionMask & (1 << respA));
                        ListOfUnique<RigidBody> lstA;
                        if (colA != CollisionFlag.NONE && _cacheCollisionType.TryGetValue(colA, out lstA))
                        {
                            for (int otherIndex = 0; otherIndex < lstA.Count; otherIndex++)
                            {
                                RigidBody other = lstA[otherIndex];
                                if (other == null) { continue; }
                                CollisionFlag otherCollisionType = other.CollisionType;
                                if (!other.Enabled || otherCollisionType == CollisionFlag.NONE || other == body) { continue; }

                                Rectangle otherCollisionRect = other.CollisionRect;
                                Vector3 otherPosition = other.Position;
                                Point otherQuadrant = other.Quadrant;

                                // Broad-phase reach in 256-pixel cells is the summed extents
                                // shifted down, plus one: widths 200 and 100 give (300 >> 8) + 1 =
                                // 2 cells on X.
                                int quadrantRed = ((bodyCollisionRect.Width + otherCollisionRect.Width) >> 8) + 1;
                                int quadrandBlue = ((bodyCollisionRect.Height + otherCollisionRect.Height) >> 8) + 1;

                                // Only pairs within that reach on both axes, and whose mask and
                                // type share a bit, get the exact overlap test below.
                                bool close = Math.Abs(bodyQuadrant.X - otherQuadrant.X) <= quadrantRed && Math.Abs(bodyQuadrant.Y - otherQuadrant.Y) <= quadrandBlue;

                                if (close && (bodyCollisionMask & otherCollisionType) != CollisionFlag.NONE)
                                {
                                    BodyCollisionTestsCount++;

                                    Vector2 intersectionDepth = SyrirenMath.GetMinimumIntersectionDepth(bodyPosition, bodyCollisionRect, otherPosition, otherCollisionRect);
                                    if (intersectionDepth != Vector2.Zero)
                                    {
                                        // An owner can veto resolution by returning false from
                                        // OnCollision; a body with no owner is always resolved.
                                        if (body.Owner == null || body.Owner.OnCollision(body, other))
                                        {
                                            // In the vertical pass, an overlap that is shallower
                                            // on X and deeper on Y than the vertical move is a
                                            // side contact and is left for the horizontal pass.
                                            // For example, depth X 2, Y 10 with a move of 3 is
                                            // skipped.
                                            if (testVertical && Math.Abs(intersectionDepth.X) < Math.Abs(intersectionDepth.Y) && Math.Abs(intersectionDepth.Y) > Math.Abs(displacement.Y))
                                            {
                                                continue;
                                            }

                                            // On a resolved push, the body's recorded correction
                                            // for that axis is added to the displacement and to
                                            // the test position, so later obstacles in the same
                                            // pass are checked against the corrected spot.
                                            if (SolveCollision(ref runningPosition, displacement, body, other, testVertical))
                                            {
                                                if (testVertical)
                                                {
                                                    displacement.Y += body.PlayfieldCollision.Y;
                                                    bodyPosition.Y += body.PlayfieldCollision.Y;
                                                }
                                                else
                                                {
                                                    displacement.X += body.PlayfieldCollision.X;
                                                    bodyPosition.X += body.PlayfieldCollision.X;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    testVertical = !testVertical;
                }
                // Z is carried through unchanged by collision; only X and Y are resolved here.
                runningPosition.Z += displacement.Z;
                body.Position = runningPosition;
                body.Displacement.Position = runningPosition;

                //Update owner
                IObjectWithBodyComponent objwithBody = body.Owner as IObjectWithBodyComponent;
                // The owner position is synced only when this body is the owner's main
                // BodyComponent; secondary bodies leave it alone.
                if (objwithBody != null && objwithBody.BodyComponent == body)
                {
                    body.Owner.Position = runningPosition;
                }
            }
        }

        /// <summary>
        /// Invalidates this game object, meaning its attack and vulnerability boxes, and body component will be recached in the collision manager.
        /// </summary>
        /// <param name="obj"></param>
        public void InvalidateGameObject(GameObject2d obj)
        {
            // Returns early when invalidation is globally disabled or the object opts out of
            // collision handling; otherwise the object is queued under the lock for the next
            // UpdateAttackCache.
            if (DisableInvalidate == true || !obj.CanBeTreatedByCollisionManager) { return; }

            if (obj != null)
            {
                Monitor.Enter(_threadLock);
                _invalidatedObjects.Add(obj);
                Monitor.Exit(_threadLock);
            }
        }

        /// <summary>
        /// Drains queued objects under the lock, queues each one's main body for UpdateBodiesCache,
        /// and re-sorts the object into or out of the defender, enemy, friendly and attacker caches
        /// from its current boxes.
        /// </summary>
        public void UpdateAttackCache()
        {
            Monitor.Enter(_threadLock);
            foreach (GameObject2d g in _invalidatedObjects)
            {
                if (g != null)
                {
                    bool objectConsideredDisabled = false;
                    RigidBody body = null;
                    // A disabled main body keeps the object out of the attacker cache, but it does
                    // not affect the vulnerability caches.
                    if (g is IObjectWithBodyComponent)
                    {
                        body = ((IObjectWithBodyComponent)g).BodyComponent;
                    }
                    if (body != null)
                    {
                        objectConsideredDisabled = !body.Enabled;
                        _invalidatedRigidBodies.Add(body);
                    }

                    //Vulnerability Boxes
                    CollisionFlag vulnerabilityFlags = CollisionFlag.NONE;
                    bool vulnBoxesEmpty = true;
                    // Box flags are read only when the object has authority, or when local players
                    // are authoritative and the object is not a player. Otherwise the flags stay
                    // NONE and the object is dropped from the caches below.
                    if ((g.HasAuthority || (EngineSettings.Singleton.LocalPlayersAuthoritative && g as IPlayer == null)) == true)
                    {
                        // Dynamic boxes are classified by their default type and always count as
                        // non-empty, because their per-box rectangles are not inspected here.
                        if (g.HasDynamicBoxes)
                        {
                            vulnerabilityFlags = g.GetVulnerabilityBoxDefaultType();
                            vulnBoxesEmpty = false;
                        }
                        else
                        {
                            // Flags are OR-ed over all boxes, and the set counts as empty only if
                            // every box is empty; with zero boxes it stays empty, so the object is
                            // removed.
                            for (int i = 0; i < g.GetVulnerabilityBoxCount(); i++)
                            {
                                vulnerabilityFlags |= g.GetVulnerabilityBoxType(i);
                                vulnBoxesEmpty = vulnBoxesEmpty && g.GetVulnerabilityBox(i, true).IsEmpty;
                            }
                        }
                    }
                    // An inactive object, one with no flags, or one with only empty boxes leaves
                    // all three victim caches.
                    if ((!g.Active || vulnerabilityFlags == CollisionFlag.NONE) || vulnBoxesEmpty)
                    {
                        _defenderCache.Remove(g);
                        _enemyCache.Remove(g);
                        _friendlyCache.Remove(g);
                    }
                    else
                    {
                        _defenderCache.Add(g);
                        // An object can land in both subsets: a box flagged PLAYER plus another
                        // flagged ENEMY adds it to the enemy and friendly caches.
                        if (vulnerabilityFlags.HasSome(CollisionFlag.ENEMY | CollisionFlag.BREAKABLE))
                        {
                            _enemyCache.Add(g);
                        }
                        if (vulnerabilityFlags.HasSome(CollisionFlag.PLAYER))
                        {
                            _friendlyCache.Add(g);
                        }
                    }

                    //Attack Boxes
                    CollisionFlag attackFlags = CollisionFlag.NONE;
                    bool attackBoxesEmpty = true;
                    if ((g.HasAuthority || (EngineSettings.Singleton.LocalPlayersAuthoritative && g as IPlayer == null)) == true)
                    {
                        if (g.HasDynamicBoxes)
                        {
                            attackFlags = g.GetAttackBoxDefaultType();
                            attackBoxesEmpty = false;
                        }
                        else
                        {
                            for (int i = 0; i < g.GetAttackBoxCount(); i++)
                            {
                                attackFlags |= g.GetAttackBoxType(i);
                                attackBoxesEmpty = attackBoxesEmpty && g.GetAttackBox(i, true).IsEmpty;
                            }
                        }
                    }
                    // Attack membership uses the same rules as vulnerability, plus the
                    // disabled-body check.
                    if (!g.Active || objectConsideredDisabled || attackFlags == CollisionFlag.NONE || attackBoxesEmpty)
                    {
                        _attackerCache.Remove(g);
                    }
                    else
                    {
                        _attackerCache.Add(g);
                    }
                }
            }
            //Cleanup
            _invalidatedObjects.Clear();
            Monitor.Exit(_threadLock);
        }

        /// <summary>
        /// Resets the per-pass debug counters, flushes queued objects, then tests every attack box
        /// of each attacker that the scene processes, and records the elapsed time for the debug
        /// stats.
        /// </summary>
        public void DoAttackBoxCollision(List<Graphics.Playfield.GameObjectData> goData)
        {
            CollisionTestsCount = 0;
            CollisionCount = 0;
            CollisionUselessTest = 0;
            CollisionLastTime = 0;

            // The call count is raised before timing starts, so CollisionAverageTime divides by
            // every pass, including ones that found no attackers.
            _totalCollisionCount++;
            Stopwatch sw = Stopwatch.StartNew();
            UpdateAttackCache();
            for (int j = 0; j < _attackerCache.Count; j++)
            {
                GameObject2d attacker = _attackerCache[j];
                if (Scene2d.Active.ShouldProcessGameObject(attacker))
                {
                    for (int i = 0, count = attacker.GetAttackBoxCount(); i < count; i++)
                    {
                        DoSingleAttackBoxCollision(attacker, i);
                    }
                }
            }

            sw.Stop();
            // Stopwatch milliseconds are whole numbers, so passes shorter than one millisecond add
            // zero to the total and peak.
            CollisionLastTime = sw.ElapsedMilliseconds;
            totalCollisionTime += CollisionLastTime;
            if (CollisionLastTime > CollisionPeakTime)
            {
                CollisionPeakTime = CollisionLastTime;
            }
        }
        /// <summary>
        /// Tests one attack box against one victim cache. Empty boxes and boxes with no damage info
        /// are skipped before any victim is visited.
        /// </summary>
        private void DoSingleAttackBoxCollision(GameObject2d attacker, int attackBoxIndex)
        {
            Rectangle attackBox = attacker.GetAttackBox(attackBoxIndex, true);
            if (attackBox.IsEmpty) { return; }
            DamageInfo dmg = attacker.GetAttackBoxDamageInfo(attackBoxIndex);
            if (dmg == null) { return; }

            ListOfUnique<GameObject2d> victimCache;

            CollisionFlag victimCacheType = attacker.GetAttackBoxType(attackBoxIndex);
            // The subset cache is chosen only on an exact flag match. An attack typed ENEMY alone
            // falls through to the full defender cache, where TestAttackBoxCollision then filters
            // by the shared bits.
            if (victimCacheType == (CollisionFlag.ENEMY | CollisionFlag.BREAKABLE))
            {
                victimCache = _enemyCache;
            }
            else if (victimCacheType == (CollisionFlag.PLAYER))
            {
                victimCache = _friendlyCache;
            }
            else
            {
                victimCache = _defenderCache;
            }

            // The broad phase compares 256-pixel cells: the attack box origin against the victim's
            // position, not the victim's boxes.
            Point attackerQuadrant = ToQuadrant(attackBox.Origin());

            // Reach is the box size in cells plus the attacker's AttackRange; a 300-pixel-wide box
            // with AttackRange.X 1 reaches (300 >> 8) + 1 = 2 cells.
            int quadrantRed = (attackBox.Width >> 8) + (int)attacker.AttackRange.X;
            int quadrandBlue = (attackBox.Height >> 8) + (int)attacker.AttackRange.Y;
            for (int j = 0; j < victimCache.Count; j++)
            {
                GameObject2d victim = victimCache[j];
                if (Scene2d.Active.ShouldProcessGameObject(victim) && !victim.SkipVulnerabilityCheck())
                {
                    Point victimQuadrant = ToQuadrant(victim.Position);
                    // A victim range of one adds nothing; each unit above one widens the allowed
                    // cell distance by one on that axis.
                    Vector2 vulnerabilityRange = victim.VulnerabilityRange - Vector2.One;

                    bool close = Math.Abs(attackerQuadrant.X - victimQuadrant.X) <= (quadrantRed + vulnerabilityRange.X) && Math.Abs(attackerQuadrant.Y - victimQuadrant.Y) <= (quadrandBlue + vulnerabilityRange.Y);

                    if (close)
                    {
                        int vulnerabilityCount = victim.GetVulnerabilityBoxCount();
                        // Hits are gathered over all of this victim's boxes first, so attacker and
                        // victim each get a single notification with the full index list.
                        _victimVulnerabilityBoxCollisionsDetected.Clear();

                        for (int k = 0; k < vulnerabilityCount; k++)
                        {
                            if (TestAttackBoxCollision(attacker, attackBoxIndex, attackBox, victimCacheType, dmg, victim, k))
                            {
                                _victimVulnerabilityBoxCollisionsDetected.Add(k);
                            }
                            CollisionTestsCount++;
                        }

                        // Attacker and victim process the hit list before any damage is applied.
                        // Dodging is decided once per victim and covers every listed box.
                        if (_victimVulnerabilityBoxCollisionsDetected.Count > 0)
                        {
                            attacker.ProcessAttackBoxCollisionsDetected(victim, _victimVulnerabilityBoxCollisionsDetected);
                            bool dodged;
                            victim.ProcessVulnerabilityBoxCollisionsDetected(dmg, _victimVulnerabilityBoxCollisionsDetected, out dodged);
                            // A dodge is applied for each listed entry, including
                            // INVALID_HIT_BOX_INDEX entries. Attacks skip those entries and
                            // re-read the box rectangle and type for each index.
                            foreach (int index in _victimVulnerabilityBoxCollisionsDetected)
                            {
                                if (dodged)
                                {
                                    ApplyDodgedBoxCollision(attacker, attackBoxIndex, dmg, victim, index);
                                }
                                else if (index != INVALID_HIT_BOX_INDEX)
                                {
                                    Rectangle vulnerabilityBox = victim.GetVulnerabilityBox(index, true);
                                    ApplyAttackBoxCollision(attacker, attackBoxIndex, attackBox, victimCacheType, dmg, victim, index, vulnerabilityBox, victim.GetVulnerabilityBoxType(index));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Narrow-phase test of one attack box against one vulnerability box. Self-hits, inactive
        /// objects, NONE types and empty boxes count as useless tests, while a plain flag mismatch
        /// returns false without being counted.
        /// </summary>
        private bool TestAttackBoxCollision(GameObject2d attacker, int attackBoxIndex, Rectangle attackBox, CollisionFlag attackBoxType, DamageInfo dmg, GameObject2d victim, int vulnerabilityBoxIndex)
        {
            if (attacker == victim) { CollisionUselessTest++; return false; }
            if (!attacker.Active || attackBoxType == CollisionFlag.NONE) { CollisionUselessTest++; return false; }
            CollisionFlag vulnerabilityBoxType = victim.GetVulnerabilityBoxType(vulnerabilityBoxIndex);
            if (!victim.Active || vulnerabilityBoxType == CollisionFlag.NONE) { CollisionUselessTest++; return false; }

            if ((vulnerabilityBoxType & attackBoxType) == 0)
            {
                return false;
            }

            Rectangle vulnerabilityBox = victim.GetVulnerabilityBox(vulnerabilityBoxIndex, true);
            if (vulnerabilityBox.IsEmpty) { CollisionUselessTest++; return false; }
            // In a 3D scene, the depth ranges and each object's Y position take part in the
            // overlap test; in 2D it is a plain rectangle intersection.
            if (Scene2d.Active.Is3D)
            {
                //Apply 3d offset.
                Range attackBoxDepth = attacker.Get3DAttackBoxDepth(attackBoxIndex);
                Range vulnerabilityBoxDepth = victim.Get3DVulnerabilityBoxDepth(vulnerabilityBoxIndex);
                if (SyrirenMath.IntersectHitboxes(attackBox, attacker.Position.Y, attackBoxDepth, vulnerabilityBox, victim.Position.Y, vulnerabilityBoxDepth))
                {
                    CollisionCount++;
                    return true;
                }
            }
            else
            {
                if (attackBox.Intersects(vulnerabilityBox))
                {
                    CollisionCount++;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The victim computes the outcome of the attack, and that result is then reported back to
        /// the attacker for the same box pair.
        /// </summary>
        private void ApplyAttackBoxCollision(GameObject2d attacker, int attackBoxIndex, Rectangle attackBox, CollisionFlag attackBoxType, DamageInfo dmg, GameObject2d victim, int vulnerabilityBoxIndex, Rectangle vulnerabilityBox, CollisionFlag vulnerabilityBoxType)
        {
            AttackResult result = victim.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
            attacker.OnAttackOutcome(result, attackBoxIndex, vulnerabilityBoxIndex);
        }

        /// <summary>
        /// Only the victim is told about a dodge; the attacker gets no outcome callback.
        /// </summary>
        private void ApplyDodgedBoxCollision(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, GameObject2d victim, int vulnerabilityBoxIndex)
        {
            victim.DodgeAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
        }

        /// <summary>
        /// Returns the first matching box in cache order, not the nearest one. testAttackers picks
        /// attack boxes from the attacker cache; otherwise it scans vulnerability boxes in the
        /// defender cache. Boxes whose type shares no bit with the ray mask are skipped.
        /// </summary>
        public bool RayCastHitBox(RayCastInfo ray, bool testAttackers, out Vector2 resultIntersection, out KeyValuePair<GameObject2d, int> intersectedObjectAndBox)
        {
            resultIntersection = Vector2.Zero;
            intersectedObjectAndBox = new KeyValuePair<GameObject2d, int>(null, INVALID_HIT_BOX_INDEX);

            ListOfUnique<GameObject2d> victimCache = testAttackers ? _attackerCache : _defenderCache;

            for (int j = 0; j < victimCache.Count; j++)
            {
                GameObject2d victim = victimCache[j];
                if (!Scene2d.Active.ShouldProcessGameObject(victim))
                {
                    continue;
                }

                if (testAttackers)
                {
                    int count = victim.GetAttackBoxCount();

                    for (int i = 0; i < count; i++)
                    {
                        if ((victim.GetAttackBoxType(i) & ray.CollisionMask) == 0) { continue; }
                        // The first box the ray hits ends the search, and its object and box index
                        // are returned alongside the intersection point.
                        if (SyrirenMath.Raycast(victim.GetAttackBox(i, true), ray, out resultIntersection))
                        {
                            intersectedObjectAndBox = new KeyValuePair<GameObject2d, int>(victim, i);
                            return true;
                        }
                    }
                }
                else
                {
                    int count = victim.GetVulnerabilityBoxCount();

                    for (int i = 0; i < count; i++)
                    {
                        if ((victim.GetVulnerabilityBoxType(i) & ray.CollisionMask) == 0) { continue; }
                        if (SyrirenMath.Raycast(victim.GetVulnerabilityBox(i, true), ray, out resultIntersection))
                        {
                            intersectedObjectAndBox = new KeyValuePair<GameObject2d, int>(victim, i);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same filtering as RayCastHitBox, but it collects every hit object and box pair into the
        /// cleared caller list and discards the intersection points.
        /// </summary>
        public bool RayCastHitBoxes(RayCastInfo ray, bool testAttackers, List<KeyValuePair<GameObject2d, int>> intersections)
        {
            intersections.Clear();
            ListOfUnique<GameObject2d> victimCache = testAttackers ? _attackerCache : _defenderCache;
            for (int j = 0; j < victimCache.Count; j++)
            {
                GameObject2d victim = victimCache[j];
                if (!Scene2d.Active.ShouldProcessGameObject(victim))
                {
                    continue;
                }
                if (testAttackers)
                {
                    int count = victim.GetAttackBoxCount();
                    for (int i = 0; i < count; i++)
                    {
                        if ((victim.GetAttackBoxType(i) & ray.CollisionMask) == 0) { continue; }
                        if (SyrirenMath.Raycast(victim.GetAttackBox(i, true), ray, out Vector2 resultIntersection))
                        {
                            intersections.Add(new KeyValuePair<GameObject2d, int>(victim, i));
                        }
                    }
                }
                else
                {
                    int count = victim.GetVulnerabilityBoxCount();

                    for (int i = 0; i < count; i++)
                    {
                        if ((victim.GetVulnerabilityBoxType(i) & ray.CollisionMask) == 0) { continue; }
                        if (SyrirenMath.Raycast(victim.GetVulnerabilityBox(i, true), ray, out Vector2 resultIntersection))
                        {
                            intersections.Add(new KeyValuePair<GameObject2d, int>(victim, i));
                        }
                    }
                }
            }
            return intersections.Count > 0;
        }

        /// <summary>
        /// Convenience overload that drops the hit body.
        /// </summary>
        public bool RayCast(RayCastInfo ray, out Vector2 intersection)
        {
            RigidBody b;
            return RayCast(ray, out intersection, out b);
        }

        /// <summary>
        /// Finds the nearest hit among the tile layer and all active bodies. resultBody is null
        /// when tiles win or nothing is hit.
        /// </summary>
        public bool RayCast(RayCastInfo ray, out Vector2 resultIntersection, out RigidBody resultBody)
        {
            resultBody = null;
            resultIntersection = Vector2.Zero;
            bool playfieldIntersection = false;
            bool rigidBodyIntersection = false;

            Vector2 intersectionPlayfield = Vector2.Zero;
            Vector2 intersectionRigidBody = Vector2.Zero;

            Scene2d scene = Scene2d.Active;
            // Tiles are tested only when the ray mask includes PLAYFIELD and the ray does not ask
            // to ignore tiles.
            if ((ray.CollisionMask & CollisionFlag.PLAYFIELD) != 0 && !ray.IgnorePlayfieldTiles)
            {
                playfieldIntersection = scene.Playfield.CollisionLayer.RayCast(ray, out intersectionPlayfield);
            }

            // Closeness is compared by squared distance from ray.Start, which avoids a square root
            // and keeps the same order.
            float smallestSquaredDist = 0;
            for (int index = 0; index < _activeRigidBodies.Count; index++)
            {
                RigidBody body = _activeRigidBodies[index];
                Vector2 tempIntersection = Vector2.Zero;
                if (!body.Enabled || (body.CollisionType & ray.CollisionMask) == 0 || ray.IgnoreBody == body) { continue; }
                if (scene != null && body.Owner != null && !scene.ShouldProcessGameObject(body.Owner)) { continue; }
                if (ray.BodyFilter != null && !ray.BodyFilter(ray, body))
                {
                    continue;
                }
                if (body.RayCast(ray, out tempIntersection))
                {
                    float nDist = (tempIntersection - ray.Start).LengthSquared();
                    // The first body hit always becomes the best; later ones replace it only when
                    // strictly closer.
                    if (!rigidBodyIntersection || nDist < smallestSquaredDist)
                    {
                        smallestSquaredDist = nDist;
                        intersectionRigidBody = tempIntersection;
                        rigidBodyIntersection = true;
                        resultBody = body;
                    }
                }
            }

            // When both tiles and a body are hit, tiles win only if strictly closer, so a tie
            // keeps the body.
            if (playfieldIntersection & rigidBodyIntersection)
            {
                if ((intersectionPlayfield - ray.Start).LengthSquared() < (intersectionRigidBody - ray.Start).LengthSquared())
                {
                    resultIntersection = intersectionPlayfield;
                    resultBody = null;
                }
                else
                {
                    resultIntersection = intersectionRigidBody;
                }
            }
            else if (playfieldIntersection)
            {
                resultIntersection = intersectionPlayfield;
            }
            else if (rigidBodyIntersection)
            {
                resultIntersection = intersectionRigidBody;
            }
            return playfieldIntersection | rigidBodyIntersection;
        }

        /// <summary>
        /// Overload that discards the push direction.
        /// </summary>
        public bool IsRectCollidingWithPlayfield(Rectangle rect, PlayfieldFlag collisionMask, bool ignoreFallThru, bool testWithObjects)
        {
            Vector2 v;
            return IsRectCollidingWithPlayfield(rect, collisionMask, ignoreFallThru, testWithObjects, out v);
        }

        /// <summary>
        /// Checks if a rectangle is colliding with all the tiles on this layer, based on the collision mask (a tile reacts to only a part of the CollisionFlag bits)
        /// </summary>
        /// <param name="rect">The rectangle to check. (In pixels)</param>
        /// <param name="collisionMask">The object's collision mask (used to check tiles)</param>
        /// <param name="ignoreFallThru">If we want to ignore falthru tiles (or not)</param>
        /// <returns>
        /// True if at least one tile is colliding with this rectangle. (Using the collisionMask)
        /// </returns>
        public bool IsRectCollidingWithPlayfield(Rectangle rect, PlayfieldFlag collisionMask, bool ignoreFallThru, bool testWithObjects, out Vector2 collisionDir)
        {
            // The result direction stays zero unless something overlaps; with no scene or
            // playfield the answer is false.
            collisionDir = Vector2.Zero;

            if (Scene2d.Active == null || Scene2d.Active.Playfield == null)
            {
                return false;
            }
            TileLayer collisionLayer = Scene2d.Active.Playfield.CollisionLayer;
            // Converts the rectangle to an inclusive tile range. Using the larger of top and
            // bottom with Abs(Height) also handles negative heights. With tile scale 16 and a
            // rectangle at (20,30) sized 40x20: X tiles 1..3 and Y tiles 1..3.
            int minX = Math.Max(0, (int)((float)rect.X / collisionLayer.TileScale));
            float maxY = Math.Max(rect.Top, rect.Bottom);
            int minY = Math.Max(0, (int)((maxY - Math.Abs(rect.Height)) / collisionLayer.TileScale));

            // The ceiling minus one keeps a right edge that sits exactly on a tile border out of
            // the next tile: a right edge of 64 gives tile 3. Both maxima are clamped to the
            // layer.
            int maxX = Math.Min(collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0, (int)Math.Ceiling((float)rect.Right / collisionLayer.TileScale) - 1);
            int maxY2 = Math.Min(collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0, (int)Math.Ceiling(maxY / collisionLayer.TileScale) - 1);

            for (int y = minY; y <= maxY2; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    Tile t = collisionLayer.TileMap[y][x];

                    // Tiles that react to the mask are still skipped when they are fall-through
                    // and ignoreFallThru is set, when they are quicksand, or when they are speed
                    // modifiers that are not solid.
                    if (t.CollidableWithTile(collisionMask))
                    {
                        PlayfieldFlag mask = t.Mask;
                        if (ignoreFallThru && (mask & PlayfieldFlag.FALLTHRU) == PlayfieldFlag.FALLTHRU)
                        {
                            continue;
                        }
                        if ((mask & PlayfieldFlag.QUICKSAND) == PlayfieldFlag.QUICKSAND)
                        {
                            continue;
                        }
                        if ((mask & PlayfieldFlag.MODIFY_SPEED) == PlayfieldFlag.MODIFY_SPEED && !t.Modifier.Solid)
                        {
                            continue;
                        }
                        Rectangle tileBounds = collisionLayer.GetTileBounds(x, y);
                        // Both positions are zero, so the rectangle and the tile bounds are
                        // compared as absolute world rectangles. The first overlapping tile
                        // returns its depth.
                        Vector2 tmpIntersectionDepth = SyrirenMath.GetMinimumIntersectionDepth(Vector2.Zero, rect, Vector2.Zero, tileBounds);
                        if (tmpIntersectionDepth != Vector2.Zero)
                        {
                            collisionDir = tmpIntersectionDepth;
                            return true;
                        }
                    }
                }
            }

            // Bodies in the PLAYFIELD list act as moving tiles. One matches when its PlayfieldType
            // shares a bit with the mask, and fall-through bodies are skipped when ignoreFallThru
            // is set.
            if (testWithObjects)
            {
                ListOfUnique<RigidBody> bodies;
                if (!_cacheCollisionType.TryGetValue(CollisionFlag.PLAYFIELD, out bodies)) { return false; }
                for (int index = 0; index < bodies.Count; index++)
                {
                    RigidBody body = bodies[index];
                    if (body == null || !body.Enabled) continue;
                    if (ignoreFallThru && (body.PlayfieldType & PlayfieldFlag.FALLTHRU) != 0) { continue; }
                    if ((body.PlayfieldType & collisionMask) != 0)
                    {
                        Rectangle bodyCollisionRect = body.CollisionRect;
                        Vector3 bodyPosition = body.Position;
                        // The rectangle sits at the zero origin while each body's rectangle is
                        // offset by its position.
                        Vector2 intersectionDepth = SyrirenMath.GetMinimumIntersectionDepth(Vector3.Zero, rect, bodyPosition, bodyCollisionRect);
                        if (intersectionDepth != Vector2.Zero)
                        {
                            collisionDir = intersectionDepth;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the owner of the first body overlapping the rectangle whose type has an included
        /// bit and no excluded bit, and that moved at least minimumDisplacement last frame. The
        /// owner can be null if that body has none.
        /// </summary>
        public GameObject2d FindContactingObject(Rectangle detectionRect, CollisionFlag includedCollisionTypes, CollisionFlag excludedCollisionTypes, float minimumDisplacement)
        {
            // Compared squared: a minimum of 0.5 gives 0.25, so a body that moved (0.3, 0.3) has
            // 0.18 and is skipped. A minimum of zero accepts stationary bodies.
            float minDispError = minimumDisplacement * minimumDisplacement;
            for (int respA = 0; respA < _cacheCollisionType.Count; respA++)
            {
                // Lists whose own bit is excluded are skipped entirely, and each body's full type
                // is checked again because it may carry other, excluded bits.
                CollisionFlag colA = (CollisionFlag)(1 << respA);
                ListOfUnique<RigidBody> lstA;
                if ((colA & includedCollisionTypes) != 0 && (colA & excludedCollisionTypes) == 0 && _cacheCollisionType.TryGetValue(colA, out lstA))
                {
                    for (int otherIndex = 0; otherIndex < lstA.Count; otherIndex++)
                    {
                        RigidBody other = lstA[otherIndex];
                        if (other == null || !other.Enabled)
                        {
                            continue;
                        }
                        if ((other.CollisionType & includedCollisionTypes) == 0 || (other.CollisionType & excludedCollisionTypes) != 0)
                        {
                            continue;
                        }
                        if (other.PreviousDisplacement.LengthSquared() < minDispError)
                        {
                            continue;
                        }
                        Rectangle otherCollisionRect = other.CollisionRect;
                        Vector3 otherPosition = other.Position;
                        Vector2 intersectionDepth = SyrirenMath.GetMinimumIntersectionDepth(Vector3.Zero, detectionRect, otherPosition, otherCollisionRect);
                        if (intersectionDepth != Vector2.Zero)
                        {
                            return other.Owner;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if any passed flags was encountered on objects and returns those.
        /// </summary>
        public bool FindContactingObjects(Rectangle detectionRect, CollisionFlag includedCollisionTypes, CollisionFlag excludedCollisionTypes, float minimumDisplacement, List<GameObject2d> intersections)
        {
            // Same filtering as FindContactingObject, but it gathers every owner. A body whose
            // type has several included bits sits in several lists, so its owner can be added more
            // than once.
            intersections.Clear();
            float minDispError = minimumDisplacement * minimumDisplacement;
            for (int respA = 0; respA < _cacheCollisionType.Count; respA++)
            {
                CollisionFlag colA = (CollisionFlag)(1 << respA);
                ListOfUnique<RigidBody> lstA;
                if ((colA & includedCollisionTypes) != 0 && (colA & excludedCollisionTypes) == 0 && _cacheCollisionType.TryGetValue(colA, out lstA))
                {
                    for (int otherIndex = 0; otherIndex < lstA.Count; otherIndex++)
                    {
                        RigidBody other = lstA[otherIndex];
                        if (other == null || !other.Enabled)
                        {
                            continue;
                        }
                        if ((other.CollisionType & includedCollisionTypes) == 0 || (other.CollisionType & excludedCollisionTypes) != 0)
                        {
                            continue;
                        }
                        if (other.PreviousDisplacement.LengthSquared() < minDispError)
                        {
                            continue;
                        }
                        Rectangle otherCollisionRect = other.CollisionRect;
                        Vector3 otherPosition = other.Position;
                        Vector2 intersectionDepth = SyrirenMath.GetMinimumIntersectionDepth(Vector3.Zero, detectionRect, otherPosition, otherCollisionRect);
                        if (intersectionDepth != Vector2.Zero)
                        {
                            intersections.Add(other.Owner);
                        }
                    }
                }
            }
            return intersections.Count > 0;
        }

        /// <summary>
        /// Scans every flag list without a type filter and matches bodies by what they collide with
        /// (their CollisionMask), returning the first overlapping owner. The playfieldMask argument
        /// takes no part in the test.
        /// </summary>
        public GameObject2d FindObstructedObject(Rectangle detectionRect, CollisionFlag collisionMask, PlayfieldFlag playfieldMask)
        {
            for (int respA = 0; respA < _cacheCollisionType.Count; respA++)
            {
                CollisionFlag colA = (CollisionFlag)(1 << respA);
                ListOfUnique<RigidBody> lstA;
                if (_cacheCollisionType.TryGetValue(colA, out lstA))
                {
                    for (int otherIndex = 0; otherIndex < lstA.Count; otherIndex++)
                    {
                        RigidBody other = lstA[otherIndex];
                        if (other == null || !other.Enabled) { continue; }
                        if ((other.CollisionMask & collisionMask) == 0) { continue; }

                        Rectangle otherCollisionRect = other.CollisionRect;
                        Vector3 otherPosition = other.Position;
                        Vector2 intersectionDepth = SyrirenMath.GetMinimumIntersectionDepth(Vector3.Zero, detectionRect, otherPosition, otherCollisionRect);
                        if (intersectionDepth != Vector2.Zero)
                        {
                            return other.Owner;
                        }
                    }
                }
            }
            return null;
        }

        //Returns if the playfield or object(s) caused the collision yield.
        public bool SolveCollision(ref Vector3 newPos, Vector3 offset, RigidBody body, RigidBody obstruction, bool testVertical)
        {
            // Pushes newPos out of one obstruction on the current axis. It returns true only when
            // a push was applied, and the axis correction is left in body.PlayfieldCollision for
            // TestBodyCollisions to use.
            bool hadCollision = false;

            // Only obstructions typed as PLAYFIELD whose tile type is one this body collides with
            // are solid here; anything else yields no push.
            if ((obstruction.CollisionType & CollisionFlag.PLAYFIELD) != CollisionFlag.NONE && (body.CollideWithTiles & obstruction.PlayfieldType) != PlayfieldFlag.NONE)
            {
                Rectangle bodyCollisionRect = body.CollisionRect;
                Rectangle obsCollisionRect = obstruction.CollisionRect;

                bool couldFallThru = false;
                bool couldGoUpFallThru = false;
                // Compares last frame's bottom edge of the body with last frame's top edge of the
                // obstruction, rounded apart by Floor and Ceiling: a body bottom of 99.6 floors to
                // 99, which is above an obstacle top of 100.
                bool isPhysicallyAboveObstacle = Math.Floor(body.PreviousPosition.Y) + bodyCollisionRect.Bottom <= Math.Ceiling(obstruction.PreviousPosition.Y) + obsCollisionRect.Top;
                // A fall-through obstruction is passed when the body moves up relative to its
                // link, is dropping through while above, is in the horizontal pass (these never
                // block sideways), or is below and allowed to rise through.
                if ((obstruction.PlayfieldType & PlayfieldFlag.FALLTHRU) != PlayfieldFlag.NONE)
                {
                    if (offset.Y - body.LinkDisplacement.Y < 0 || ((body.FellThru || body.FallThru || body.FallthroughLink) && isPhysicallyAboveObstacle) || !testVertical || (!isPhysicallyAboveObstacle && body.CanGoUpThroughFallThrough))
                    {
                        // Only the vertical pass with a drop flag set marks the body as having
                        // fallen through.
                        if (testVertical && (body.FellThru || body.FallThru || body.FallthroughLink))
                        {
                            couldFallThru = true;
                        }
                        couldGoUpFallThru = true;
                    }
                }
                if (!couldGoUpFallThru)
                {
                    Vector2 intersectionDepth = SyrirenMath.GetMinimumIntersectionDepth(newPos, bodyCollisionRect, obstruction.Position, obsCollisionRect);
                    if (intersectionDepth != Vector2.Zero)
                    {
                        // A vertical push happens only when the X overlap is at least how far the
                        // obstruction moved on X last frame, so overlap caused by a
                        // sideways-moving platform is not treated as a landing.
                        if (testVertical && Math.Abs(intersectionDepth.X) >= Math.Abs(obstruction.PreviousDisplacement.X) && !obstruction.DisableRepulseOnY)
                        {
                            newPos.Y += intersectionDepth.Y;
                            // The recorded Y correction is replaced when it is deeper or when the
                            // push is upward, so a landing on top always overrides a smaller push.
                            if (Math.Abs(intersectionDepth.Y) > Math.Abs(body.PlayfieldCollision.Y) || Math.Sign(intersectionDepth.Y) < 0)
                            {
                                body.PlayfieldCollision = new Vector3(body.PlayfieldCollision.X, intersectionDepth.Y, body.PlayfieldCollision.Z);
                            }
                            hadCollision = true;
                        }
                        else if (!testVertical && ((int)body.PlayfieldType == 0 || offset.X != 0))
                        {
                            // A horizontal push needs a body with no PlayfieldType or one that
                            // moved on X. Mirroring the vertical case, the Y overlap must be at
                            // least the obstruction's Y movement.
                            if (Math.Abs(intersectionDepth.Y) >= Math.Abs(obstruction.PreviousDisplacement.Y) && !obstruction.DisableRepulseOnX)
                            {
                                newPos.X += intersectionDepth.X;
                                if (Math.Abs(intersectionDepth.X) > Math.Abs(body.PlayfieldCollision.X))
                                {
                                    body.PlayfieldCollision = new Vector3(intersectionDepth.X, body.PlayfieldCollision.Y, body.PlayfieldCollision.Z);
                                }
                                hadCollision = true;
                            }
                        }
                    }
                }
                // FellThru is set even when no push happens, which is what lets the body keep
                // passing this platform.
                if (couldFallThru)
                {
                    body.FellThru = true;
                }
                // On a push, the owner is notified and the obstruction is remembered as the thing
                // the body pushed against.
                if (hadCollision && body.Owner != null)
                {
                    BodyCollisionCount++;
                    body.Owner.HasCollidedWith(body, obstruction);
                    body.PushedAgainst = obstruction;
                    // A body that was pushed up with no sideways correction is attached as a child
                    // of an obstruction that links with what collides with it, unless it already
                    // is one.
                    if (body.LinkParent == null && !body.LinkIgnore && obstruction.LinkWithCollidedObjects)
                    {
                        if (body.PlayfieldCollision.X == 0 && body.PlayfieldCollision.Y < 0 && !obstruction.LinkedChildren.Contains(body))
                        {
                            obstruction.LinkedChildren.Add(body);
                            body.LinkParent = obstruction;
                        }
                    }
                    // A body that is still unlinked is carried by the obstruction's last-frame
                    // movement on one axis, chosen by a zero correction or a matching sign on X
                    // first, then on Y.
                    if (body.LinkParent == null && !body.LinkIgnore)
                    {
                        if ((!testVertical && body.PlayfieldCollision.X == 0) || Math.Sign(body.PlayfieldCollision.X) == Math.Sign(obstruction.PreviousDisplacement.X))
                        {
                            newPos.X += obstruction.PreviousDisplacement.X;
                        }
                        else if ((testVertical && body.PlayfieldCollision.Y == 0) || Math.Sign(body.PlayfieldCollision.Y) == Math.Sign(obstruction.PreviousDisplacement.Y))
                        {
                            newPos.Y += obstruction.PreviousDisplacement.Y;
                        }
                    }
                }
                else if (testVertical && body.LinkParent != null && body.FellThru && obstruction.LinkedChildren.Contains(body))
                {
                    // A linked child with no push in the vertical pass that has fallen through its
                    // own parent is flagged so the link can follow the drop.
                    body.FallthroughLink = true;
                }
            }

            return hadCollision;
        }

        #endregion

        /// <summary>
        /// Queues a body for the next UpdateBodiesCache. An owner that is not in the active scene's
        /// object list only causes a warning; the body is queued anyway.
        /// </summary>
        public void InvalidateRigidBody(RigidBody body)
        {
            if (DisableInvalidate == true) { return; }
            if (body == null) { return; }

            if (body.Owner != null)
            {
                bool objectFound = false;
                // The whole list is scanned without stopping early; it affects only the warning,
                // not what gets queued.
                for (int i = Scene2d.Active.GameObject2dList.Count - 1; i >= 0; i--)
                {
                    GameObjectData data = Scene2d.Active.GameObject2dList[i];
                    if (data != null && data.GameObject == body.Owner)
                    {
                        objectFound = true;
                    }
                }
                if (!objectFound)
                {
                    _log.Warn("Problem with object not being in active scene: {0}", body.Owner.Name);
                }
            }
            Monitor.Enter(_threadLock);
            _invalidatedRigidBodies.Add(body);
            Monitor.Exit(_threadLock);
        }

        /// <summary>
        /// Drains queued bodies under the lock. Enabled bodies whose owner is in the active scene
        /// are added to the tick, test and per-flag caches, and all others are removed from them
        /// and release their linked children.
        /// </summary>
        private void UpdateBodiesCache()
        {
            Monitor.Enter(_threadLock);
            foreach (RigidBody body in _invalidatedRigidBodies)
            {
                // A body with no owner has a null scene, so while a scene is active it takes the
                // removal path.
                if (body.Enabled && body.Owner?.Scene == Scene2d.Active)
                {
                    // PushFront moves the body to the front even if it is already present, so
                    // bodies that link with what they hit are ticked and resolved before the
                    // bodies that ride them.
                    if (body.LinkWithCollidedObjects)
                    {
                        _activeRigidBodies.PushFront(body);
                    }
                    else
                    {
                        _activeRigidBodies.Add(body);
                    }

                    if (body.CollisionMask != CollisionFlag.NONE)
                    {
                        if (body.LinkWithCollidedObjects)
                        {
                            _cacheNeedTest.PushFront(body);
                        }
                        else
                        {
                            _cacheNeedTest.Add(body);
                        }
                    }
                    // The body is filed under each single type bit it has: a type with bits 0 and
                    // 2 goes into two lists.
                    for (int respA = 0; respA < _cacheCollisionType.Count; respA++)
                    {
                        CollisionFlag colA = (CollisionFlag)((int)body.CollisionType & (1 << respA));
                        if (colA != CollisionFlag.NONE)
                        {
                            _cacheCollisionType[colA].Add(body);
                        }
                    }
                }
                else
                {
                    // Linked children are released before removal, so no body keeps pointing at a
                    // parent that is no longer simulated.
                    body.CleanupLinkedChildren();
                    // The body is also removed from _cacheNeedTest so it is no longer tested.
                    _cacheNeedTest.Remove(body);
                    // Removal from the per-flag lists goes through every list, because the body's
                    // type may have changed since it was added.
                    _activeRigidBodies.Remove(body);
                    foreach (ListOfUnique<RigidBody> lstBodies in _cacheCollisionType.Values)
                    {
                        lstBodies.Remove(body);
                    }
                }
            }
            _invalidatedRigidBodies.Clear();
            Monitor.Exit(_threadLock);
        }
        #region Debug
        /// <summary>
        /// Draws debug output relative to the camera position: an optional count of active bodies,
        /// their owner names, and each body's own debug shape.
        /// </summary>
        public void RenderDebugRigidBodies()
        {
            if (DebugSettings.Singleton.Physic.Enabled)
            {
                if (Scene2d.Active.CurrentCamera != null)
                {
                    Vector2 camPos = Scene2d.Active.CurrentCamera.Position2D;
                    if (DebugSettings.Singleton.Physic.PrintActiveRigidBodies)
                    {
                        Renderer.Singleton.DrawText(0, camPos + new Vector2(30f, 80f), string.Format("Active: {0}", _activeRigidBodies.Count),
                            Color.Yellow, Color.Black, Color.Transparent, 2f, 1f, int.MaxValue, 0);
                    }

                    Vector2 activeBodiesPos = new Vector2(0, 92f);
                    Color tintBody = Color.White;
                    for (int index = 0; index < _activeRigidBodies.Count; index++)
                    {
                        if (DebugSettings.Singleton.Physic.PrintActiveRigidBodies && _activeRigidBodies[index].Owner != null)
                        {
                            string objName = _activeRigidBodies[index].Owner.Name;
                            float strWidth = Renderer.Singleton.MeasureString(0, objName, false).X;
                            // Names wrap to a new 12-pixel row once a row would pass 480 pixels,
                            // and alternate white and yellow so neighbouring names stay distinct.
                            if (activeBodiesPos.X + strWidth > 480f)
                            {
                                activeBodiesPos.X = 0;
                                activeBodiesPos.Y += 12f;
                            }
                            Renderer.Singleton.DrawText(0, (camPos + activeBodiesPos), objName,
                                tintBody, Color.Black, Color.Transparent, 1f, 1f, int.MaxValue, 0);
                            activeBodiesPos.X += strWidth;
                            tintBody = tintBody == Color.White ? Color.Yellow : Color.White;
                        }
                        if (DebugSettings.Singleton.Physic.ShowRigidBodies)
                        {
                            _activeRigidBodies[index].RenderDebug();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws every processed attack box in translucent red and every vulnerability box in
        /// translucent blue; in 3D scenes each box also gets two outlines at the ends of its depth
        /// range.
        /// </summary>
        public void RenderDebugHitBoxes()
        {
            if (DebugSettings.Singleton.Physic.Enabled && DebugSettings.Singleton.Physic.ShowHitBoxes)
            {
                if (Scene2d.Active.CurrentCamera != null)
                {
                    Renderer rnd = Renderer.Singleton;
                    bool is3d = Scene2d.Active.Is3D;
                    for (int j = 0; j < _attackerCache.Count; j++)
                    {
                        GameObject2d attacker = _attackerCache[j];
                        if (Scene2d.Active.ShouldProcessGameObject(attacker))
                        {
                            int count = attacker.GetAttackBoxCount();
                            for (int i = 0; i < count; i++)
                            {
                                Rectangle aabox = attacker.GetAttackBox(i, true);
                                rnd.DrawBox(aabox, COLOR_ATTACK_BOX, 0f);
                                if (is3d)
                                {
                                    // The depth range is shifted by the object's Y position, so
                                    // the outlines are drawn relative to the object rather than in
                                    // absolute depth.
                                    Range aboxRng = attacker.Get3DAttackBoxDepth(i).Offset(-attacker.Position.Y);
                                    rnd.DrawRectangle(aabox.OffsetExt(0, (int)aboxRng.Min), Color.DarkRed, 0, false);
                                    rnd.DrawRectangle(aabox.OffsetExt(0, (int)aboxRng.Max), Color.Yellow, 0, false);
                                }
                            }
                        }
                    }
                    for (int j = 0; j < _defenderCache.Count; j++)
                    {
                        GameObject2d defender = _defenderCache[j];
                        if (Scene2d.Active.ShouldProcessGameObject(defender))
                        {
                            int count = defender.GetVulnerabilityBoxCount();
                            for (int i = 0; i < count; i++)
                            {
                                Rectangle vbox = defender.GetVulnerabilityBox(i, true);
                                rnd.DrawBox(vbox, COLOR_VULNERABILITY_BOX, 0f);
                                if (is3d)
                                {
                                    Range vboxRng = defender.Get3DVulnerabilityBoxDepth(i).Offset(-defender.Position.Y);
                                    rnd.DrawRectangle(vbox.OffsetExt(0, (int)vboxRng.Min), Color.DarkBlue, 0, false);
                                    rnd.DrawRectangle(vbox.OffsetExt(0, (int)vboxRng.Max), Color.Cyan, 0, false);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Ordered list that rejects duplicates: the HashSet gives constant-time membership checks,
        /// and the List keeps index order for the loops above.
        /// </summary>
        public class ListOfUnique<T>
        {
            private List<T> _list = new List<T>();
            private HashSet<T> _present = new HashSet<T>();
            public T this[int key]
            {
                get { return _list[key]; }
            }
            public int Count
            {
                get { return _list.Count; }
            }
            public void Clear()
            {
                _list.Clear();
                _present.Clear();
            }
            /// <summary>
            /// Adding a present item keeps its current position.
            /// </summary>
            public void Add(T key)
            {
                if (!_present.Contains(key))
                {
                    _list.Add(key);
                    _present.Add(key);
                }
            }
            /// <summary>
            /// Removes the item first so it appears once, then inserts it at index 0; every other
            /// item shifts back by one.
            /// </summary>
            public void PushFront(T key)
            {
                Remove(key);
                _list.Insert(0, key);
                _present.Add(key);
            }
            /// <summary>
            /// Absent items are ignored; List.Remove makes this a linear scan.
            /// </summary>
            public void Remove(T key)
            {
                if (_present.Contains(key))
                {
                    _list.Remove(key);
                    _present.Remove(key);
                }
            }
        }
    }
}
