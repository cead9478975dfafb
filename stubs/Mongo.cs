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

		public ETTask InsertAsync<T>(T document)
		{
			if (!collections.TryGetValue(typeof(T), out var documents))
			{
				collections[typeof(T)] = documents = new List<object>();
			}
			documents.Add(document);
			return ETTask.CompletedTask;
		}

		public ETTask<List<T>> FindAsync<T>(Expression<Func<T, bool>> filter)
		{
			Func<T, bool> match = filter.Compile();
			List<T> found = collections.TryGetValue(typeof(T), out var documents) ? documents.Cast<T>().Where(match).ToList() : new List<T>();
			return ETTask<List<T>>.FromResult(found);
		}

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
