/*
 * Calls the static HeroDrillRules (R) and HeroDrillPresentationRules (P) against the loaded config
 * tables and a throwaway Role. Themes are made through role.Themes.New with the fixed Start as
 * their start, so progress keys can be written out in full. The rule tests check the hero pool
 * order, view and claim bit masks, the run-scoped keys, snapshot matching, skin-trial lookup and
 * rule validation. The presentation tests check rule matching and skill filtering. Only the tests
 * that need a role go through fixture.Run; the pure table checks run directly.
 */
using ETHotfix;
using ETModel;
using Xunit;
using R = ETHotfix.HeroDrillRules;
using P = ETHotfix.HeroDrillPresentationRules;

namespace Tests
{
	/// <summary>
	/// The hero drill rules answer from Config/Theme/HeroDrill*, the unit tables and a role's
	/// display theme (activity 2120 of kind 2110).
	/// </summary>
	[Collection("Program")]
	public class HeroDrillTests
	{
		/// <summary>
		/// Used as each theme's "start" and embedded in progress keys, as the Key assertion shows.
		/// </summary>
		private const long Start = 1704067200;

		private readonly ProgramFixture fixture;

		public HeroDrillTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Loads a role under a random "hd" id on the game thread. Returning true only satisfies
		/// Run's value-returning form.
		/// </summary>
		private Task WithRole(Action<Role> test) => this.fixture.Run(async () =>
		{
			test(await Role.LoadAsync("hd" + Random.Shared.Next(1000000, int.MaxValue)));
			return true;
		});

		private static Theme NewTheme(Role role, int id, int type = 2110, long end = 4102444800) =>
			(Theme)role.Themes.New(id.ToString(), new DData("id", id, "type", type, "start", Start, "end", end));

		private static HeroDrillHeroConfig Hero(int id) => HeroDrillHeroConfigCategory.Instance.Get(id);

		[Fact]
		public void PoolHoldsTheValidHeroesBySortThenId()
		{
			// The pool is ordered by Sort and then by Id, so hero 2 comes before hero 1.
			Assert.Equal(new[] { 2, 1, 3 }, R.Heroes(1).Select(h => h.Id));
			Assert.Null(R.Items(5));
			Assert.Equal(Enumerable.Range(1, 6), R.Items(2).Select(i => i.Order));
			// Drill 2 has six items, so its complete mask is 2^6 − 1 = 63. Drill 5 has no items
			// and gets 0.
			Assert.Equal(63, R.GetCompleteMask(2));
			Assert.Equal(0, R.GetCompleteMask(5));
			Assert.True(R.IsComplete(1, 31));
			// 31 sets all five of hero 1's item bits; 15 leaves out the fifth.
			Assert.False(R.IsComplete(1, 15));
			Assert.False(R.IsComplete(5, 0));
			Assert.False(R.Mapping(2121).Enabled);
		}

		[Fact]
		public Task ViewsCountInTheirRunAndClaimsInEveryRun() => WithRole(role =>
		{
			Assert.False(R.Available(NewTheme(role, 2121)));
			// The same id and type, but an end only 60 seconds after Start, which is expected to
			// make the theme unavailable.
			Assert.False(R.Available(NewTheme(role, 2120, 2110, Start + 60)));
			Assert.False(R.Available(NewTheme(role, 2120, 2102)));
			var theme = (ThemeDisplay)NewTheme(role, 2120);
			Assert.True(R.Available(theme));

			R.SetViewed(theme, 1);
			// Viewing the same item twice sets its bit once and stores it once, as the count of 5
			// below confirms.
			R.SetViewed(theme, 1);
			Assert.Equal(1, R.Mask(theme, 1));
			Assert.False(R.CanClaim(role.Profile, theme, Hero(1)));
			foreach (var item in R.Items(1))
			{
				R.SetViewed(theme, item.Id);
			}
			Assert.Equal(31, R.Mask(theme, 1));
			Assert.Equal(5, theme.GetIntList(R.ViewedField).Count);
			Assert.True(R.CanClaim(role.Profile, theme, Hero(1)));
			R.SetClaimed(role.Profile, 1);
			Assert.False(R.CanClaim(role.Profile, theme, Hero(1)));
			// Hero 1 is claimed but hero 2 is still claimable. After hero 2 is claimed, nothing
			// claimable is left: hero 3's items were never viewed, so it counts as not unclaimed.
			Assert.True(R.HasUnclaimed(role.Profile, theme));
			R.SetClaimed(role.Profile, 2);
			Assert.False(R.Unclaimed(role.Profile, theme, Hero(3)));
			Assert.False(R.HasUnclaimed(role.Profile, theme));
			Assert.True(R.Claimed(null, theme, 3));

			// Keys take the form hd_{start}_{run}_{id}_{suffix}, so a run's progress is tied to
			// the theme's start.
			Assert.Equal($"hd_{Start}_0_3_r", R.Key(theme, 3, "r"));
			Assert.False(R.Opened(theme));
			theme.SetString(R.OpenedField, R.Key(theme, 0, "opened"));
			Assert.True(R.Opened(theme));

			// The next run: views of the last one no longer count, a per-hero mark does, the claim stays.
			theme.SetLong("start", Start + 86400);
			Assert.Equal(0, R.Mask(theme, 1));
			// The "w2" per-hero key sets bit 1, giving mask 2, while Claimed reads the profile and
			// does not depend on the run.
			theme.Set(R.Key(theme, 1, "w2"), true);
			Assert.Equal(2, R.Mask(theme, 1));
			Assert.True(R.Claimed(role.Profile, theme, 1));
			Assert.False(R.Opened(theme));
		});

		[Fact]
		public void ContentMatchesASnapshotOfTheTables()
		{
			// Copies every field of each hero and item into the form R.MatchesContent compares
			// against, with mask 0 for each hero.
			var heroes = R.Heroes(1).Select(h => new DData("Id", h.Id, "HeroId", h.HeroId, "Group", h.Group, "Sort", h.Sort, "BonusId1", h.BonusId1, "BonusNum1", h.BonusNum1, "mask", 0,
				"items", R.Items(h.Id).Select(i => new DData("Id", i.Id, "Hero", i.Hero, "Order", i.Order, "SelfLevel", i.SelfLevel, "EnemyLevel", i.EnemyLevel, "Map", i.Map, "Seed", i.Seed,
					"Duration", i.Duration, "HolyLevel", i.HolyLevel, "PlaybackStartTime", i.PlaybackStartTime, "Name", i.Name, "Desc", i.Desc, "Icon", i.Icon, "SelfRules", i.SelfRules, "EnemyRules", i.EnemyRules)).ToList())).ToList();
			string json = new DData("heroes", heroes).ToJson();
			// A JSON round trip gives the form a stored snapshot would have. It matches only drill
			// 1, and a null snapshot never matches.
			Assert.True(R.MatchesContent(1, DData.RestoreJson(json)));
			Assert.False(R.MatchesContent(2, DData.RestoreJson(json)));
			Assert.False(R.MatchesContent(1, null));

			DData snapshot = DData.RestoreJson(json);
			// A changed hero mask or one changed nested rule field is enough to break the match.
			snapshot.QueryDataList("heroes")[1].SetInt("mask", 32);
			Assert.False(R.MatchesContent(1, snapshot));
			snapshot = DData.RestoreJson(json);
			snapshot.QueryDataList("heroes")[1].QueryDataList("items")[0].QueryDataList("SelfRules")[0].SetInt("Slot", 3);
			Assert.False(R.MatchesContent(1, snapshot));
		}

		[Fact]
		public Task SkinTrialsNeedAPlayableChapterAndAPoolHero() => WithRole(role =>
		{
			var theme = (ThemeDisplay)NewTheme(role, 2120);
			Assert.Equal(1, R.SkinTrial(theme, 801).No);
			Assert.Equal(3, R.SkinTrial(theme, 802).No);
			// Asking with 803 or 0 gives no trial.
			Assert.Null(R.SkinTrial(theme, 803));
			Assert.Null(R.SkinTrial(theme, 0));
			Assert.True(R.IsSkinTrialCondition(theme, 3));
			// Chapter 3 satisfies the trial condition and chapter 2 does not, and neither does a
			// theme outside the drill mapping.
			Assert.False(R.IsSkinTrialCondition(theme, 2));
			Assert.False(R.IsSkinTrialCondition((ThemeDisplay)NewTheme(role, 2121), 3));
		});

		[Fact]
		public void EachRuleFieldIsChecked()
		{
			Assert.True(P.Validate(HeroDrillItemConfigCategory.Instance.Get(1), out string error), error);
			Assert.True(P.Validate(null, "SelfRules", out _));
			// The playback start must be below the duration: 29 < 30 passes and 30 fails.
			Assert.True(P.ValidatePlaybackStart(29, 30, out _));
			Assert.False(P.ValidatePlaybackStart(30, 30, out _));
			Assert.False(P.ValidatePlaybackStart(0, 121, out _));

			// Each entry pairs a failing rule array with a fragment that its error text must
			// contain.
			var bad = new (DData[] rules, string error)[]
			{
				(new DData[] { null }, "必须是对象"),
				(new[] { new DData("Disable", true) }, "未知字段: Disable"),
				(new[] { new DData("UnitId", 5000) }, "UnitId 不存在"),
				(new[] { new DData("UnitId", 1.5) }, "UnitId 必须是整数"),
				(new[] { new DData("InitialHpPercent", 150) }, "超出范围"),
				(new[] { new DData("InitialCooldown", "3") }, "必须是数值"),
				(new[] { new DData("IncludeSummons", 1) }, "true/false"),
				(new[] { new DData("EnabledSkills", new List<long> { 999 }) }, "技能不存在: 999"),
				(new[] { new DData("UnitId", 1), new DData("Slot", 2) }, "重叠"),
				(new[] { new DData("Buffs", 5) }, "Buffs 必须是数组"),
				(new[] { new DData("Buffs", new List<object> { 1L }) }, "Buffs[0] 必须是对象"),
				(new[] { new DData("Buffs", new List<DData> { new DData("Value", 1) }) }, "BuffId 必填"),
				(new[] { new DData("Buffs", new List<DData> { new DData("BuffId", 1001, "BuffIID", 1), new DData("BuffId", 1002, "BuffIID", 1) }) }, "BuffIID 在同一规则中重复"),
			};
			foreach (var (rules, expected) in bad)
			{
				// The error text has to name the field or element that failed.
				Assert.False(P.Validate(rules, "SelfRules", out error));
				Assert.Contains(expected, error);
			}
		}

		[Fact]
		public void FirstFittingRuleDecidesTheSkills()
		{
			DData[] rules = { new DData("UnitId", 1), new DData("Slot", 2, "IncludeSummons", true, "DisabledSkills", new[] { 101 }, "EnabledSkills", new[] { 101, 102 }) };
			// Both rules fit unit 1 in slot 2, so for a non-summon the first one wins. For a
			// summon, only the rule with IncludeSummons fits.
			Assert.Same(rules[0], P.Match(rules, 1, 2, false));
			Assert.Same(rules[1], P.Match(rules, 1, 2, true));
			Assert.Null(P.Match(rules, 3, 1, false));
			Assert.Null(P.Match(null, 1, 1, false));

			Assert.True(P.AllowsSkill(null, 101, 101));
			Assert.False(P.AllowsSkill(new DData("DisableSkills", true), 101, 101));
			// A skill in DisabledSkills is refused even though EnabledSkills lists it too.
			Assert.False(P.AllowsSkill(rules[1], 101, 101));
			Assert.True(P.AllowsSkill(rules[1], 102, 102));
			// Under rules[1], (105, 102) passes and (105, 105) fails, so the second argument is
			// the one checked against EnabledSkills.
			Assert.True(P.AllowsSkill(rules[1], 105, 102));
			Assert.False(P.AllowsSkill(rules[1], 105, 105));
			// A rule with no skill lists allows every skill.
			Assert.True(P.AllowsSkill(rules[0], 105, 105));

			Assert.True(P.SameRules(null, new DData[0]));
			// Same counts an int and a long of equal value as equal, but an extra key or a
			// different list order makes two values differ.
			Assert.True(P.Same(new DData("a", 5), new DData("a", 5L)));
			Assert.False(P.Same(new DData("a", 5), new DData("a", 5, "b", 1)));
			Assert.False(P.Same(new List<int> { 1, 2 }, new List<int> { 2, 1 }));
		}
	}
}
