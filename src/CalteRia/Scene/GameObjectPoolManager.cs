/*
 * Keeps pools of pre-built, inactive game objects keyed by a template string, so a spawn reuses a
 * Disposed object instead of building a new one. Shared pools live in _pools and grow when they
 * run out or are missing; per-player pools live in _ownedPools and never grow on demand. Keys
 * starting with "SceneInstance:" copy an object already in the active scene, while other keys are
 * resolved under the actor root directory. Changes go through AcquireLock/ReleaseLock, and
 * AddPoolInternal records each pool's size in _poolMaxes for later growth. Optional integer seeds
 * give pooled objects reproducible ids.
 */
using System;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Helper;
using CalteRia.Networking;
using CalteRia.Physic;
using CalteRia.Player;
using CalteRia.Utilities;
using Microsoft.Xna.Framework;

namespace CalteRia.Scene
{
  public class GameObjectPoolManager
  {
    /// <summary>
    /// Guards the pool dictionaries. Monitor locks are reentrant, so a method that already holds
    /// this lock can still call AddPoolInternal, which takes it again.
    /// </summary>
    object _lock = new object();

    //Pool settings
    private Dictionary<string, int> _poolMaxes = new Dictionary<string, int>();

    //Entities in pool
    readonly Dictionary<string, List<GameObjectData>> _pools = new Dictionary<string, List<GameObjectData>>();

    //Entities in pool owned by players
    readonly Dictionary<PlayerInfo, Dictionary<string, List<GameObjectData>>> _ownedPools = new Dictionary<PlayerInfo, Dictionary<string, List<GameObjectData>>>();

    //To catch when actors in pools use pools
    readonly HashSet<string> _poolStack = new HashSet<string>();

    public const string ACTOR_ROOT_DIR = @"Actor2d\";
    static Logger _log = LogManager.GetCurrentClassLogger();

    private static GameObjectPoolManager _singleton;

    /// <summary>
    /// Created lazily on first access; every static helper works through this one instance.
    /// </summary>
    public static GameObjectPoolManager Singleton
    {
      get
      {
        if (_singleton == null)
          return _singleton = new GameObjectPoolManager();
        return _singleton;
      }
    }


    public static bool PreloadingStarted => Singleton != null && Singleton._poolMaxes != null;

    public void Init()
    {
    }

    /// <summary>
    /// Replaces _poolMaxes under the lock and snapshots it with ToArray. The loop then runs over
    /// the copy, because AddPoolInternal writes to _poolMaxes while it builds. Each key is yielded
    /// after its pool is built, so the caller can step through preloading one pool at a time.
    /// </summary>
    public static IEnumerable<string> Preload()
    {
      Singleton.AcquireLock();
      //One time operation
      Singleton._poolMaxes = new Dictionary<string, int>();
      var poolMaxes = Singleton._poolMaxes.ToArray();
      Singleton.ReleaseLock();
      foreach (var kv in poolMaxes)
      {
        Singleton.AddPoolInternal(Singleton._pools, Singleton._poolStack, kv.Key, kv.Value);
        yield return kv.Key;
      }
    }

    /// <summary>
    /// In editor mode no lock is taken, so these calls must stay paired with ReleaseLock under the
    /// same mode.
    /// </summary>
    void AcquireLock()
    {
      //Editor is singlethreaded
      if (!ContextManager.Singleton.EditorMode)
        Monitor.Enter(_lock);
    }

    void ReleaseLock()
    {
      //Editor is singlethreaded
      if (!ContextManager.Singleton.EditorMode)
        Monitor.Exit(_lock);
    }

    /// <summary>
    /// Drops only the scene-instance pools, which copy objects of the current scene; template pools
    /// stay. Keys are collected first because RemovePoolInner removes entries from _pools, which
    /// cannot change while it is being enumerated.
    /// </summary>
    public void Uninit()
    {
      AcquireLock();
      List<string> removePools = new List<string>();
      foreach (var pool in _pools)
      {
        //Remove pools that did not come from dat
        if (pool.Key.StartsWith("SceneInstance:"))
          removePools.Add(pool.Key);
      }

      foreach (var key in removePools)
        RemovePoolInner(key);
      ReleaseLock();
    }

    public void RemovePool(string actorTemplate)
    {
      this.AcquireLock();
      RemovePoolInner(actorTemplate);
      this.ReleaseLock();
    }

    /// <summary>
    /// Uninitialises the pooled objects without unspawning them and also forgets the recorded size.
    /// A later spawn of this template therefore takes the missing-pool path.
    /// </summary>
    private void RemovePoolInner(string actorTemplate)
    {
      List<GameObjectData> pool;
      if (_pools.TryGetValue(actorTemplate, out pool))
        foreach (var o in pool)
          o.GameObject.Uninit();
      _pools.Remove(actorTemplate);
      _poolMaxes.Remove(actorTemplate);
    }
    
    /// <summary>
    /// Builds only when the pool is missing or holds fewer than poolSize objects. AddPoolInternal
    /// then appends poolSize more, so a pool of 3 asked for 5 ends up with 8.
    /// </summary>
    public void AddPool(string actorTemplate, int poolSize, bool global = true)
    {
      AcquireLock();
      if (!_pools.TryGetValue(actorTemplate, out List<GameObjectData> pool) || pool.Count < poolSize)
        AddPoolInternal(_pools, _poolStack, actorTemplate, poolSize, global);
      ReleaseLock();
    }

    public void RemoveOwnedPool(PlayerInfo owner, string actorTemplate)
    {
      AcquireLock();
      RemoveOwnedPoolInner(owner, actorTemplate);
      ReleaseLock();
    }

    /// <summary>
    /// Unspawns each object before uninitialising it. The player's dictionary is kept even when its
    /// last pool is removed.
    /// </summary>
    private void RemoveOwnedPoolInner(PlayerInfo owner, string actorTemplate)
    {
      if (_ownedPools.TryGetValue(owner, out Dictionary<string, List<GameObjectData>> playersPool)
          && playersPool.TryGetValue(actorTemplate, out List<GameObjectData> pool))
      {
        foreach (var o in pool)
        {
          o.GameObject.Unspawn();
          o.GameObject.Uninit();
        }

        playersPool.Remove(actorTemplate);
      }
    }


    /// <summary>
    /// Ignores a null owner. When a seed is given, only a freshly built pool gets seeded ids. Each
    /// object's id is replaced by a GUID made from the MD5 hash of the next Mersenne Twister
    /// integer, so the same seed and pool order give the same ids.
    /// </summary>
    public void AddOwnedPool(PlayerInfo owner, string actorTemplate, int poolSize, int? guidSeed = null)
    {
      if (owner == null)
        return;

      AcquireLock();
      List<GameObjectData> pool = null;
      // && binds tighter than ||. A build happens when the player has no pools, when the template
      // has no pool, or when the existing pool is smaller and no seed was given. A seeded request
      // for an existing pool only logs a warning.
      if (!_ownedPools.TryGetValue(owner, out Dictionary<string, List<GameObjectData>> poolsForPlayer)
          || !poolsForPlayer.TryGetValue(actorTemplate, out pool)
          || pool.Count < poolSize && !guidSeed.HasValue)
      {
        if (poolsForPlayer == null)
        {
          poolsForPlayer = new Dictionary<string, List<GameObjectData>>();
          _ownedPools.Add(owner, poolsForPlayer);
        }

        // Owned pools are built with global set to false and get names such as
        // POOLED_Player2_Bat_000 for PlayerID 2 and template Bat.
        AddPoolInternal(poolsForPlayer, _poolStack, actorTemplate, poolSize, false, "Player" + owner.PlayerID);
        
        if (guidSeed != null)
        {
          // pool is still null here because the first lookup failed, so the list that
          // AddPoolInternal created is fetched. That list is absent in editor mode, hence the
          // empty fallback in the loop.
          if (pool == null)
            poolsForPlayer.TryGetValue(actorTemplate, out pool);
            
          MersenneTwister rand = new MersenneTwister(guidSeed.Value);
          using (var hasher = MD5.Create())
          {
            foreach(var p in pool ?? Enumerable.Empty<GameObjectData>())
            {
              // MD5 returns exactly 16 bytes, the length the Guid byte-array constructor requires.
              var hash = hasher.ComputeHash(BitConverter.GetBytes(SyrirenMath.GetRandomInt(rand)));
              p.GameObject.Id = new Guid(hash);
            }
          }
        }
        
      }
      else if (pool!=null)
      {
        _log.Warn("Failed to add owned pool; already exists.");
      }
      else
      {
        _log.Warn("Failed to add owned pool; cannot adjust size.");
      }

      this.ReleaseLock();
    }

    /// <summary>
    /// Appends poolSize new, disposed and inactive objects to pools[actorTemplate], creating the
    /// list if needed. It does nothing in editor mode.
    /// </summary>
    void AddPoolInternal(Dictionary<string, List<GameObjectData>> pools, HashSet<string> poolStack, string actorTemplate, int poolSize, bool global = true, string nameSuffix="")
    {
      if (ContextManager.Singleton.EditorMode)
        return;

      //Editor is singlethreaded
      AcquireLock();
      // A template that is already being built further up the call stack is skipped, so a pooled
      // object whose Init builds pools cannot recurse into its own template.
      if (poolStack.Contains(actorTemplate))
      {
        ReleaseLock();
        return;
      }

      poolStack.Add(actorTemplate);

      // Collision invalidation is suspended and the content manager choice is switched for the
      // whole build; both are restored at the end.
      var old = CollisionManager.DisableInvalidate;
      CollisionManager.DisableInvalidate = true;

      if (!pools.TryGetValue(actorTemplate, out List<GameObjectData> pool))
      {
        pool = new List<GameObjectData>();
        pools[actorTemplate] = pool;
      }

      var globalContentState = ContextManager.Singleton.UseGlobalContentManager;
      ContextManager.Singleton.UseGlobalContentManager = global;
      // This method lets go of its own hold while objects are constructed and takes the lock again
      // only around each Add.
      ReleaseLock();

      for (int i = 0; i < poolSize; i++)
      {
        string template;

        // Scene-instance keys go to GameObjectData unchanged; other keys become normalized paths
        // under ACTOR_ROOT_DIR.
        if (actorTemplate.StartsWith("SceneInstance:"))
          template = actorTemplate;
        else
          template = PathManager.NormalizePath(ACTOR_ROOT_DIR + actorTemplate);

        try
        {
          GameObjectData item = new GameObjectData(template);
          // Numbered from the current pool count, so with three objects already pooled the next
          // one is POOLED_Bat_003.
          item.GameObject.Name = "POOLED_" + (string.IsNullOrEmpty(nameSuffix)?"":(nameSuffix+"_")) + Path.GetFileNameWithoutExtension(actorTemplate) + "_" + pool.Count.ToString("D3");
          item.GameObject.PoolObject = true;
          item.GameObject.Init();
          // Disposed marks the object as free for the spawn methods. Init runs once here, so a
          // spawn only needs Init if the object never got it.
          item.GameObject.Disposed = true;
          item.GameObject.Active = false;
          item.PoolObject = true;
          item.Saveable = false;
          AcquireLock();
          pool.Add(item);
          ReleaseLock();
        }
        catch (Exception e)
        {
          Fail.Throw("Failed to add object to pool. Exception: " + e);
        }
      }

      AcquireLock();
      if (poolStack.Contains(actorTemplate))
        poolStack.Remove(actorTemplate);

      ContextManager.Singleton.UseGlobalContentManager = globalContentState;
      // Records the final count, which SpawnObject uses to size its growth steps.
      _poolMaxes[actorTemplate] = pool.Count;

      CollisionManager.DisableInvalidate = old;
      ReleaseLock();
    }

    /// <summary>
    /// Pools copies of an object already in the active scene under the key
    /// SceneInstance:&lt;guid&gt;. A missing scene object is logged and ignored; it is asserted
    /// first only when network replication logging is on. A seed is refused when the pool already
    /// exists. Otherwise the seed re-ids every object in the pool after AddPool.
    /// </summary>
    void AddSceneInstancePool(Guid sceneGameObjectGuid, int poolSize, int? guidSeed = null)
    {
      var sceneObject = Scene2d.Active.Registry.Resolve(sceneGameObjectGuid);
      if ( DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.Replication)
        Assert.Throw(sceneObject != null,
         "Could not find Game Object with ID '{0}' in the scene, so it cannot be added to the pool. Ignoring.", sceneGameObjectGuid);

      if (sceneObject == null)
      {
        _log.Error("Could not find Game Object with ID '{0}' in the scene, so it cannot be added to the pool. Ignoring.", sceneGameObjectGuid);
        return;
      }
      
      String template = "SceneInstance:" + sceneGameObjectGuid;

      if (guidSeed != null && _pools.TryGetValue(template, out var set))
      {
        Fail.Throw("Failed to add scene instance pool; cannot adjust size with a specified guid seed.");
        return;  
      }

      _log.Debug("AddSceneInstancePool pool='{0}' guid={1} size={2}", template, sceneGameObjectGuid, poolSize);
      AddPool(template, poolSize, false);
      
      if (guidSeed != null)
      {
        _pools.TryGetValue(template, out var actors);
        MersenneTwister rand = new MersenneTwister(guidSeed.Value);
        using (var hasher = MD5.Create())
        {
          foreach(var actor in actors)
          {
            var hash = hasher.ComputeHash(BitConverter.GetBytes(SyrirenMath.GetRandomInt(rand)));
            actor.GameObject.Id = new Guid(hash);
            _log.Debug(" Setting ID from seed {2}: obj={0} guid={1}", actor.GameObject.Name, actor.GameObject.Id, guidSeed.Value);
          }
        }
      }
    }
    
    /// <summary>
    /// Pools every group member as a scene instance. With a seed, each member's seed is the value
    /// SyrirenMath.GetDeterministicHashCode returns for its GUID string, added to guidSeed, so
    /// members get separate id streams from one group seed.
    /// </summary>
    public void AddInstancedGroupPool(GameObjectGroup templateGroup, int poolSize, int? guidSeed = null)
    {
      if (templateGroup == null)
        return;

      _log.Debug("AddInstancedGroupPool templateGroup={0} size={1} guidSeed={2}", templateGroup.Name, poolSize, guidSeed==null?"NULL":guidSeed.Value.ToString());
      foreach (var kv in templateGroup.Members)
      {
        if (guidSeed != null)
          AddSceneInstancePool(kv.Key, poolSize, SyrirenMath.GetDeterministicHashCode(kv.Key.ToString()) + guidSeed.Value);
        else
          AddSceneInstancePool(kv.Key, poolSize);
      }
    }

    /// <summary>
    /// If GetGroup yields null, the overload above returns without pooling anything.
    /// </summary>
    public void AddInstancedGroupPool(GroupID templateGroupID, int poolSize, int? guidSeed = null)
    {
      this.AddInstancedGroupPool(templateGroupID.GetGroup(), poolSize, guidSeed);
    }

    /// <summary>
    /// Checks only shared pools, not owned ones, and reads without taking the lock.
    /// </summary>
    public bool HasPool(string actorTemplate)
    {
      return _pools.ContainsKey(actorTemplate);
    }

    /// <summary>
    /// True when the shared pool holds at least one Disposed object; false for a missing or empty
    /// pool.
    /// </summary>
    public bool ObjectAvailable(string actorTemplate)
    {
      AcquireLock();
      bool available = false;
      List<GameObjectData> pool;
      if (_pools.TryGetValue(actorTemplate, out pool))
      {
        available = false;
        foreach (GameObjectData o in pool)
        {
          if (o.GameObject.Disposed)
          {
            available = true;
            break;
          }
        }
      }

      ReleaseLock();
      return available;
    }

    public bool IsPoolObject(GameObject2d obj)
    {
      return false;
    }

    /// <summary>
    /// Gives obj the id. Any other object in the same pool that already holds it first gets a fresh
    /// random GUID, and only the first such holder is changed. That holder is asserted to be
    /// Disposed or pending removal. Equal ids return at once, Guid.Empty is rejected, and obj must
    /// be in the named shared pool.
    /// </summary>
    public void SetPooledObjectUniqueId(string actorTemplate, GameObject2d obj, Guid id)
    {
      if ( DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.Replication)
        _log.Debug($"[REG] SetPooledObjectUniqueId for {actorTemplate} with object {obj.Name} Id={id}");

      if (obj.Id == id)
        return;

      if (id == Guid.Empty)
      {
        Fail.Throw("Id is Empty.");
        return;
      }

      AcquireLock();

      List<GameObjectData> pool;
      if (_pools.TryGetValue(actorTemplate, out pool))
      {

        var found = pool.Find(x => x.GameObject == obj);
        if (found != null)
        {
          foreach (var p in pool)
          {
            if (p.GameObject == obj)
              continue;

            if (p.GameObject.Id == id)
            {
              Assert.Throw(p.GameObject.Disposed || p.ShouldBeRemoved, "Trying to set an id that is in use on " + obj.Name + ".");
              p.GameObject.Id = Guid.NewGuid();
              if ( DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.Replication)
                _log.Debug("[REG]  Found object " + p.GameObject.Name + " ready to remove with same id. Stealing Id.");
              break;
            }
          }

          obj.Id = id;
          if ( DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.Replication)
            _log.Debug("[REG]  Done.");
        }
        else
        {
          Fail.Throw("Obj not found in pool.");
        }
      }
      else
      {
        Fail.Throw("No matching pool found.");
      }

      ReleaseLock();
    }

    public GameObject2d SpawnObject(string actorTemplate, Vector3 position, Guid forceGuid)
    {
      return SpawnObject(actorTemplate, position, forceGuid, false, false);
    }

    public GameObject2d SpawnObject(string actorTemplate, Vector3 position, bool sendToNetwork = false, bool reliable = false, bool global = true, int indexAuthority = -1)
    {
      return SpawnObject(actorTemplate, position, Guid.Empty, sendToNetwork, reliable, global, indexAuthority);
    }

    /// <summary>
    /// Takes from the shared pool either the object whose id is forceGuid or a Disposed one, then
    /// resets it at position and adds it to the active scene. An exhausted pool grows and the call
    /// retries. A missing pool gets five objects and the call retries outside editor mode.
    /// </summary>
    public GameObject2d SpawnObject(string actorTemplate, Vector3 position, Guid forceGuid, bool sendToNetwork, bool reliable, bool global = true, int indexAuthority = -1)
    {
      _log.Debug($"SpawnObject: {actorTemplate} forceGuid={forceGuid}");
      AcquireLock();

      GameObject2d spawned = null;

      List<GameObjectData> pool;
      if (_pools.TryGetValue(actorTemplate, out pool))
      {
        GameObjectData availableObject = null;
        // The forced id is matched without checking Disposed. When no object has that id, the
        // search falls back to a free object.
        if (forceGuid != Guid.Empty)
        {
          foreach (var gameObj in pool)
            if (gameObj.GameObject.Id == forceGuid)
            {
              availableObject = gameObj;
              break;
            }
        }

        if (availableObject == null)
        {
          for (var i = 0; i < pool.Count; i++)
          {
            // With an authority index, only every MaxPlayers-th slot is searched. For example,
            // with MaxPlayers 4 and indexAuthority 1 the indices are 1, 5, 9 and so on.
            if (indexAuthority >= 0)
            {
              int totalPlayers = EngineSettings.Singleton.MaxPlayers;
              if ((i%totalPlayers) != indexAuthority)
                continue;
            }

            var gameObj = pool[i];

            if (gameObj.GameObject.Disposed)
            {
              // Among the free objects in the searched slots, the one with the smallest
              // DisposedTime wins.
              if (availableObject == null || gameObj.GameObject.DisposedTime < availableObject.GameObject.DisposedTime)
                availableObject = gameObj;
            }
          }
        }

        if (availableObject != null)
        {
          // Without an active scene nothing is spawned and null is returned, even though a free
          // object was found.
          if (Scene2d.Active != null)
          {
            GameObject2d gameObj = availableObject.GameObject;
            gameObj.Scene = Scene2d.Active;
            // A free object picked by the fallback search takes the forced id here.
            if (gameObj.Id != forceGuid && forceGuid != Guid.Empty)
              gameObj.Id = forceGuid;
            Scene2d.Active.AddGameObject(availableObject, true);
          gameObj.Disposed = false;
          gameObj.InitialPosition = position;
          gameObj.StartActive = true;
          gameObj.Creator = null;

          // Init runs only for objects not yet initialised. Every spawn then calls Reset,
          // PostReset, Load and JustSpawned in that order, after InitialPosition and StartActive
          // are set.
          if (!gameObj.Initialized)
            gameObj.Init();
          gameObj.Scene = Scene2d.Active;
          gameObj.Reset();
          gameObj.PostReset();
          gameObj.Load();
          gameObj.JustSpawned();

          // Only while connected, a PooledGameObject packet is written carrying the template,
          // position and id, and the object is flagged to force a network sync.
          if (sendToNetwork && NetworkManagerBase.Singleton.IsConnected && Scene2d.Active != null)
          {
            gameObj.ForceNetworkSync = true;
            gameObj.SendReliable = reliable;
            NetworkManagerBase.Singleton.PacketMan.Write(PacketType.PooledGameObject,
              new PooledGameObjectInfo(actorTemplate, gameObj.Position, gameObj.Id), reliable);
          }

            spawned = gameObj;
          }
        }
        else //ATTEMPT POOL RESIZE
        {
          int size;
          int defaultSize = 0;
          if (_poolMaxes.TryGetValue(actorTemplate, out size))
          {
            // Grows by 20% of the recorded size, rounded up. A pool of 12 gains ceil(2.4) = 3, and
            // a pool of 1 gains 1; with no recorded size the pool gains 2.
            defaultSize = (int) Math.Ceiling(size*0.2f);
            _log.Warn("Object '{0}' does not have a big enough allocation ({1}, all are used), increasing pool capacity by {2}.", actorTemplate, size, defaultSize);
          }
          else
          {
            defaultSize = 2;
            _log.Warn("Object '{0}' does not have a big enough allocation (no max found), adjusting pool capacity to {1}.", actorTemplate, defaultSize);
          }

          AddPoolInternal(_pools, _poolStack, actorTemplate, defaultSize, global);
          // The retry keeps global and indexAuthority.
          spawned = SpawnObject(actorTemplate, position, forceGuid, sendToNetwork, reliable, global, indexAuthority);
        }
      }
      else //ADD NEW POOL TO FILL IN (warning)
      {
        _log.Error("Object '{0}' is missing a pool, adjusting pool to accommodate, please add a pool for this type of actor.", actorTemplate);
        // A missing pool is created with five objects as a fallback.
        AddPoolInternal(_pools, _poolStack, actorTemplate, 5, global);

        // AddPoolInternal builds nothing in editor mode, so the retry is skipped there and null is
        // returned.
        if (!ContextManager.Singleton.EditorMode)
          spawned = SpawnObject(actorTemplate, position, forceGuid, sendToNetwork, reliable, global, indexAuthority);
      }

      ReleaseLock();
      return spawned;
    }

    public GameObject2d SpawnOwnedObject(PlayerInfo owner, string actorTemplate, Vector3 position, Guid matchingGuid)
    {
      return SpawnOwnedObject(owner, actorTemplate, position, matchingGuid, false, false);
    }
    /// <summary>
    /// Spawns only from the owner's pool. With a matching GUID only that object is taken, whether
    /// free or not; otherwise the first Disposed object in list order is taken. Owned pools never
    /// grow: an exhausted pool, an unmatched GUID or a missing pool is reported through Fail.Throw
    /// instead. Unlike SpawnObject, it neither checks for an active scene nor calls Init.
    /// </summary>
    public GameObject2d SpawnOwnedObject(PlayerInfo owner, string actorTemplate, Vector3 position, Guid matchingGuid, bool sendToNetwork, bool reliable)
    {
      if (owner == null)
        return null;

      AcquireLock();

      GameObject2d spawned = null;
      if (_ownedPools.TryGetValue(owner, out Dictionary<string, List<GameObjectData>> poolsForPlayer)
          && poolsForPlayer.TryGetValue(actorTemplate, out List<GameObjectData> pool))
      {
        GameObjectData availableObject = null;

        if (matchingGuid != Guid.Empty)
        {
          foreach (var gameObj in pool)
            if (gameObj.GameObject.Id == matchingGuid)
            {
              availableObject = gameObj;
              break;
            }
        }
        else
        {
          //Find available object in pool
          foreach (var gameObj in pool)
          {
            if (gameObj.GameObject.Disposed)
            {
              availableObject = gameObj;
              break;
            }
          }
        }

        if (availableObject != null)
        {
          GameObject2d gameObj = availableObject.GameObject;
          gameObj.Scene = Scene2d.Active;
          Scene2d.Active.AddGameObject(availableObject, true);
          gameObj.Disposed = false;
          gameObj.InitialPosition = position;
          gameObj.StartActive = true;
          gameObj.Creator = null;
          gameObj.Reset();
          gameObj.PostReset();
          gameObj.Load();
          gameObj.JustSpawned();

          if (sendToNetwork && NetworkManagerBase.Singleton.IsConnected && Scene2d.Active != null)
          {
            gameObj.ForceNetworkSync = true;
            gameObj.SendReliable = reliable;
            NetworkManagerBase.Singleton.PacketMan.Write(PacketType.PooledGameObject,
              new PooledGameObjectInfo(actorTemplate, gameObj.Position, gameObj.Id), reliable);
          }

          spawned = gameObj;
        }
        else if (matchingGuid == Guid.Empty)
        {
          Fail.Throw(
            "Object '{0}' for owner ID={1} could not find available object, pool is too small and cannot be resized (size={2}.",
            actorTemplate, owner.PlayerID, pool.Count);
        }
        else
        {
          Fail.Throw(
            "Object '{0}' for owner ID={1} could not locate object with guid={2}, pool seems out of sync or using wrong pool.",
            actorTemplate, owner.PlayerID, matchingGuid);
        }
      }
      else
      {
        Fail.Throw(
          "Object '{0}' for owner ID={1} is missing a pool, please add an owned pool for this type of actor.",
          actorTemplate, owner.PlayerID);
      }

      ReleaseLock();
      return spawned;
    }


    /// <summary>
    /// Builds the same SceneInstance key that AddSceneInstancePool uses and passes global as false,
    /// matching how that pool was built. A missing pool is filled with five copies by SpawnObject.
    /// </summary>
    public GameObject2d SpawnSceneInstance(Guid sceneGameObjectGuid, Vector3 position, bool sendToNetwork = false, bool reliable = false)
    {
      var sceneObject = Scene2d.Active.Registry.Resolve(sceneGameObjectGuid);
      if ( DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.Replication)
        Assert.Throw(sceneObject != null,
         "Could not find Game Object with ID '{0}' in the scene, so it cannot be used to spawn with. Ignoring.", sceneGameObjectGuid);

      if (sceneObject == null)
      {
        _log.Error("Could not find Game Object with ID '{0}' in the scene, so it cannot be used to spawn with. Ignoring.", sceneGameObjectGuid);
        return null;
      }
      
      String template = "SceneInstance:" + sceneGameObjectGuid;
      return SpawnObject(template, position, sendToNetwork, reliable, false);
    }

    /// <summary>
    /// Spawns at the source object's InitialPosition, not its current position.
    /// </summary>
    public GameObject2d SpawnSceneInstance(GameObject2d sceneGameObject, bool sendToNetwork = false, bool reliable = false)
    {
      return SpawnSceneInstance(sceneGameObject.Id, sceneGameObject.InitialPosition, sendToNetwork, reliable);
    }

    /// <summary>
    /// Spawns one scene-instance copy per group member in dictionary order and appends each success
    /// to spawnResults when a list is given. Members that do not resolve and spawns that fail are
    /// asserted and skipped.
    /// </summary>
    public void SpawnInstancedGroup(GameObjectGroup templateGroup, List<GameObject2d> spawnResults = null, bool sendToNetwork = false, bool reliable = false)
    {
      _log.Debug("SpawnInstancedGroup templateGroup={0} sendToNetwork={1} reliable={2}", templateGroup?.Name, sendToNetwork, reliable);
      Assert.Throw(templateGroup != null, "Must a valid group.");
      if (templateGroup == null)
        return;

      foreach (var kv in templateGroup.Members)
      {
        var gameObject2D = Scene2d.Active.Registry.Resolve(kv.Key);
        Assert.Throw(gameObject2D != null, $"Could not resolve {kv}.");
        if (gameObject2D != null)
        {
          var result = SpawnSceneInstance(gameObject2D, sendToNetwork, reliable);
          Assert.Throw(result != null, $"Could not spawn {gameObject2D}.");
          if (spawnResults != null && result != null)
            spawnResults.Add(result);
        }
      }
    }

    public void SpawnInstancedGroup(GroupID templateGroupID, List<GameObject2d> spawnResults = null, bool sendToNetwork = false, bool reliable = false)
    {
      this.SpawnInstancedGroup(templateGroupID.GetGroup(), spawnResults, sendToNetwork, reliable);
    }

    /// <summary>
    /// Returns the first pooled object whatever its state, or null when the pool is missing or
    /// empty. It does not take the lock.
    /// </summary>
    public GameObjectData PeakObjectInPool(string actorTemplate)
    {
      if (_pools.TryGetValue(actorTemplate, out List<GameObjectData> pool))
        return pool.FirstOrDefault();

      return null;
    }
  }
}
