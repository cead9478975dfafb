namespace ETModel
{
	public enum eShopIndex
	{
		Race = 1,
		ZoneCup,
		GodFall,
		GloryJourney,
	}

	public partial class Role
	{
		public RoleShops Shops => new RoleShops(Profile);
	}

	public class RoleShops
	{
		private readonly PlayerProfile profile;

		public RoleShops(PlayerProfile profile)
		{
			this.profile = profile;
		}

		/// <summary>
		/// The shop of an eShopIndex, null for another index.
		/// </summary>
		public PlayShop Get(int index) => Enum.IsDefined(typeof(eShopIndex), index) ? new PlayShop(profile, index) : null;
	}

	/// <summary>
	/// One of the role's shops: what it bought of each good, kept in the profile field "shops":
	/// {shop index: {good id: count}}.
	/// </summary>
	public class PlayShop
	{
		private const string Key = "shops";

		private readonly PlayerProfile profile;
		private readonly int index;

		public PlayShop(PlayerProfile profile, int index)
		{
			this.profile = profile;
			this.index = index;
		}

		/// <summary>
		/// The goods of the shop, the table "{shop}ShopConfig" (e.g. GloryJourneyShopConfig); null
		/// when the shop has no table.
		/// </summary>
		public ACategory<ShopGoodsConfig> GetGoodsCategory() => ACategory.GetCategory((eShopIndex)index + "ShopConfig") as ACategory<ShopGoodsConfig>;

		public int GetItemCount(int goodId) => Bought().QueryInt(goodId.ToString());

		/// <summary>
		/// Counts count more of the good as bought.
		/// </summary>
		public void CostBuyItem(int goodId, int count)
		{
			DData bought = Bought();
			bought.AddInt(goodId.ToString(), count);
			Save(bought);
		}

		/// <summary>
		/// The goods come again: nothing of them is bought.
		/// </summary>
		public void RefreshShopGood() => Save(new DData());

		private DData Bought() => profile.GetData(Key)?.QueryData(index.ToString()) ?? new DData();

		private void Save(DData bought) => profile.SetData(Key, profile.Part(Key, d => d.SetData(index.ToString(), bought)));
	}

	/// <summary>
	/// A good of a shop: Limit is how many a role may buy.
	/// </summary>
	public class ShopGoodsConfig : IConfig
	{
		public int Limit => QueryInt("Limit");
	}

	[ConfigAttribute(-1073741568)]
	public class GloryJourneyShopConfigCategory : ACategory<ShopGoodsConfig>
	{
		public override Type ConfigType => typeof(ShopGoodsConfig);

		public override string ConfigFile => "GloryJourneyShopConfig";
	}
}
