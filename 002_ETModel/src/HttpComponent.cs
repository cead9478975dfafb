/*
 * Hosts an HttpListener and sends each request to a handler method found by reflection. Awake runs
 * Load and then Start. Load builds four lookup tables from the attributed handler classes of the
 * current app type. Start opens the listener on App.HttpUrls and begins the accept loop. Each
 * request is first matched by its exact path, then by a router keyed on the path without its last
 * segment. The handler's result becomes a UTF-8 body and the status code is set accordingly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace ETModel
{
    public class HttpComponent : Component
    {
        public HttpListener Listener;

        /// <summary>
        /// Delegate shapes that handler methods must match: APIs take the request and profiler,
        /// routers also get the last path segment and the response.
        /// </summary>
        private System.Type m_ApiType = typeof(Func<HttpListenerRequest, CpuProfiler, object>);

        private System.Type m_RouterType = typeof(Func<string, HttpListenerRequest, HttpListenerResponse, CpuProfiler, object>);

        /// <summary>
        /// Exact-match tables, keyed by the class root plus the method path.
        /// </summary>
        private Dictionary<string, Func<HttpListenerRequest, CpuProfiler, object>> m_GetApis;
        private Dictionary<string, Func<HttpListenerRequest, CpuProfiler, object>> m_PostApis;

        /// <summary>
        /// Router tables, keyed by root plus path with its trailing '/' removed, and matched
        /// against the URL part before its last '/'.
        /// </summary>
        private Dictionary<string, Func<string, HttpListenerRequest, HttpListenerResponse, CpuProfiler, object>> m_GetRouters;
        private Dictionary<string, Func<string, HttpListenerRequest, HttpListenerResponse, CpuProfiler, object>> m_PostRouters;

        public void Awake()
        {
            // Load must run first because Start begins dispatching into the tables Load fills.
            Load();
            Start();
        }

        public void Load()
        {
            m_GetApis = new Dictionary<string, Func<HttpListenerRequest, CpuProfiler, object>>();
            m_PostApis = new Dictionary<string, Func<HttpListenerRequest, CpuProfiler, object>>();
            m_GetRouters = new Dictionary<string, Func<string, HttpListenerRequest, HttpListenerResponse, CpuProfiler, object>>();
            m_PostRouters = new Dictionary<string, Func<string, HttpListenerRequest, HttpListenerResponse, CpuProfiler, object>>();
            
            List<Type> types = Game.EventSystem.GetTypes(typeof(HttpHandlerAttribute));

            foreach (Type type in types)
            {
                HttpHandlerAttribute attribute = type.GetCustomAttribute<HttpHandlerAttribute>(false);
	            if (attribute == null)
	            {
					continue;
	            }

	            // Handler classes whose AppType does not match the running App.AppType, as judged
	            // by AppTypeHelper.Is, are skipped.
	            if (!AppTypeHelper.Is(attribute.AppType, App.AppType))
	            {
					continue;
	            }

	            // One instance per handler class, shared by all of its methods and all requests,
	            // so handler state must tolerate concurrent requests.
	            object obj = Activator.CreateInstance(type) ?? throw new Exception($"HttpHandler handler not inherit IHttpHandler class: {type.FullName}");
	            LoadMethod(type, obj, attribute.Path);
			}
        }

        public void Start()
        {
	        try
	        {
				// With no URLs configured, no listener is created and Listener stays null.
				if (App.HttpUrls.Count <= 0)
				{
					return;
				}

		        this.Listener = new HttpListener();
		        foreach (var url in App.HttpUrls)
		        {
			        this.Listener.Prefixes.Add(url);
		        }
				this.Listener.Start();
				// Coroutine starts the loop without awaiting it, so Start returns as soon as the
				// listener is running.
				this.Accept().Coroutine();
	        }
	        catch (HttpListenerException e)
	        {
		        // For error code 5, the thrown exception carries one netsh urlacl command per
		        // configured URL, to be run in an administrator console.
		        if (e.ErrorCode == 5)
		        {
			        var sb = new StringBuilder();
			        foreach (var url in App.HttpUrls)
			        {
						sb.AppendLine($"netsh http add urlacl {url} user=Everyone");
			        }

			        throw new Exception($"请在CMD管理员中输入以下指令:\n{sb} ", e);
		        }

		        throw new Exception($"http server error: {e.ErrorCode}", e);
	        }
        }

        public async ETVoid Accept()
        {
            // The loop ends when InstanceId no longer matches this value. The check only runs
            // after GetContextAsync returns the next request.
            long instanceId = this.InstanceId;
            while (true)
            {
	            if (this.InstanceId != instanceId)
	            {
		            return;
	            }

	            HttpListenerContext context = await this.Listener.GetContextAsync();
	            var profiler = BeginSample("Accept");
	            // Handle is not awaited, so requests run concurrently and the loop goes straight
	            // back to accepting.
	            this.Handle(context, profiler).Coroutine();
	            EndSample(profiler);
            }
        }

        // 处理Http请求
        private async ETVoid Handle(HttpListenerContext context, CpuProfiler profiler)
	    {
		    // Handler exceptions are logged instead of propagated, and the finally step closes the
		    // response, sending whatever status was set last.
		    try
		    {
			    await this.InvokeHandler(context, profiler);
		    }
		    catch (Exception e)
		    {
			    Log.Error($"Handle http request {context.Request.RawUrl} fail, with exception: {e}");
		    }
		    finally
		    {
			    context.Response.Close();
		    }
	    }

	    private void LoadMethod(Type type, object handler, string root)
        {
	        MethodInfo[] methodInfos = type.GetMethods(Reflection.BindingPublicInvoker);
	        foreach (MethodInfo methodInfo in methodInfos)
	        {
		        try
		        {
			        var getAttributes = methodInfo.GetCustomAttributes<GetAttribute>();
			        foreach (GetAttribute getAttribute in getAttributes)
			        {
				        // The path defaults to the method name and is joined to the root without a
				        // separator. For example, root "/file" with path "/get/" becomes the
				        // router key "/file/get".
				        var path = methodInfo.Name;
				        if (!string.IsNullOrEmpty(getAttribute.Path))
				        {
					        path = getAttribute.Path;
				        }

				        if (path.EndsWith('/'))
				        {
					        var func = Delegate.CreateDelegate(this.m_RouterType, handler, methodInfo) as Func<string, HttpListenerRequest, HttpListenerResponse, CpuProfiler, object>;
							// Dictionary.Add throws on a duplicate key. The catch below logs it
							// and skips this method's remaining attributes, but other methods
							// still load.
							this.m_GetRouters.Add(root + path.Substring(0, path.Length - 1), func);
				        }
				        else
				        {
					        // CreateDelegate throws when the method signature does not match the
					        // API shape, so a mismatched method is logged and left unregistered.
					        var func = Delegate.CreateDelegate(this.m_ApiType, handler, methodInfo) as Func<HttpListenerRequest, CpuProfiler, object>;
							this.m_GetApis.Add(root + path, func);
				        }
			        }
			        var postAttributes = methodInfo.GetCustomAttributes<PostAttribute>();
			        foreach (var postAttr in postAttributes)
			        {
				        var path = methodInfo.Name;
				        if (!string.IsNullOrEmpty(postAttr.Path))
				        {
					        path = postAttr.Path;
				        }

				        if (path.EndsWith('/'))
				        {
							var func = Delegate.CreateDelegate(this.m_RouterType, handler, methodInfo) as Func<string, HttpListenerRequest, HttpListenerResponse, CpuProfiler, object>;
							this.m_PostRouters.Add(root + path.Substring(0, path.Length - 1), func);
				        }
				        else
				        {
					        var func = Delegate.CreateDelegate(this.m_ApiType, handler, methodInfo) as Func<HttpListenerRequest, CpuProfiler, object>;
							this.m_PostApis.Add(root + path, func);
				        }
					}
		        }
		        catch (Exception e)
		        {
					Log.Error($"HttpComponent load {type.FullName}/{methodInfo.Name} fail, with exception:\n{e}");
				}
	        }
	    }

        private async ETTask InvokeHandler(HttpListenerContext context , CpuProfiler profiler)
        {
	        // 404 stays in place when no route matches or the handler returns null.
	        context.Response.StatusCode = 404;
	        // 设置好回应信息,发送回应信息
	        string url = context.Request.Url.AbsolutePath;
	        Log.Debug("Accept request: {0}", context.Request.RawUrl);

	        object result = null;
	        Sample(profiler, url);
	        switch (context.Request.HttpMethod)
	        {
		        case "GET":
			        if (this.m_GetApis.TryGetValue(url, out var getFunc))
			        {
						result = getFunc(context.Request, profiler);
			        }
			        else
			        {
				        // For "/file/get/a.txt" this looks up router "/file/get" and passes
				        // "a.txt". Because indexOf must be above 0, "/x" never reaches a router.
				        var indexOf = url.LastIndexOf('/');
					    if (indexOf > 0)
					    {
						    var getRoot = url.Substring(0, indexOf);
						    if (this.m_GetRouters.TryGetValue(getRoot, out var getRouterFunc))
						    {
								result = getRouterFunc(url.Substring(indexOf + 1), context.Request, context.Response, profiler);
						    }
					    }
			        }
			        break;
		        case "POST":
			        if (this.m_PostApis.TryGetValue(url, out var postFunc))
			        {
				        result = postFunc(context.Request, profiler);
			        }
			        else
			        {
				        var indexOf = url.LastIndexOf('/');
					    if (indexOf > 0)
					    {
						    var postRoot = url.Substring(0, indexOf);
						    if (this.m_PostRouters.TryGetValue(postRoot, out var postRouterFunc))
						    {
								result = postRouterFunc(url.Substring(indexOf + 1), context.Request, context.Response,profiler);
						    }
					    }
			        }
			        break;
		        default:
			        // Only GET and POST are dispatched; every other method gets 405.
			        context.Response.StatusCode = 405;
			        break;
	        }

	        if (result != null)
	        {
		        // The code sets 500 before awaiting and serializing, so an exception from here on
		        // leaves 500 when Handle closes the response.
		        context.Response.StatusCode = 500; // 正式返回前默认设置为 Internal Service Error, 以免因为抛异常导致直接中断

		        string responseStr = null;
		        switch (result)
		        {
			        // Results must be exactly one of these types. Any other type is logged and
			        // returns with status 500 and an empty body.
			        case ETTask<DData> task1:
				        responseStr = Serializer.JsonText.Serialize(await task1);
				        break;
			        case string str:
				        responseStr = str;
				        break;
			        case DData data:
				        responseStr = Serializer.JsonText.Serialize(data);
				        break;
			        case ETTask<HttpContent> task:
				        using (var content = await task)
				        {
					        // HttpContent results keep their own content type; the other results
					        // set none.
					        context.Response.ContentType = content.Headers.ContentType?.ToString();
					        responseStr = await content.ReadAsStringAsync();
				        }

				        break;
			        case ETTask<string> taskStr:
				        responseStr = await taskStr;
				        break;
			        default:
				        Log.Error($"not support result type of {url} with {result.GetType()}");
				        return;
		        }

		        Sample(profiler, "finish");
		        // 内容发送到相应端
		        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseStr);
		        // 200 is set only after the whole body is encoded, just before it is written.
		        context.Response.StatusCode = 200;
		        context.Response.ContentEncoding = System.Text.Encoding.UTF8;
		        context.Response.ContentLength64 = buffer.Length;
		        context.Response.OutputStream.Write(buffer, 0, buffer.Length);
				Sample(profiler, "response");
	        }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static CpuProfiler BeginSample(string name) => App.EnableHttpProfiler ? CpuProfiler.Take(name, true) : null;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void Sample(CpuProfiler profiler, string name) => profiler?.Record(name);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void EndSample(CpuProfiler profiler) => profiler?.Finish();

        protected override void OnDisposed()
        {
            base.OnDisposed();
            // The listener is stopped and closed, then cleared, so the null-conditional calls also
            // cover a component that never started one.
            this.Listener?.Stop();
            this.Listener?.Close();
            this.Listener = null;
        }
    }
}
