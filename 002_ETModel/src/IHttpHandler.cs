/*
 * Declares an empty marker interface for HTTP handler classes, plus two object systems that pass
 * HttpComponent's awake and load events on to its own Awake and Load methods.
 */
namespace ETModel
{
	/// <summary>
	/// Marks an HTTP handler class.
	/// </summary>
	public interface IHttpHandler
	{
	}

	[ObjectSystem]
	public class HttpComponentAwakeSystem : AwakeSystem<HttpComponent>
	{
		public override void Awake(HttpComponent self)
		{
			self.Awake();
		}
	}

	[ObjectSystem]
	public class HttpComponentLoadSystem : LoadSystem<HttpComponent>
	{
		public override void Load(HttpComponent self)
		{
			self.Load();
		}
	}
}
