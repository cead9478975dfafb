namespace ETModel
{
	/// <summary>
	/// This game server's world; Game is its server-wide state, loaded from Redis at start.
	/// </summary>
	public class GameWorld : SingleComponent<GameWorld>
	{
		public static GameWorld I => Instance;

		public GameWorldData Game;

		protected override void OnDisposed()
		{
			Game?.Dispose();
			Game = null;
			base.OnDisposed();
		}
	}

	/// <summary>
	/// The server-wide game state of the dist, in the Redis hash GameWorld:{DistId}:profile.
	/// </summary>
	public class GameWorldData : DistGameplayDomain
	{
		public const string ProfileKey = "profile";

		public GameWorldProfile Profile;

		protected override string[] DataKeys => new[] { ProfileKey };

		public GameWorldData() : base(nameof(GameWorld))
		{
		}

		protected override void Import(DData data)
		{
			Profile = AddDObject(new GameWorldProfile(this, data));
		}
	}

	public class GameWorldProfile : AGameplayObject
	{
		public override string DataKey => GameWorldData.ProfileKey;

		/// <summary>
		/// The highest trial tower storey whose first-arrival board is full, per mode.
		/// </summary>
		public int TrialRankMaxStoreySingle
		{
			get => GetInt("trialRankMaxStoreySingle");
			set => SetInt("trialRankMaxStoreySingle", value);
		}

		public int TrialRankMaxStoreyAll
		{
			get => GetInt("trialRankMaxStoreyAll");
			set => SetInt("trialRankMaxStoreyAll", value);
		}

		public GameWorldProfile(DDomain domain, DData db = null) : base(domain, db)
		{
		}
	}
}
