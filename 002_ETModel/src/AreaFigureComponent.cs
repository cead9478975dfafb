namespace ETModel
{
	/// <summary>
	/// Figures (power values) loaded from Redis, by owner "cls:id", each a map of fun to power.
	/// </summary>
	public class AreaFigureComponent : SingleComponent<AreaFigureComponent>
	{
		public Dictionary<string, DData> Figures = new Dictionary<string, DData>();
	}
}
