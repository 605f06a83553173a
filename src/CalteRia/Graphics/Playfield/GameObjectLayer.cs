/*
 * Keeps the active scene's game objects running and drawn as one playfield layer. It holds no
 * object list itself: every pass reads the scene's list through GameObject2dList, and any pass
 * that uses it needs an active scene. Tick first initialises and loads new objects, then ticks a
 * filtered snapshot in two phases. PostTick removes flagged objects, runs post-tick work, checks
 * visibility and camera bounds, settles parent links and sends network updates. Reset and Uninit
 * drop spawned objects and rebuild or tear down the rest. The editor filters (group, difficulty,
 * predicate) control both SubLayers and RenderEditor through ShouldRenderGameObject.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using NLog;
using CalteRia.BinaryContent;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Helper;
using CalteRia.Networking;
using CalteRia.Physic;
using CalteRia.Scene;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Playfield
{
	public class GameObjectLayer : Layer
	{
		private class GameObjectComparer : IComparer<GameObjectData>
		{
			/// <summary>
			/// Orders by render priority, then by Y, then by name; e.g. equal priorities with Y 10
			/// and Y 20 give -1, so the higher object comes first.
			/// </summary>
			public int Compare(GameObjectData first, GameObjectData second)
			{
				if (first.GameObject.GetRenderPriority() != second.GameObject.GetRenderPriority())
				{
					if (first.GameObject.GetRenderPriority() > second.GameObject.GetRenderPriority())
					{
						return 1;
					}
					return -1;
				}
				if (first.GameObject.Position.Y != second.GameObject.Position.Y)
				{
					Vector3 position = first.GameObject.Position;
					return position.Y.CompareTo(second.GameObject.Position.Y);
				}
				return first.GameObject.Name.CompareTo(second.GameObject.Name);
			}
		}

		public class GameObjectLayerReadWriter : LayerReadWriter
		{
			public override void Read(BinaryReader i_reader, ref object obj)
			{
				// Creates the layer only when the caller passes none, so the base reader always
				// has a target for the description and hidden flag.
				if (obj == null)
				{
					obj = new GameObjectLayer();
				}
				Layer layer = (Layer)obj;
				base.Read(i_reader, ref obj);
			}
		}

		/// <summary>
		/// Collision layer rectangle shifted by the scene offset, set in Reset; PostTick uses it as
		/// the camera bounds unless an override is set.
		/// </summary>
		public Rectangle CollisionLayerBounds { get; private set; } = Rectangle.Empty;


		private delegate GameObject2d ObjectActivator();

		/// <summary>
		/// Camera bounds that replace CollisionLayerBounds in PostTick while set.
		/// </summary>
		private Rectangle? _overrideCollisionBounds;

		private GameObjectComparer _objectComparer = new GameObjectComparer();

		private HashSet<string> _objectNames = new HashSet<string>();

		/// <summary>
		/// Snapshot filled by Tick, so objects added to the scene list during ticking are not
		/// ticked until the next frame; IsInObjectsToTick reads it.
		/// </summary>
		private List<GameObject2d> _objectsToTick = new List<GameObject2d>();

		private static Logger _log = LogManager.GetCurrentClassLogger();

		private static Dictionary<Type, ObjectActivator> _instanceCreators = new Dictionary<Type, ObjectActivator>();

		[Browsable(false)]
		[XmlIgnore]
		public List<GameObjectData> GameObject2dList => Scene2d.Active?.GameObject2dList;

		[Browsable(false)]
		[XmlIgnore]
		public override Type ContentType => typeof(GameObjectLayerReadWriter);

		[Browsable(false)]
		[XmlIgnore]
		public override IEnumerable<ISubLayer> SubLayers
		{
			// Yields each object that passes the render filters, followed right away by its own
			// sub-layers, so an object's parts come directly after it.
			get
			{
				Scene2d scene = Scene2d.Active;
				foreach (GameObjectData objData in GameObject2dList)
				{
					GameObject2d go = objData.GameObject;
					if (go.Active && go.Initialized && ShouldRenderGameObject(go, scene))
					{
						yield return go;
						IEnumerable<ISubLayer> subObjects = go.SubLayers;
						if (subObjects != null)
						{
							foreach (ISubLayer subObject in subObjects)
							{
								yield return subObject;
							}
						}
					}
				}
			}
		}

		public GameObjectGroup EditorGroup { get; set; }

		public Difficulty? EditorDifficultyFilter { get; set; }

		public bool TagGroupMode { get; set; }

		private bool CollisionBoundsDirty { get; set; }

		public Predicate<GameObject2d> EditorFilter { get; set; }

		public Rectangle? OverrideCollisionBounds
		{
			get
			{
				return _overrideCollisionBounds;
			}
			set
			{
				Rectangle? overrideCollisionBounds = _overrideCollisionBounds;
				Rectangle? rectangle = value;

				// Marks the bounds dirty only on a real change: null to a value, a value to null,
				// or two different rectangles; setting the same rectangle or null twice does
				// nothing.
				if (overrideCollisionBounds.HasValue == rectangle.HasValue ? (overrideCollisionBounds.HasValue ? (overrideCollisionBounds.GetValueOrDefault() != rectangle.GetValueOrDefault()) : false) : true)
				{
					_overrideCollisionBounds = value;
					CollisionBoundsDirty = true;
				}
			}
		}

		public override void Init()
		{
			base.Init();
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				if (!GameObject2dList[i].GameObject.Initialized)
				{
					GameObject2dList[i].GameObject.Init();
				}
			}
		}

		public override void Load()
		{
			base.Load();
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2dList[i].GameObject.Load();
			}
		}

		public override void Uninit()
		{
			base.Uninit();
			// Spawned and flagged objects go first; the loop below then clears whatever remains,
			// walking backwards so RemoveAt never skips an entry.
			ProcessRemoval(removeSpawnedObjects: true);
			if (GameObject2dList == null)
			{
				return;
			}
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
			{
				GameObjectData data = GameObject2dList[i];
				// Pooled objects are handed back through Unspawn instead of being uninitialised.
				if (data.PoolObject)
				{
					data.GameObject.Unspawn();
				}
				else if (data.GameObject.Initialized)
				{
					data.GameObject.Uninit();
				}
				GameObject2dList.RemoveAt(i);
			}
		}

		private bool CanTickGameObject(Scene2d scene, GameObject2d go)
		{
			// An object ticks only when active, wanting a tick, approved by the scene, and either
			// the scene is ready or the object ticks while the scene is not ready.
			if (go.Active && (scene.Ready || go.IsTickedWhenNotReady) && go.ShouldTick)
			{
				return scene.ShouldProcessGameObject(go);
			}
			return false;
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			if (GameObject2dList == null)
			{
				return;
			}
			// Objects added since the last frame are initialised and loaded here before any
			// filtering, even when no scene is active.
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (!go.Initialized)
				{
					go.Init();
					go.Load();
				}
			}
			if (Scene2d.Active == null)
			{
				return;
			}
			Scene2d scene = Scene2d.Active;
			_objectsToTick.Clear();
			for (int j = 0; j < GameObject2dList.Count; j++)
			{
				GameObject2d go2 = GameObject2dList[j].GameObject;
				if (CanTickGameObject(scene, go2))
				{
					_objectsToTick.Add(go2);
				}
			}
			// Every PreTick runs before any Tick, so each object's Tick sees all others already
			// pre-ticked this frame.
			foreach (GameObject2d item in _objectsToTick)
			{
				item.PreTick();
			}
			foreach (GameObject2d item in _objectsToTick)
			{
				item.Tick(deltaTime);
			}
		}

		public override void TickFreezeFrame(float deltaTime)
		{
			base.TickFreezeFrame(deltaTime);
			Scene2d scene = Scene2d.Active;
			if (GameObject2dList == null || scene == null)
			{
				return;
			}
			_objectsToTick.Clear();
			// Freeze frames skip the snapshot and pre-tick phase and tick each eligible object
			// directly.
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (CanTickGameObject(scene, go))
				{
					go.TickFreezeFrame(deltaTime);
				}
			}
		}

		public override void PostTick(float deltaTime)
		{
			base.PostTick(deltaTime);
			// Flagged objects are removed before post-ticking so none of the steps below touch
			// them.
			ProcessRemoval(removeSpawnedObjects: false);
			Scene2d scene = Scene2d.Active;
			// The scene's active state is checked on each step, so the loop stops as soon as a
			// post-tick makes the scene inactive.
			for (int i = 0; i < GameObject2dList.Count && scene.IsActive; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (!go.Active || !go.Initialized)
				{
					continue;
				}
				if (scene.ShouldProcessGameObject(go))
				{
					go.PostTick(deltaTime);
				}
				else if (go is IObjectWithBodyComponent)
				{
					RigidBody body = ((IObjectWithBodyComponent)go).BodyComponent;
					if (body != null)
					{
						body.Enabled = false;
					}
				}
			}
			foreach (GameObjectData item in GameObject2dList)
			{
				GameObject2d go2 = item.GameObject;
				if (go2.ShouldTick && scene.ShouldProcessGameObject(go2) && go2.NeedsVisibilityCheck)
				{
					go2.UpdateScreenVisibility();
				}
			}
			if (!ContextManager.Singleton.EditorMode)
			{
				Rectangle cameraBounds = CollisionLayerBounds;
				if (OverrideCollisionBounds.HasValue)
				{
					cameraBounds = OverrideCollisionBounds.Value;
				}
				for (int j = 0; j < GameObject2dList.Count; j++)
				{
					GameObject2d go3 = GameObject2dList[j].GameObject;
					// Only objects that moved, or every object after the bounds changed, are
					// checked against the camera bounds.
					if (!go3.Active || (!go3.Dirty && !CollisionBoundsDirty))
					{
						continue;
					}
					Rectangle rect = go3.GetVisibilityZone();
					// An empty visibility zone is skipped; otherwise the object is reported when
					// its zone lies wholly outside the bounds.
					if (rect != Rectangle.Empty && !cameraBounds.Contains(rect) && !cameraBounds.Intersects(rect))
					{
						go3.OnMovedOutsideScene();
					}
					if (scene.Is3D && go3.Position.Z <= -768f)
					{
						go3.OnMovedOutsideScene();
					}
				}
			}
			bool anyParentChange = true;
			// Repeats full passes until no object changes its child link, so links that depend on
			// one another settle in one frame.
			while (anyParentChange)
			{
				anyParentChange = false;
				for (int j = 0; j < GameObject2dList.Count; j++)
				{
					GameObject2d go4 = GameObject2dList[j].GameObject;
					if (go4.Active && go4.Initialized && scene.ShouldProcessGameObject(go4) && go4.UpdateChildLink())
					{
						anyParentChange = true;
					}
				}
			}
			if (NetworkManagerBase.Singleton.CurrentState == NetworkSessionState.Playing && NetworkManagerBase.Singleton.HasRemotePlayers && NetworkManagerBase.Singleton.ReceivedGameSync)
			{
				for (int j = 0; j < GameObject2dList.Count; j++)
				{
					GameObject2d go5 = GameObject2dList[j].GameObject;
					if (go5.Initialized && ((go5.Active && go5.ShouldUpdateNetwork) || go5.ForceNetworkSync))
					{
						// The forced-sync flag is cleared after writing, so a forced object is
						// sent once.
						NetworkManagerBase.Singleton.PacketMan.Write(6, go5, go5.SendReliable, null);
						go5.ForceNetworkSync = false;
					}
				}
			}
			// Cleared last, so a bounds change makes the check above cover every active object in
			// exactly one PostTick.
			CollisionBoundsDirty = false;
		}

		private void ProcessRemoval(bool removeSpawnedObjects)
		{
			if (GameObject2dList != null)
			{
				for (int i = GameObject2dList.Count - 1; i >= 0; i--)
				{
					GameObjectData data = GameObject2dList[i];
					// Keeps an entry unless it is flagged for removal or, when removing spawned
					// objects, it is not saveable.
					if (!data.ShouldBeRemoved && (!removeSpawnedObjects || data.Saveable))
					{
						continue;
					}
					if (data.PoolObject)
					{
						data.GameObject.Disposed = true;
					}
					else
					{
						data.GameObject.Uninit();
					}
					GameObject2dList.RemoveAt(i);
				}
			}
		}

		public override void RenderMinimap(Rectangle zone, float ratio)
		{
			base.RenderMinimap(zone, ratio);
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (go.Active)
				{
					go.RenderMinimap(zone, ratio);
				}
			}
		}

		public override void RenderOverlay()
		{
			// Runs unless the editor is open with this layer hidden.
			if (!ContextManager.Singleton.EditorMode || !Hidden)
			{
				Renderer renderer = Renderer.Singleton;
				Vector2 cameraPosition = -Scene2d.Active.CurrentCamera.Position2D;
				Scene2d scene = Scene2d.Active;
				for (int i = 0; i < GameObject2dList.Count; i++)
				{
					GameObject2d go = GameObject2dList[i].GameObject;
					if (go.Active && scene.ShouldProcessGameObject(go))
					{
						go.RenderOverlay();
					}
				}
			}
		}

		public bool ShouldRenderGameObject(GameObject2d gameObject, Scene2d scene)
		{
			// With an editor group set, a root group hides everything; outside tag mode, only
			// members or objects visible while editing other groups are shown.
			if (EditorGroup != null && (EditorGroup.Type == GameObjectGroup.GroupType.Root || (!TagGroupMode && !EditorGroup.Members.ContainsKey(gameObject.Id) && !gameObject.IsVisibleWhenEditingOtherGroups)))
			{
				return false;
			}
			if (EditorFilter != null && !EditorFilter(gameObject))
			{
				return false;
			}
			if (EditorDifficultyFilter.HasValue)
			{
				// Builds a one-bit mask from the filter's numeric value; e.g. value 2 gives mask
				// 4, so an object with difficulty bits 3 is hidden while one with bits 0 (no
				// difficulty) stays shown.
				uint filter = (uint)(1 << (int)EditorDifficultyFilter.Value);
				uint objDiffs = gameObject.GetDifficulties();
				if (objDiffs != 0 && filter != 0 && (objDiffs & filter) == 0)
				{
					return false;
				}
			}
			if (gameObject.EditorHidden)
			{
				return false;
			}
			return scene.ShouldProcessGameObject(gameObject);
		}

		public override void RenderDebug()
		{
			base.RenderDebug();
			if (!DebugSettings.Singleton.GameObject.Enabled)
			{
				return;
			}
			Scene2d scene = Scene2d.Active;
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (scene.ShouldProcessGameObject(go) && DebugSettings.Singleton.GameObject.ShouldShowGameObjectDebug(go))
				{
					go.RenderDebug();
				}
			}
		}

		public override void RenderDebugMultiplayer()
		{
			base.RenderDebugMultiplayer();
			Scene2d scene = Scene2d.Active;
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (scene.ShouldProcessGameObject(go))
				{
					go.RenderDebugMultiplayer();
				}
			}
		}

		public override void RenderEditor()
		{
			base.RenderEditor();
			Scene2d scene = Scene2d.Active;
			Renderer renderer = Renderer.Singleton;
			if (Hidden)
			{
				return;
			}
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (EditorGroup == null)
				{
					go.RenderEditor();
					// Without the difficulty-group option only the object is drawn; with it, each
					// required membership in a difficulty group adds a tint box 4 pixels larger
					// than the selection zone.
					if ((ContextManager.Singleton.EditorOption & ContextManager.EditorOptionType.ShowDificultyGroup) == 0)
					{
						continue;
					}
					GameObjectGroup.GroupMembership membership = null;
					foreach (GameObjectGroup group in Scene2d.Active.Groups)
					{
						if (group.Type != GameObjectGroup.GroupType.Difficulty || !group.Members.TryGetValue(go.Id, out membership) || membership.optional)
						{
							continue;
						}
						Rectangle rect = go.GetSelectionZone();
						rect.Inflate(4, 4);
						Color color = Color.White;
						// Difficulties outside these three keep white.
						switch (group.Difficulty)
						{
							case Difficulty.Easy:
								color = Color.Blue;
								break;
							case Difficulty.Normal:
								color = Color.Yellow;
								break;
							case Difficulty.Hard:
								color = Color.Red;
								break;
						}
						renderer.DrawBox(rect, Color.FromNonPremultiplied(color.R, color.G, color.B, 64), 0f);
						renderer.DrawRectangle(rect, Color.FromNonPremultiplied(color.R, color.G, color.B, 96), 0f, false);
					}
					continue;
				}
				if (EditorGroup.Type == GameObjectGroup.GroupType.Root)
				{
					continue;
				}
				Rectangle rect2 = go.GetSelectionZone();
				rect2.Inflate(4, 4);
				GameObjectGroup.GroupMembership membership2 = null;
				if (EditorGroup.Members.TryGetValue(go.Id, out membership2))
				{
					// In tag mode, required members get a green box and optional ones a purple box
					// marked "(?)".
					if (TagGroupMode)
					{
						if (!membership2.optional)
						{
							renderer.DrawBox(rect2, Color.FromNonPremultiplied(0, 255, 0, 64), 0f);
							renderer.DrawRectangle(rect2, Color.FromNonPremultiplied(0, 255, 0, 96), 0f, false);
						}
						else
						{
							renderer.DrawBox(rect2, Color.FromNonPremultiplied(127, 0, 127, 64), 0f);
							renderer.DrawRectangle(rect2, Color.FromNonPremultiplied(127, 0, 127, 96), 0f, false);
							renderer.DrawTextAligned(renderer.DebugFontID, rect2.Center.ToVector2(), "(?)", Color.White, Color.Black, Renderer.Alignment.Centered, int.MaxValue, 0);
						}
					}
				}
				else if (TagGroupMode && (scene.EditorGroupTaggingPredicate?.Invoke(go) ?? true))
				{
					renderer.DrawRectangle(rect2, Color.FromNonPremultiplied(0, 0, 0, TagGroupMode ? 128 : 64), 0f, false);
				}
				if (TagGroupMode || membership2 != null || go.IsVisibleWhenEditingOtherGroups)
				{
					go.RenderEditor();
				}
			}
			if (EditorGroup != null && scene.EditorGroupEditZone.HasValue)
			{
				Color shadowColor = ColorHelper.WithAlpha(Color.Black, 0.25f);
				Rectangle viewZone = Scene2d.Active.CurrentCamera.GetScreenZone();
				Rectangle editZone = scene.EditorGroupEditZone.Value;
				// Shades the four areas of the view around the edit zone, clamping negative sizes
				// to zero, then frames the zone in white and black.
				renderer.DrawBox(new Rectangle(viewZone.Left, viewZone.Top, Math.Max(editZone.Left - viewZone.Left, 0), viewZone.Height), shadowColor, 0f);
				renderer.DrawBox(new Rectangle(editZone.Right, viewZone.Top, Math.Max(viewZone.Width - editZone.Right, 0), viewZone.Height), shadowColor, 0f);
				renderer.DrawBox(new Rectangle(editZone.Left, viewZone.Top, editZone.Width, Math.Max(editZone.Top - viewZone.Top, 0)), shadowColor, 0f);
				renderer.DrawBox(new Rectangle(editZone.Left, editZone.Bottom, editZone.Width, Math.Max(viewZone.Height - editZone.Bottom, 0)), shadowColor, 0f);
				renderer.DrawRectangle(editZone.InflateExt(2, 2), Color.White, 0f, false);
				renderer.DrawRectangle(editZone.InflateExt(1, 1), Color.White, 0f, false);
				renderer.DrawRectangle(editZone, Color.Black, 0f, false);
			}
		}

		public override void Reset()
		{
			base.Reset();
			_objectNames.Clear();
			Scene2d scene = Scene2d.Active;
			TileLayer layer = scene.Playfield.CollisionLayer;
			Rectangle layerBounds = layer.GetLayerRect();
			// E.g. a layer rectangle at (0,0) size 1000x500 with scene offset (200,100) becomes
			// (200,100) size 1000x500.
			layerBounds.Offset(scene.Offset.ToPoint());
			CollisionLayerBounds = layerBounds;
			OverrideCollisionBounds = null;
			CollisionBoundsDirty = false;
			// Pass one drops non-saveable objects, pass two resets the saveable ones with the
			// scene attached, and pass three post-resets them, so each PostReset runs after every
			// object is reset.
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
			{
				if (!GameObject2dList[i].Saveable)
				{
					if (GameObject2dList[i].PoolObject)
					{
						GameObject2dList[i].GameObject.Unspawn();
					}
					else
					{
						GameObject2dList[i].GameObject.Uninit();
					}
					GameObject2dList.RemoveAt(i);
				}
			}
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
			{
				if (GameObject2dList[i].Saveable)
				{
					GameObject2dList[i].GameObject.Scene = scene;
					GameObject2dList[i].GameObject.Reset();
				}
			}
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
			{
				if (GameObject2dList[i].Saveable)
				{
					GameObject2dList[i].GameObject.PostReset();
				}
			}
			// Visibility is refreshed last, once all positions have been reset.
			foreach (GameObjectData item in GameObject2dList)
			{
				GameObject2d go2 = item.GameObject;
				if (go2.NeedsVisibilityCheck)
				{
					go2.UpdateScreenVisibility();
				}
			}
		}

		public GameObjectData CreateObject(string filename, Vector2 pos)
		{
			GameObjectData objData = new GameObjectData(filename);
			Scene2d.Active.AddGameObject(objData, true);
			if (objData.GameObject != null)
			{
				// Positions the object before Init, then resets in the same order as Reset so it
				// starts like a loaded object.
				objData.GameObject.Position2D = pos;
				objData.GameObject.Init();
				objData.GameObject.Reset();
				objData.GameObject.PostReset();
			}
			return objData;
		}

		public void AddGameObject(GameObject2d gameObject, bool saveable = false)
		{
			Scene2d.Active.AddGameObject(new GameObjectData(gameObject, saveable), true);
		}

		public void InsertGameObject(int index, GameObject2d gameObject, bool saveable = false)
		{
			Scene2d.Active.InsertGameObject(index, new GameObjectData(gameObject, saveable), true);
		}

		public void RemoveGameObject(GameObject2d gameObject, bool uninit = true)
		{
			GameObjectData gameObjData = Scene2d.Active.GetGameObjectDataByID(gameObject.Id);
			if (gameObjData != null)
			{
				if (uninit)
				{
					GameObject2d obj = gameObjData.GameObject;
					// Deactivated before Uninit so no pass treats it as active while it is torn
					// down.
					obj.Active = false;
					obj.Uninit();
				}
				_objectNames.Remove(gameObjData.GameObject.Name);
				GameObject2dList.Remove(gameObjData);
				Scene2d.Active.EditorNotifyGameObjectListResized();
			}
		}

		public bool IsNameInUse(GameObject2d gameObject, string name)
		{
			return _objectNames.Contains(name);
		}

		public string ValidateObjectName(GameObject2d gameObject, string name)
		{
			if (name == "")
			{
				return GenerateObjectName(gameObject);
			}
			string objName = name;
			int count = 0;
			// Appends a three-digit counter until the name is free; e.g. "Crate" in use becomes
			// "Crate_001", and if that is taken too, "Crate_002".
			bool nameInUse = IsNameAlreadyInUse(GameObject2dList, objName);
			while (nameInUse)
			{
				count++;
				nameInUse = IsNameAlreadyInUse(GameObject2dList, objName);
				if (nameInUse)
				{
					objName = $"{name}_{count:000}";
				}
			}
			return objName;
		}

		public bool IsNameAlreadyInUse(List<GameObjectData> objectList, string name)
		{
			if (objectList != null)
			{
				foreach (GameObjectData objData in objectList)
				{
					if (objData.GameObject.Name == name)
					{
						return true;
					}
				}
			}
			return false;
		}

		public string GenerateObjectName(GameObject2d gameObject)
		{
			// Falls back to the type name when the filename yields an empty name.
			string name = PathManager.GetFilename(gameObject.Filename, removeExtension: false);
			if (name == "")
			{
				name = gameObject.GetType().Name;
			}
			return ValidateObjectName(gameObject, name);
		}

		public bool IsInObjectsToTick(GameObject2d obj)
		{
			return _objectsToTick.Contains(obj);
		}

		public void LogDump()
		{
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2dList[i].GameObject?.LogDump();
			}
		}

		public void LogCrashInfo()
		{
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d go = GameObject2dList[i].GameObject;
				if (go != null && go.ShouldLogCrashInfo)
				{
					go.LogCrashInfo();
				}
			}
		}
	}
}
