/*
 * Holds one debug-settings object per subsystem, reachable through a static accessor, and runs an
 * asset-reload check about once per unit of deltaTime from Tick. Reload forwards only to the
 * game-object settings, while Init and CheckAssetReload are empty hooks for subclasses.
 */
using PropertyChanged;
using System.ComponentModel;


namespace CalteRia
{
	

	public class DebugSettings : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Backing store for Singleton, protected so a derived class can assign its own instance.
		/// </summary>
		protected static DebugSettings _singleton;

		
		public PhysicDebugSettings Physic { get; set; } = new PhysicDebugSettings();
		public CameraDebugSettings Camera { get; set; } = new CameraDebugSettings();
		public MultiplayerDebugSettings Multiplayer { get; set; } = new MultiplayerDebugSettings();
		public NetworkDebugSettings Network { get; set; } = new NetworkDebugSettings();
		public GameObjectDebugSettings GameObject { get; set; } = new GameObjectDebugSettings();
		public PlayfieldDebugSettings Playfield { get; set; } = new PlayfieldDebugSettings();
		public SavegameDebugSettings Savegame { get; set; } = new SavegameDebugSettings();
		public StatDebugSettings Stats { get; set; } = new StatDebugSettings();
		public GeneralDebugSettings General { get; set; } = new GeneralDebugSettings();
		public LogOutputDebugSettings LogOutput { get; set; } = new LogOutputDebugSettings();
		public AudioDebugSettings Audio { get; set; } = new AudioDebugSettings();

		
		public bool CheatManagerDisplayActivations { get; set; } = true;


		public static DebugSettings Singleton
		{
			get { return _singleton; }
		}

		public virtual void Init()
		{
		}

		public virtual void Reload()
		{
			GameObject.Reload();
		}


		/// <summary>
		/// Countdown to the next CheckAssetReload, starting at 1 in deltaTime units.
		/// </summary>
		private float _timer = 1f;

		public virtual void Tick(float deltaTime)
		{
			_timer -= deltaTime;
			// The test is strict. With deltaTime 0.4 the timer goes 0.6, 0.2, -0.2, so the check
			// runs on the third tick, and resetting to exactly 1 discards the 0.2 overshoot.
			if (_timer < 0f)
			{
				_timer = 1f;
				CheckAssetReload();
			}
		}


		public virtual void CheckAssetReload()
		{
		}
	}
}
