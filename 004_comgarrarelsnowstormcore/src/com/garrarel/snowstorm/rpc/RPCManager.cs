/*
 * Each provider's call goes out through Send, which attaches three callbacks to the returned task:
 * a reply goes to [Response] methods, and a client or server error goes to [ExceptionHandler]
 * methods. Pushes reach [Notification] methods through OnNotification, which is subscribed to the
 * main driver on Register or Send and moved to a new driver if the main driver changes. Every
 * dispatch looks methods up in a per-type handler list, built by reflection on first use and kept
 * in a static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.messaging.rpc;
using com.garrarel.snowstorm.rpc.utils;
using com.garrarel.snowstorm.rpcs;
using allalor.common.log;
using allalor.common.patterns;

namespace com.garrarel.snowstorm.rpc
{
	/// <summary>
	/// Sends the providers' procedure calls through the main driver and hands the answers to the registered
	/// providers' methods marked with the procedure's name: [Response] for a reply, [ExceptionHandler] for an
	/// error (the handler whose parameter type fits the error best), [Notification] for a push.
	/// </summary>
	public class RPCManager : Singleton<RPCManager>
	{
		/// <summary>
		/// DeclaredOnly together with the walk up BaseType in GetHandlers reads each level's
		/// methods once, and NonPublic lets private handlers count.
		/// </summary>
		private const BindingFlags HandlerFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Keyed by concrete provider type and shared by all instances; each entry is built once
		/// under its lock and never cleared.
		/// </summary>
		private static readonly Dictionary<Type, List<KeyValuePair<Attribute, MethodInfo>>> HandlersByType =
			new Dictionary<Type, List<KeyValuePair<Attribute, MethodInfo>>>();

		private readonly List<BaseRPCProvider> providers = new List<BaseRPCProvider>();
		/// <summary>
		/// Compared with the current MainDriver so a switched driver gets the listener moved
		/// instead of added twice.
		/// </summary>
		private CommunicationDriverBase listenedDriver;

		public RemoteProcedureRequestQueue RPCRequestQueue { get; private set; }

		private RPCManager()
		{
			RPCRequestQueue = new RemoteProcedureRequestQueue();
		}

		public void Register(BaseRPCProvider provider)
		{
			if (!providers.Contains(provider))
				providers.Add(provider);
			// Subscribing here lets a provider receive pushes before any request is sent.
			ListenToMainDriver();
		}

		public void Unregister(BaseRPCProvider provider)
		{
			providers.Remove(provider);
		}

		/// <summary>Sends every queued request.</summary>
		public void SendQueuedRequest()
		{
			while (!RPCRequestQueue.IsEmpty())
			{
				// Each dequeued request goes through Send, so its answers are dispatched like a
				// direct call; the returned tasks are discarded.
				Send(RPCRequestQueue.Dequeue());
			}
		}

		internal RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> Send(RemoteProcedureRequest request)
		{
			ListenToMainDriver();
			var task = Communication.MainDriver.SendMessage<RemoteProcedureRequest, RemoteProcedureResponse>(request, Communication.MainChannel);
			// Copied to a local so the callbacks use the name the request had when it was sent.
			var procedureName = request.procedureName;
			// A null result gives an empty argument list, so every handler parameter gets its
			// default; otherwise the result is the first argument.
			task.AddResponseHandler(response => Dispatch(procedureName, typeof(ResponseAttribute),
				response.result == null ? new object[0] : new[] { response.result }));
			task.AddClientExceptionHandler(exception => DispatchException(procedureName, exception));
			task.AddServerExceptionHandler(exception => DispatchException(procedureName, exception));
			return task;
		}

		private void ListenToMainDriver()
		{
			var driver = Communication.MainDriver;
			// With no driver yet, nothing is subscribed; a later Register or Send retries.
			if (driver == null || driver == listenedDriver)
				return;
			if (listenedDriver != null)
				listenedDriver.RemoveNotificationListener<RemoteProcedureNotification>(OnNotification);
			driver.AddNotificationListener<RemoteProcedureNotification>(OnNotification);
			listenedDriver = driver;
		}

		private void OnNotification(RemoteProcedureNotification notification)
		{
			var arguments = notification.parameters == null ? new object[0] : notification.parameters.ToArray();
			if (!Dispatch(notification.procedureName, typeof(NotificationAttribute), arguments))
				Log.Warning("No handler for notification '{0}'.", notification.procedureName);
		}

		private bool Dispatch(string procedureName, Type attributeType, object[] arguments)
		{
			var handled = false;
			// Snapshot of the providers, so a handler that registers or unregisters does not break
			// the loop.
			foreach (var provider in providers.ToArray())
			{
				foreach (var method in FindHandlers(provider, attributeType, procedureName))
				{
					// Every matching method of every provider is called; an exception from one
					// handler propagates and skips the rest.
					Invoke(provider, method, (object[])arguments.Clone());
					handled = true;
				}
			}
			return handled;
		}

		private void DispatchException(string procedureName, AppException exception)
		{
			var handled = false;
			foreach (var provider in providers.ToArray())
			{
				// At most one handler per provider: say E derives from AppException and handlers
				// take AppException and E; both fit, but E is one level deeper, so its handler
				// wins.
				var best = FindHandlers(provider, typeof(ExceptionHandlerAttribute), procedureName)
					.Where(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(exception))
					.OrderByDescending(m => Depth(m.GetParameters()[0].ParameterType))
					.FirstOrDefault();
				if (best != null)
				{
					Invoke(provider, best, new object[] { exception });
					handled = true;
				}
			}
			if (!handled)
				Log.Error("Unhandled exception for procedure '{0}': {1}", procedureName, exception);
		}

		/// <summary>
		/// Counts the type and all its bases: object gives 1, a class deriving directly from object
		/// gives 2.
		/// </summary>
		private static int Depth(Type type)
		{
			int depth = 0;
			for (; type != null; type = type.BaseType)
				depth++;
			return depth;
		}

		private static void Invoke(BaseRPCProvider provider, MethodInfo method, object[] arguments)
		{
			DynamicInvocationUtils.PrepareReflectiveInvokeParameters(method, ref arguments);
			try
			{
				method.Invoke(provider, arguments);
			}
			catch (TargetInvocationException e)
			{
				// Rethrows the handler's own exception with its stack trace instead of the
				// reflection wrapper.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		private static IEnumerable<MethodInfo> FindHandlers(BaseRPCProvider provider, Type attributeType, string procedureName)
		{
			return GetHandlers(provider.GetType())
				.Where(h => h.Key.GetType() == attributeType && ProcedureName(h.Key) == procedureName)
				.Select(h => h.Value);
		}

		private static string ProcedureName(Attribute attribute)
		{
			var response = attribute as ResponseAttribute;
			if (response != null)
				return response.procedureName;
			var notification = attribute as NotificationAttribute;
			// Anything else is cast to ExceptionHandlerAttribute; only the three collected kinds
			// reach here.
			return notification != null ? notification.procedureName : ((ExceptionHandlerAttribute)attribute).procedureName;
		}

		/// <summary>
		/// The marked methods of a type and its bases, any visibility; an overridden method counts once.
		/// </summary>
		private static List<KeyValuePair<Attribute, MethodInfo>> GetHandlers(Type type)
		{
			lock (HandlersByType)
			{
				List<KeyValuePair<Attribute, MethodInfo>> handlers;
				if (HandlersByType.TryGetValue(type, out handlers))
					return handlers;
				handlers = new List<KeyValuePair<Attribute, MethodInfo>>();
				var seen = new HashSet<MethodInfo>();
				for (var current = type; current != null && current != typeof(object); current = current.BaseType)
				{
					foreach (var method in current.GetMethods(HandlerFlags))
					{
						// An override shares its base definition with the base method; since the
						// walk starts at the derived type, the override is kept and the base
						// method skipped.
						if (!seen.Add(method.GetBaseDefinition()))
							continue;
						// Inherited attributes are included, so an unmarked override still takes
						// its base's marking; a method with several marks gives several entries.
						foreach (Attribute attribute in method.GetCustomAttributes(true))
						{
							if (attribute is ResponseAttribute || attribute is NotificationAttribute || attribute is ExceptionHandlerAttribute)
								handlers.Add(new KeyValuePair<Attribute, MethodInfo>(attribute, method));
						}
					}
				}
				HandlersByType[type] = handlers;
				return handlers;
			}
		}
	}
}
