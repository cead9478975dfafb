/*
 * Base class for HTTP handlers that turns an HttpListenerRequest into a DData. For GET it uses the
 * query string without its leading '?'. For POST it reads the body, and parses it as JSON when the
 * content type starts with application/json. All other non-empty data goes through form-parameter
 * parsing. The sync and async readers follow the same flow, and both log any exception and return
 * null.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

namespace ETModel
{
	public abstract class AHttpHandler : IHttpHandler
	{
		/// <summary>
		/// Returns null for an empty query or body, for any method other than GET and POST, and
		/// after logging a thrown exception, so callers must handle null.
		/// </summary>
		protected DData GetRequestData(HttpListenerRequest request)
		{
			try
			{
				string data = null;
				switch (request.HttpMethod)
				{
					case "GET":
						data = request.Url.Query;
						if (!string.IsNullOrEmpty(data))
						{
							// Url.Query keeps the leading '?', so "?a=1&b=2" becomes "a=1&b=2"
							// before parsing.
							data = data.Substring(1);
						}
						break;
					case "POST":
						data = GetPostData(request);
						// 支持json格式解析
						if (!string.IsNullOrEmpty(data) && request.ContentType.StartsWith("application/json"))
						{
							// JSON bodies return here and never reach GetFormData, so trace
							// logging does not cover them.
							return DData.RestoreJson(data);
						}
						break;
				}

				return string.IsNullOrEmpty(data) ? null : GetFormData(data, request.ContentEncoding);
			}
			catch (System.Exception ex)
			{
				Log.Error(ex);
				return null;
			}
		}
		
		protected ETTask<DData> GetRequestDataAsync(HttpListenerRequest request) => GetRequestDataAsync(request, false);
		
		/// <summary>
		/// With sensitiveForm true the data goes straight to ParseFormData, which skips the
		/// raw-text trace log in GetFormData. The JSON path and the null results are the same as
		/// the sync version.
		/// </summary>
		protected async ETTask<DData> GetRequestDataAsync(HttpListenerRequest request, bool sensitiveForm)
		{
			string data = null;
			try
			{
				switch (request.HttpMethod)
				{
					case "GET":
						data = request.Url.Query;
						if (!string.IsNullOrEmpty(data))
						{
							data = data.Substring(1);
						}
						break;
					case "POST":
						data = await GetPostDataAsync(request);
						// 支持json格式解析
						if (!string.IsNullOrEmpty(data) && request.ContentType.StartsWith("application/json"))
						{
							return DData.RestoreJson(data);
						}
						break;
				}
				if (string.IsNullOrEmpty(data)) return null;
			   
				return sensitiveForm ? ParseFormData(data, request.ContentEncoding) : GetFormData(data, request.ContentEncoding);
			}
			catch (System.Exception ex)
			{
				Log.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// Virtual hook: the base version writes the raw text to the log only when
		/// App.EnableHttpTrace is set, then parses it into a DData.
		/// </summary>
		protected virtual DData GetFormData(string rawData, Encoding encoding)
		{
			if (App.EnableHttpTrace)
			{
				Log.Info("[GetFormData]" + rawData);
			}
			return ParseFormData(rawData, encoding);
		}

		private static DData ParseFormData(string rawData, Encoding encoding)
		{
			return DData.RestoreHttpParam(rawData, encoding);
		}
	
		protected static string GetPostData(HttpListenerRequest request)
		{
			// A request without a body yields null, which the callers turn into a null DData.
			if (!request.HasEntityBody) return null;
	
			// Disposing the reader and stream closes the request input stream, so read the body
			// through these helpers once per request.
			using(var body = request.InputStream) // here we have data
			using(var reader = new System.IO.StreamReader(body, request.ContentEncoding))
			{
				return reader.ReadToEnd();
			}
		}
		
		
		protected static async ETTask<string> GetPostDataAsync(HttpListenerRequest request)
		{
			if (!request.HasEntityBody) return null;
	
			using(var body = request.InputStream) // here we have data
			using(var reader = new System.IO.StreamReader(body, request.ContentEncoding))
			{
				return await reader.ReadToEndAsync();
			}
		}

		/// <summary>
		/// A GetAttribute with no path registers the method under its own name. It returns
		/// connection details plus every header with all of its values; the profiler is not used.
		/// </summary>
		[GetAttribute]
		public DData TestRequest(HttpListenerRequest request, CpuProfiler profiler)
		{
			DData result = new DData();
			DData headers = new DData();
			foreach (var key in request.Headers.AllKeys)
			{
				headers.Set(key, request.Headers.GetValues(key));
			}
			
			result.Set("KeepAlive", request.KeepAlive);
			result.Set("UserHostAddress", request.UserHostAddress);
			result.Set("UserHostName", request.UserHostName);
			result.Set("UserAgent", request.UserAgent);
			result.Set("LocalEndPoint", request.LocalEndPoint.ToString());
			result.Set("RemoteEndPoint", request.RemoteEndPoint.ToString());
			result.Set("Headers", headers);
			
			result.Set("ServiceName", request.ServiceName);
			result.Set("UrlReferrer", request.UrlReferrer);
			return result;
		}

		/// <summary>
		/// A null profiler, which means profiling is off, turns this into a no-op.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void Sample(CpuProfiler profiler, string name) => profiler?.Record(name);
		
	}
}
