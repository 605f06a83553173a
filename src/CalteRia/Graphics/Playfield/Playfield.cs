/*
 * Keeps an ordered layer list whose entry 0 is the collision tile layer, and passes each
 * lifecycle, tick and render call on to every layer in list order. Tile layers that auto-generate
 * collisions are merged into the collision layer through their tileset's collision table. When
 * Is3D is set, a per-tile heightmap is built from the collision layer's wall and diagonal masks.
 * GetHeightAtPos, GetPlayfieldFlagAtPos and FindRandomFloorPositionInView read that heightmap.
 * InitLayers has to run before Init outside editor mode, because Init inserts the colour overlays
 * into the game object layer that InitLayers finds or creates.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Physic;
using CalteRia.Context;
using CalteRia.GameObject;
using Microsoft.Xna.Framework.Input;
using CalteRia.Data;
using CalteRia.Helper;
using CalteRia.Utilities;
using CalteRia.Scene;
using NLog;

namespace CalteRia.Graphics.Playfield
{
	[XmlInclude(typeof(TileLayer))]
	[XmlInclude(typeof(Layer))]
	[XmlInclude(typeof(GameObjectLayer))]
	public class Playfield
	{
		/// <summary>
		/// Tileset path given to the collision layer; the binary reader also compares a leading
		/// tile layer against it to decide whether to keep that layer.
		/// </summary>
		public const string COLLISION_KIT = "Editor\\collisionkit";

		/// <summary>
		/// Set only by InitLayers, so it stays null, and GOLayer returns null, until InitLayers has
		/// run.
		/// </summary>
		private GameObjectLayer _gameObjectLayer;
		private List<Layer> _layerList = new List<Layer>();
		/// <summary>
		/// Distinct tilesets used by the tile layers, rebuilt by PopulateTilesets, so a tileset
		/// shared by several layers is ticked once per frame.
		/// </summary>
		private List<Tileset> _tilesets = new List<Tileset>();

		/// <summary>
		/// Kept out of XML; Init inserts both overlays into the game object layer at runtime when
		/// not in editor mode.
		/// </summary>
		[XmlIgnore]
		public ColorOverlayGameObject BackgroundColorOverlay{get;set;} = new ColorOverlayGameObject(){Name = "OVERLAY_BackgroundColorOverlay", RenderPriority = new RenderPriorityID("BackgroundFlash") };
		
		[XmlIgnore]
		public ColorOverlayGameObject ForegroundColorOverlay {get;set;} = new ColorOverlayGameObject(){Name = "OVERLAY_ForegroundColorOverlay", RenderPriority = new RenderPriorityID("AboveForegroundVFX") };

		/// <summary>
		/// Created lazily by Init at the game resolution and handed to the render list; Uninit
		/// clears the reference so the next Init creates a new one.
		/// </summary>
		RenderTarget2D _shadowRenderTarget = null;
		RenderList _renderList = new RenderList();

		/// <summary>
		/// Leaves the layer list empty, so layers must come from deserialized data or be inserted
		/// before CollisionLayer is used.
		/// </summary>
		public Playfield()
		{
		}
		public Playfield(bool isNew)
		{
			if(isNew)
			{
				// A new playfield gets its collision layer at index 0, which CollisionLayer and
				// Render depend on.
				InsertSpecialTileLayer(0, "Collision", COLLISION_KIT);
			}
		}

		public List<Layer> LayerList	{ get { return _layerList; } }

		/// <summary>
		/// Assumes entry 0 is a TileLayer; the cast throws if it is a GameObjectLayer, and the
		/// indexer throws if the list is empty.
		/// </summary>
		[XmlIgnore]
		public TileLayer CollisionLayer { get { return (TileLayer)LayerList[0]; } }

		[XmlIgnore]
		public GameObjectLayer GOLayer	{ get { return _gameObjectLayer; } }

		public bool HasMiniMap { get; set; }

		/// <summary>
		/// Indexed [row][column] with the collision layer's dimensions once generated; null until
		/// GenerateHeightMap runs or the reader fills it.
		/// </summary>
		public HeightmapInfo[][] Heightmap { get; set; }

		[XmlIgnore]
		public bool FreezeTileAnimations { get; set; }      //Needed for game menu

		[XmlIgnore]
		public bool HideOverlayLayer { get; set; }          //Editor only.  Needed for our editor to be able to turn off the overlay layer for screen captures.

		[Browsable(false)]
		[XmlIgnore]
		public bool ShadowsEnabled { get { return _renderList.ShadowsEnabled; } set { _renderList.ShadowsEnabled = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public bool DisablePitRendering { get; set; }		//Used to hide the pit tiles in foreground layers in level select game
		public bool Is3D { get { return _renderList.Is3D; } set { _renderList.Is3D = value; } }
		
		//-------------------------------------------------------------------------
		public Layer GetLayer(int layerIndex)
		{
			// Out-of-range indices, negative ones included, give null instead of throwing.
			if (layerIndex >= 0 && layerIndex < LayerList.Count)
				return LayerList[layerIndex];

			return null;
		}

		//-------------------------------------------------------------------------
		public TileLayer GetTileLayer(int layerIndex)
		{
			Layer l = GetLayer(layerIndex);
			// Null both for an out-of-range index and for a layer that is not a TileLayer.
			return l is TileLayer ? (TileLayer)l : null;
		}

		//-------------------------------------------------------------------------
		public virtual void Init()
		{
			// The target is created once and reused on later Init calls until Uninit clears it.
			if(_shadowRenderTarget == null)
			{
				Vector2 res = EngineSettings.Singleton.GameResolution;
				_shadowRenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)res.X, (int)res.Y, false, 
					SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				_renderList.ShadowRenderTarget = _shadowRenderTarget;
			}

			// Editor handles init of these on its own, and it gets upset with the actions tag if this code is allowed to run
			if( ContextManager.Singleton.EditorMode == false )
			{
				// Both go to index 0, so the foreground overlay, inserted second, ends up ahead of
				// the background overlay in the game object layer.
				GOLayer.InsertGameObject( 0, BackgroundColorOverlay, true );
				GOLayer.InsertGameObject( 0, ForegroundColorOverlay, true );
			}

			// Each layer is initialised first; the collision tile layer is then flagged hidden.
			for(int i = 0;i < LayerList.Count; ++i)
			{
				LayerList[i].Init();

				if(LayerList[i] is TileLayer)
				{
					var layer = (TileLayer)LayerList[i];
					if(layer != null && layer == CollisionLayer)
					{
						layer.Hidden = true;
					}
				}
			}
			// Runs after the layer Init calls because it collects tilesets from the tile layers'
			// Tileset property.
			PopulateTilesets();

			FreezeTileAnimations = false;
			// Ticks every collected tileset once with zero elapsed time.
			UpdateTilesets(0);

			if(Is3D)
			{
				// The heightmap comes from the collision layer, so collision data must be in place
				// before this point.
				GenerateHeightMap();
				ShadowsEnabled = true;
			}
		}

		//-------------------------------------------------------------------------
		public TileLayer InsertSpecialTileLayer(int index, string description, string tilesetPath)
		{
			TileLayer tileLayer		= new TileLayer( true );
			tileLayer.TilesetFilename	= tilesetPath;
			tileLayer.Description		= description;
			// Later layers shift up by one; inserting at 0 makes the new layer the collision
			// layer.
			LayerList.Insert(index, tileLayer);
			return tileLayer;
		}

		//-------------------------------------------------------------------------
		private void PopulateTilesets()
		{
			// A tileset already in the list is skipped, so each shared tileset is reset and stored
			// once.
			_tilesets.Clear();
			for ( int i = 0; i < LayerList.Count; i++ )
			{
				Layer layer = LayerList[i];
				if (LayerList[i] is TileLayer)
				{
					Tileset tileset = ((TileLayer)layer).Tileset;
					if (tileset != null && !_tilesets.Contains(tileset))
					{
						tileset.Reset();
						_tilesets.Add(tileset);
					}
				}
			}
		}

		/// <summary>
		/// Specialized per game
		/// </summary>
		public virtual void InitLayers()
		{
			// If several game object layers exist, the last one in the list is kept.
			for(int i = 0; i<LayerList.Count; ++i)
			{
				if(LayerList[i] is GameObjectLayer)
				{
					GameObjectLayer l = (GameObjectLayer)LayerList[i];
					_gameObjectLayer = l;
				}
			}
			// With none found, a new one is appended at the end of the list.
			if(_gameObjectLayer == null)
			{
                _gameObjectLayer = new GameObjectLayer();
				_gameObjectLayer.Description = "Game Object Layer";					            
				LayerList.Add(_gameObjectLayer);
			}
		}

		//-------------------------------------------------------------------------------
		public virtual void Load()
		{
			for(int i=0; i<LayerList.Count; ++i)
			{
				LayerList[i].Load();
			}
		}

		//-------------------------------------------------------------------------
		public virtual void Tick(float deltaTime)
		{
			// Layers tick before tilesets; freezing stops tile animation but not layer ticks.
			for(int i=0; i<LayerList.Count; ++i)
				LayerList[i].Tick(deltaTime);

			if(!FreezeTileAnimations)
                UpdateTilesets(deltaTime);
		}

		//-------------------------------------------------------------------------
		public virtual void TickFreezeFrame(float deltaTime)
		{
			// Tilesets are not ticked here, so tile animation holds still during a freeze frame.
			for(int i=0; i<LayerList.Count; ++i)
				LayerList[i].TickFreezeFrame(deltaTime);
		}

		//-------------------------------------------------------------------------
		public void UpdateTilesets( float deltaTime )
		{
			foreach(var tileset in _tilesets)
			{
				tileset.Tick(deltaTime);
			}
		}

		//-------------------------------------------------------------------------
		public virtual void PostTick(float deltaTime)
		{
			for(int i=0; i<LayerList.Count; ++i)
				LayerList[i].PostTick(deltaTime);
		}

		//-------------------------------------------------------------------------
		public virtual void Uninit()
		{
			for(int i=0; i<LayerList.Count; ++i)
			{
				LayerList[i].Uninit();
			}

			_shadowRenderTarget = null;
		}

		//-------------------------------------------------------------------------
		public virtual void Reset()
		{
			// Tilesets are not reset here; ResetTilesets does that separately.
			FreezeTileAnimations	= false;
			HideOverlayLayer		= false;

			for(int i=0; i<LayerList.Count; ++i)
			{
				LayerList[i].Reset();
			}
		}

		//-------------------------------------------------------------------------
		public void ResetTilesets()
		{
			foreach (var tileset in _tilesets)
			{
				tileset.Reset();
			}

			// After the reset, the collision layer and, for 3D playfields, the heightmap are
			// rebuilt.
			UpdateCollision();
		}

		/// <summary>
		/// Returns Vector3.Zero when there is no active scene, playfield or camera, or when no
		/// column in view has a floor span.
		/// </summary>
		public Vector3 FindRandomFloorPositionInView(short maxFloorHeight = short.MaxValue, float paddingX = 0.0f, float paddingY = 0.0f)
		{
			if(Scene2d.Active == null || Scene2d.Active.Playfield == null)
			{
				return Vector3.Zero;
			}

			Rectangle zone = Rectangle.Empty;
			if(Scene2d.Active.CurrentCamera != null)
			{
				zone = Scene2d.Active.CurrentCamera.GetScreenZone();
				zone.Inflate((int)paddingX, (int)paddingY);
			}
			else
			{
				return Vector3.Zero;
			}
			
			TileLayer layer = CollisionLayer;

			// Picks a random column in the padded view, then walks one tile per attempt to the
			// right, wrapping at the right edge, for at most width / TileScale columns.
			int xPos = zone.X + SyrirenMath.GetRandom(0, zone.Width);

			int numColumnsToCheck = (int)((float)zone.Width / (float)layer.TileScale);
			Vector2 scanPos = new Vector2(xPos, zone.Bottom);
			while(numColumnsToCheck > 0)
			{
				scanPos.Y = zone.Bottom;

				float minY = zone.Bottom - paddingY;
				float maxY = zone.Top + paddingY;
				// Climbs from the view bottom one tile at a time while the height stays below
				// maxFloorHeight; the first taller tile sets maxY one tile below it, which ends
				// the climb. Example: TileScale 16, bottom 480, a tall tile at 400 gives maxY 416,
				// so Y is picked between 416 and 480.
				while(scanPos.Y > maxY)
				{
					if(GetHeightAtPos(scanPos).Height < maxFloorHeight)
						scanPos.Y -= layer.TileScale;
					else
						maxY = scanPos.Y + layer.TileScale;
				}

				// A floor span exists only if the climb stopped below the bottom limit; the Z
				// value is the heightmap height at the chosen point.
				if(minY > maxY)
				{
					//We have a floor to the screen bottom
					Vector3 worldPos = new Vector3(scanPos.X, SyrirenMath.GetRandom(maxY, minY), 0.0f);
					
					var info = GetHeightAtPos(SyrirenMath.ToVector2(worldPos));
					return worldPos.WithZ((float)info.Height);
				}

				//As a last resort scan horizontally to find an alternative spot
				scanPos.X += layer.TileScale;
				if(scanPos.X > zone.Right)
					scanPos.X -= zone.Width;

				numColumnsToCheck--;
			}
			return Vector3.Zero;
		}
		
		//-------------------------------------------------------------------------
		public Vector2 GetMainLayerPosRatio(GameCamera2d camera)
		{
			if( camera != null)
			{
				Vector2 cameraPos		= SyrirenMath.Truncate(camera.Position2D);
				Vector2 cameraSize		= camera.Size / camera.Zoom;
				Vector2 mapLayerSize	= CollisionLayer.Size * CollisionLayer.TileScale;

				Vector2 cameraMinPos	= Vector2.Zero;
				Vector2 diff			= (mapLayerSize - cameraSize);
				if(diff.X != 0.0f)
					cameraMinPos.X = cameraPos.X / diff.X;
				if(diff.Y != 0.0f)
					cameraMinPos.Y = cameraPos.Y / diff.Y;

				return cameraMinPos;
			}

			return Vector2.Zero;
		}

		//-------------------------------------------------------------------------
		public virtual void Render()
		{
			// Clearing, filling and drawing the shared render list happen under one lock, so two
			// Render calls cannot interleave on it.
			lock (_renderList)
			{
				_renderList.Clear();
				// Starts at 1, so the collision layer stays out of the render list; it is drawn
				// afterwards on its own.
				for ( int i = 1; i < LayerList.Count; ++i )
				{
					_renderList.AddLayer( LayerList[i] );
				}
				_renderList.AddShadowLayer();
				_renderList.Render();

				// The collision layer is drawn last, on top, at alpha 192 of 255.
				CollisionLayer.ColorTint = Color.FromNonPremultiplied(255, 255, 255, 192);
				CollisionLayer.Render();
			}
		}

		//-------------------------------------------------------------------------
		public void RenderOverlay()
		{
			// Needs an active scene with a camera; there is no null check here.
			GameCamera2d camera = Scene2d.Active.CurrentCamera;
			
			Renderer renderer = Renderer.Singleton;

			Vector2 positionRender = -(SyrirenMath.GetFloor(camera.Position2D));

			// Ends the current batch and restarts it with the last flag set to true for the
			// overlay, then restarts it again with the flag set to false.
			renderer.End();
			renderer.Begin(false, positionRender, camera.RenderViewport, 1.0f, true);

			if(!HideOverlayLayer)
			{
				GOLayer.RenderOverlay();
			}

			renderer.End();
			renderer.Begin(false, positionRender, Scene2d.Active.CurrentCamera.RenderViewport, 1.0f, false);
		}

		//-------------------------------------------------------------------------
		public void RenderMinimap(Rectangle zone, float ratio)
		{
			for (int i = 0; i < LayerList.Count; i++)
			{
				LayerList[i].RenderMinimap(zone, ratio);
			}
		}

		//-------------------------------------------------------------------------
		public void RenderDebug()
		{
			// Render debug info for each layer
			for(int i=0; i<LayerList.Count; ++i)
				LayerList[i].RenderDebug();
		}

		public void RenderDebugMultiplayer()
		{
			// Render debug info for each layer
			for(int i = 0; i < LayerList.Count; ++i)
				LayerList[i].RenderDebugMultiplayer();
		}

		//-------------------------------------------------------------------------
		public void RenderEditor()
		{
			for(int i=0; i<LayerList.Count; ++i)
				LayerList[i].RenderEditor();
		}
                     
        /// <summary>
        /// Only the upper bound is asserted. Deleting index 0 makes the next layer the collision
        /// layer. Collision is rebuilt afterwards.
        /// </summary>
        public void DeleteLayer(int layerId)
        {
            Assert.Throw(layerId < LayerList.Count, "Trying to delete invalid layer");

			LayerList.RemoveAt(layerId);

            UpdateCollision();
        }

		/// <summary>
		/// True if any tile layer, the collision layer included, has AutoGenerateCollisions set.
		/// </summary>
		public bool GetCollisionsAutogenerated()
		{
			TileLayer collisionLayer = CollisionLayer;
			foreach (var layer in LayerList)
			{
				if (layer is TileLayer && ((TileLayer)layer).AutoGenerateCollisions)
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------------------------
		public void UpdateCollision()
		{
			// With no auto-generating layer, the collision tiles are left alone; the heightmap is
			// still rebuilt for 3D playfields.
			if (GetCollisionsAutogenerated())
			{
				TileLayer collisionLayer = CollisionLayer;
				// The collision size becomes the per-axis maximum of the contributing layers.
				// Example: 40x30 and 60x20 give 60x30.
				collisionLayer.Size = Vector2.Zero;

				foreach (var layer in LayerList)
				{
					if (layer is TileLayer)
					{
						TileLayer tileLayer = (TileLayer)layer;
						if (!tileLayer.IsInitalized)
						{
							//Editor saving them out sometimes unititalized.  Call Init to fix them up for saving
							tileLayer.Init();
						}

						if (tileLayer.AutoGenerateCollisions && tileLayer.Tileset != null && tileLayer.Tileset.Info.Collisions != null)
						{
							collisionLayer.Size = Vector2.Max(collisionLayer.Size, tileLayer.Size);
						}
					}
				}

				// Every collision tile is cleared to 0 first, so only the current contributions
				// remain.
				Tile[][] collisionTileMap = collisionLayer.TileMap;
				for (int y = 0; y < collisionLayer.Height; ++y)
					for (int x = 0; x < collisionLayer.Width; ++x)
						collisionTileMap[y][x].TileID = 0;

				// Layers are applied in list order; a later layer overwrites an earlier one
				// wherever it has a nonzero collision, and zero never erases.
				foreach (var layer in LayerList)
				{
					if (layer is TileLayer)
					{
						TileLayer tileLayer = (TileLayer)layer;
						if (tileLayer.AutoGenerateCollisions && tileLayer.Tileset != null && tileLayer.Tileset.Info.Collisions != null)
						{
							TilesetInfo tilesetInfo = tileLayer.Tileset.Info;
							Tile[][] tileMap = tileLayer.TileMap;
							int width = tileLayer.Width;
							int height = tileLayer.Height;

							for (int y = 0; y < height; ++y)
							{
								for (int x = 0; x < width; ++x)
								{
									int collisionTile = tileMap[y][x].TileID - 1; //Offset by 1 because 0 (on disk) value is a blank tile.
																				  //Look up if there is a colliding tile in the tileset, and if this spot on the playfield is a collision spot.
																				  //Write out if there is a collision on our map

									ushort collision = collisionTile < 0 || collisionTile >= tilesetInfo.Collisions.Length ? (ushort)0 : (ushort)tilesetInfo.Collisions[collisionTile];

									if (collision > 0)
									{
										collisionTileMap[y][x].TileID = collision;
										// The source tile's Effect is copied along with its
										// collision value.
										collisionTileMap[y][x].Effect = tileMap[y][x].Effect;
									}
								}
							}
						}
					}
				}
			}

			if (Is3D)
			{
				GenerateHeightMap();
			}
		}

		//-------------------------------------------------------------------------
		private void GenHeightMapColumn(int x)
		{
			TileLayer layer = CollisionLayer;

			// start at bottom
			short lastHeight = 0;
			int y = layer.Height - 1;
			int yHmap = y;

			// short.MaxValue marks a rise that reached the top row, and the walk stops there.
			while (lastHeight != short.MaxValue && y > 0)
			{
				short heightOffset;
				int tileDepth;
				PlayfieldFlag diagonalMask;

				FindHeight(layer, x, y, out heightOffset, out tileDepth, out diagonalMask);

				if (heightOffset == short.MaxValue)
				{
					lastHeight = heightOffset;
				}
				else
				{
					lastHeight += heightOffset;
				}

				for (; tileDepth > 0; tileDepth--)
				{
					if (heightOffset == 0 || diagonalMask != PlayfieldFlag.NONE)
					{
						Tile tile = layer.TileMap[yHmap][x];
						var heightmapInfo = Heightmap[yHmap][x];

						if (tile.Mask == PlayfieldFlag.PIT)
						{
							// Pit tiles get a fixed height of -768 and keep the surrounding height
							// in PitDetectionHeight.
							heightmapInfo.Height = -768;
							heightmapInfo.PitDetectionHeight = lastHeight;
							heightmapInfo.Flag = PlayfieldFlag.PIT;
						}
						else
						{
							heightmapInfo.Height = lastHeight;
							heightmapInfo.Flag = diagonalMask | PlayfieldFlag.FLOOR;
						}

						yHmap--;
						// Clearing the mask after one write means a diagonal run fills only one
						// heightmap row.
						diagonalMask = PlayfieldFlag.NONE;
					}

					// ScreenSpaceHeight is stored per screen row, including wall rows that take no
					// heightmap row.
					Heightmap[y][x].ScreenSpaceHeight = lastHeight;

					y--;
				}
			}

			// Heightmap rows left unfilled above the walk take the last height reached.
			for (int yTop = 0; yTop <= yHmap; yTop++)
			{
				Tile tile = layer.TileMap[yTop][x];
				var heightmapInfo = Heightmap[yTop][x];

				if (tile.Mask == PlayfieldFlag.PIT)
				{
					heightmapInfo.Height = -768;
					heightmapInfo.PitDetectionHeight = lastHeight;
					heightmapInfo.Flag = PlayfieldFlag.PIT;
				}
				else
				{
					heightmapInfo.Height = lastHeight;
					heightmapInfo.Flag = PlayfieldFlag.FLOOR;
				}
			}
		}

		//-------------------------------------------------------------------------
		private void GenerateHeightMap()
		{
			TileLayer layer = CollisionLayer;

			Heightmap = new HeightmapInfo[layer.Height][];

			for (int h = 0; h < layer.Height; h++)
			{
				Heightmap[h] = new HeightmapInfo[layer.Width];
				for (int w = 0; w < Heightmap[h].Length; w++)
					Heightmap[h][w] = new HeightmapInfo();
			}

			for (int width = 0; width < layer.Width; ++width)
				GenHeightMapColumn(width);
		}

		//-------------------------------------------------------------------------
		private void FindHeight(TileLayer layer, int x, int y, out short heightOffset, out int tileDepth, out PlayfieldFlag diagonalMask)
		{
			Tile tile = layer.TileMap[y][x];

			heightOffset = 0;
			tileDepth = 0;
			diagonalMask = PlayfieldFlag.NONE;

			if ((tile.Mask & PlayfieldFlag.WALL) != 0)
			{
				while (y > 0 && (tile.Mask & PlayfieldFlag.WALL) != 0)
				{
					y--;
					tileDepth++;
					tile = layer.TileMap[y][x];

					heightOffset += (short)layer.TileScale;
				}
			}
			else if ((tile.MaskWithFlip & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) != 0)
			{
				// Wall tests use Mask, while diagonal tests use MaskWithFlip, so flipped diagonal
				// tiles report their flipped direction.
				diagonalMask = tile.MaskWithFlip & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL);

				// we have a diagonal mask, count these up
				while (y > 0 && (tile.MaskWithFlip & diagonalMask) != 0)
				{
					y--;
					tileDepth++;
					tile = layer.TileMap[y][x];
				}

				heightOffset = (short)(layer.TileScale * (tileDepth - 1));
			}
			else
			{
				while (y > 0 && (tile.Mask & (PlayfieldFlag.WALL | PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) == 0)
				{
					y--;
					tileDepth++;
					tile = layer.TileMap[y][x];
				}
			}

			// A rising run that reaches row 0 is reported as short.MaxValue.
			if (y <= 0 && heightOffset > 0)
				heightOffset = short.MaxValue;
		}

		//-------------------------------------------------------------------------
		public PlayfieldFlag GetPlayfieldFlagAtPos(Vector2 pos)
		{
			return GetPlayfieldFlagAtPos((int)pos.X, (int)pos.Y);
		}

		//-------------------------------------------------------------------------
		public PlayfieldFlag GetPlayfieldFlagAtPos(int pixelX, int pixelY)
		{
			// Non-3D playfields, or ones with no heightmap, report every position as FLOOR.
			if (!Is3D || CollisionLayer == null || Heightmap == null)
				return PlayfieldFlag.FLOOR;

			TileLayer layer = CollisionLayer;
			// Positions off the map are clamped to the nearest edge tile.
			int y = SyrirenMath.Clamp(pixelY / layer.TileScale, 0, Heightmap.Length - 1);

			if (Heightmap.Length == 0)
				return PlayfieldFlag.NONE;

			int x = SyrirenMath.Clamp(pixelX / layer.TileScale, 0, Heightmap[y].Length - 1);

			if (Heightmap[y].Length == 0)
				return PlayfieldFlag.NONE;

			return Heightmap[y][x].Flag;
		}

		//-------------------------------------------------------------------------
		public HeightmapInfo GetHeightAtPos(Vector2 pos)
		{
			if (!Is3D || CollisionLayer == null || Heightmap == null)
				return HeightmapInfo.Invalid;

			TileLayer layer = CollisionLayer;

			if (Heightmap.Length == 0)
				return HeightmapInfo.Invalid;

			Vector2 xyPos = ConvertPosToHeightMapTile(new Vector2(pos.X, pos.Y));
			int xTile = (int)xyPos.X;
			int yTile = (int)xyPos.Y;

			if (Heightmap[yTile].Length == 0)
				return HeightmapInfo.Invalid;

			HeightmapInfo heightInfo = Heightmap[yTile][xTile];

			// The last row has no row below it, so it skips the diagonal split.
			if (yTile < Heightmap.Length - 1)
			{
				// The tile is split along its top-left to bottom-right diagonal. Points right of
				// the line use this tile's info, and the rest use the row below. Example:
				// TileScale 16, tile (2,3), pos (45,52) gives xLine 36, which is less than 45, so
				// this tile is used.
				if ((heightInfo.Flag & PlayfieldFlag.DIAGONAL_TL_BR) != 0)
				{
					HeightmapInfo bottomHeightInfo = Heightmap[yTile + 1][xTile];
					Vector2 tileTopLeft = new Vector2(xTile * layer.TileScale, yTile * layer.TileScale);
					Vector2 tileDiagonal = tileTopLeft.Offset(layer.TileScale, layer.TileScale) - tileTopLeft;
					float xLine = (pos.Y - tileTopLeft.Y) / tileDiagonal.Y * tileDiagonal.X + tileTopLeft.X;
					if (xLine < pos.X)
						return heightInfo;
					else
						return bottomHeightInfo;
				}
				else if ((heightInfo.Flag & PlayfieldFlag.DIAGONAL_TR_BL) != 0)
				{
					// The tile is split along its bottom-left to top-right diagonal. Points left
					// of the line use this tile's info, and the rest use the row below.
					HeightmapInfo bottomHeightInfo = Heightmap[yTile + 1][xTile];
					Vector2 tileBottomLeft = new Vector2(xTile * layer.TileScale, (yTile + 1) * layer.TileScale);
					Vector2 tileDiagonal = tileBottomLeft.Offset(layer.TileScale, -layer.TileScale) - tileBottomLeft;
					float xLine = (pos.Y - tileBottomLeft.Y) / tileDiagonal.Y * tileDiagonal.X + tileBottomLeft.X;
					if (xLine > pos.X)
						return heightInfo;
					else
						return bottomHeightInfo;
				}
			}

			return heightInfo;
		}

		//-------------------------------------------------------------------------
		public float GetScreenSpaceHeightAtPos(Vector2 pos)
		{
			if (Heightmap != null && Is3D)
			{
				TileLayer layer = CollisionLayer;
				int xTile = (int)(pos.X / layer.TileScale);
				int yTile = (int)(pos.Y / layer.TileScale);

				// Positions outside the layer give 0 here instead of being clamped.
				if (xTile >= 0 && yTile >= 0 && xTile < layer.Width && yTile < layer.Height)
				{
					return Heightmap[yTile][xTile].ScreenSpaceHeight;
				}
			}

			return 0.0f;
		}

		//-------------------------------------------------------------------------
		public Vector2 ConvertPosToHeightMapTile(Vector2 pos)
		{
			TileLayer layer = CollisionLayer;
			Vector2 xyPos = Vector2.Zero;

			int layerYDelta = layer.Height * layer.TileScale;
			xyPos.Y = SyrirenMath.Clamp(layer.Height - (int)Math.Ceiling((layerYDelta - pos.Y) / layer.TileScale), 0, Heightmap.Length - 1);
			xyPos.X = SyrirenMath.Clamp((int)pos.X / layer.TileScale, 0, Heightmap[(int)xyPos.Y].Length - 1);

			return xyPos;
		}

		/// <summary>
		/// Does nothing before InitLayers has set the game object layer.
		/// </summary>
		public void LogDump()
		{
			if(GOLayer != null)
			{
				GOLayer.LogDump();
			}
		}

		public void LogCrashInfo()
		{
			if (GOLayer != null)
			{
				GOLayer.LogCrashInfo();
			}
		}
	}
}
