/*
 * Attributes that HttpComponent reads by reflection to register handler classes and their GET and
 * POST endpoints.
 */
using System;

namespace ETModel
{
	/// <summary>
	/// AppType selects which app processes load the class. Path is the root that is prepended
	/// directly to each method path.
	/// </summary>
	public class HttpHandlerAttribute: BaseAttribute
	{
		public AppType AppType { get; }
		public string Path { get; }
		
		public HttpHandlerAttribute(AppType appType, string path)
		{
			AppType = appType;
			Path = path;
		}
	}
	
	/// <summary>
	/// AllowMultiple lets one method serve several paths. Without a path the method name is used,
	/// and a trailing '/' registers a router.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public class GetAttribute : System.Attribute
	{
		public string Path { get; }
		
		public GetAttribute() { }
		public GetAttribute(string path)
		{
			Path = path;
		}
	}
	
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public class PostAttribute : System.Attribute
	{
		public string Path { get; }
		
		public PostAttribute() { }

		public PostAttribute(string path)
		{
			Path = path;
		}
	}
}
