// Stand-in for the MongoDB databases: collections of documents kept in memory, one per document type.
using System.Linq.Expressions;

namespace ETModel
{
	public static class Mongo
	{
		public static MongoDatabase Admin { get; } = new MongoDatabase();
	}

	public class MongoDatabase
	{
		private readonly Dictionary<Type, List<object>> collections = new Dictionary<Type, List<object>>();

		/// <summary>
		/// Removes every document of T's collection that matches the filter.
		/// </summary>
		public ETTask DeleteAsync<T>(Expression<Func<T, bool>> filter)
		{
			if (collections.TryGetValue(typeof(T), out var documents))
			{
				Func<T, bool> match = filter.Compile();
				documents.RemoveAll(d => match((T)d));
			}
			return ETTask.CompletedTask;
		}
	}
}
