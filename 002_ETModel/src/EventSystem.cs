/*
 * A reflection-driven registry for the game's object systems and events. Add(Assembly) indexes
 * concrete classes by their BaseAttribute-derived attributes. It turns [ObjectSystem] classes into
 * system lists per component type and [Event] classes into handler lists per name, then reruns
 * Load systems. Components enter through Add(Component) and leave through Remove by InstanceId;
 * Awake, Load and Update find systems by the component's runtime type. Integer-keyed actions go
 * through Register, Run and UnRegister and are kept across reloads.
 */
using System.Reflection;

namespace ETModel
{
	public static class Game
	{
		public static EventSystem EventSystem { get; } = new EventSystem();

		/// <summary>
		/// The root entity that holds the components of the running roles.
		/// </summary>
		public static Entity Scene { get; set; }
	}

	/// <summary>
	/// Attributes derived from this are indexed by EventSystem, so GetTypes finds their classes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BaseAttribute : Attribute
	{
	}

	public class ObjectSystemAttribute : BaseAttribute
	{
	}

	public class EventAttribute : BaseAttribute
	{
		public string Type { get; }

		public EventAttribute(string type)
		{
			Type = type;
		}
	}

	public interface IObjectSystem
	{
		Type Type { get; }
	}

	public abstract class AwakeSystem<T> : IObjectSystem
	{
		public Type Type => typeof(T);

		public abstract void Awake(T self);
	}

	public abstract class AwakeSystem<T, A> : IObjectSystem
	{
		public Type Type => typeof(T);

		public abstract void Awake(T self, A a);
	}

	public interface ILoadSystem : IObjectSystem
	{
		void Run(object self);
	}

	public interface IUpdateSystem : IObjectSystem
	{
		void Run(object self);
	}

	public abstract class LoadSystem<T> : ILoadSystem
	{
		public Type Type => typeof(T);

		void ILoadSystem.Run(object self) => Load((T)self);

		public abstract void Load(T self);
	}

	public abstract class UpdateSystem<T> : IUpdateSystem
	{
		public Type Type => typeof(T);

		void IUpdateSystem.Run(object self) => Update((T)self);

		public abstract void Update(T self);
	}

	public abstract class AEvent<A, B>
	{
		public abstract void Run(A a, B b);
	}

	/// <summary>
	/// Holds the registered assemblies' types, object systems and event handlers, and the live
	/// components that have Load or Update systems.
	/// </summary>
	public class EventSystem
	{
		private readonly List<Type> allTypes = new List<Type>();
		private readonly Dictionary<Type, List<Type>> types = new Dictionary<Type, List<Type>>();
		private readonly Dictionary<Type, List<IObjectSystem>> systems = new Dictionary<Type, List<IObjectSystem>>();
		private readonly Dictionary<string, List<object>> events = new Dictionary<string, List<object>>();
		private readonly Dictionary<int, List<Delegate>> actions = new Dictionary<int, List<Delegate>>();
		private readonly Dictionary<long, Component> loaders = new Dictionary<long, Component>();
		private readonly Dictionary<long, Component> updaters = new Dictionary<long, Component>();

		public IReadOnlyList<Type> AllTypes => allTypes;

		public void Add(Assembly assembly)
		{
			// Only the reflection indexes are cleared; Register's actions and the tracked loaders
			// and updaters are kept, so a reload keeps live components and their registrations.
			allTypes.Clear();
			types.Clear();
			systems.Clear();
			events.Clear();
			foreach (Type type in assembly.GetTypes())
			{
				allTypes.Add(type);
				// Abstract types stay in AllTypes but are never indexed or instantiated.
				if (type.IsAbstract)
				{
					continue;
				}
				foreach (BaseAttribute attribute in type.GetCustomAttributes<BaseAttribute>(false))
				{
					// Keyed by the attribute's exact class, so GetTypes(typeof(BaseAttribute))
					// finds only classes tagged with BaseAttribute itself, not with its
					// subclasses.
					if (!types.TryGetValue(attribute.GetType(), out var list))
					{
						types[attribute.GetType()] = list = new List<Type>();
					}
					// AllowMultiple can put the same attribute class on a type twice; the type is
					// still listed once.
					if (!list.Contains(type))
					{
						list.Add(type);
					}
				}
			}

			foreach (Type type in GetTypes(typeof(ObjectSystemAttribute)))
			{
				// Needs a parameterless constructor; classes that are not IObjectSystem are
				// skipped.
				if (Activator.CreateInstance(type) is IObjectSystem system)
				{
					// Grouped by the component type the system names, so systems for one component
					// type from several classes all run.
					if (!systems.TryGetValue(system.Type, out var list))
					{
						systems[system.Type] = list = new List<IObjectSystem>();
					}
					list.Add(system);
				}
			}

			foreach (Type type in GetTypes(typeof(EventAttribute)))
			{
				foreach (EventAttribute attribute in type.GetCustomAttributes<EventAttribute>(false))
				{
					if (!events.TryGetValue(attribute.Type, out var list))
					{
						events[attribute.Type] = list = new List<object>();
					}
					// One new instance per attribute: a class with two [Event] attributes of the
					// same name is listed, and run, twice.
					list.Add(Activator.CreateInstance(type));
				}
			}

			// A second registration is a reload: live components run their Load systems.
			Load();
		}

		public List<Type> GetTypes(Type attributeType)
		{
			// An unknown attribute gives a fresh empty list that the index does not hold, so
			// adding to it changes nothing.
			return types.TryGetValue(attributeType, out var list) ? list : new List<Type>();
		}

		private IEnumerable<S> SystemsOf<S>(Type type)
		{
			// Lookup is by exact runtime type, so systems registered for a base class are not
			// found for a derived component.
			return systems.TryGetValue(type, out var list) ? list.OfType<S>() : Enumerable.Empty<S>();
		}

		/// <summary>
		/// Keeps a live component whose type has Load or Update systems.
		/// </summary>
		public void Add(Component component)
		{
			if (SystemsOf<ILoadSystem>(component.GetType()).Any())
			{
				// Keyed by InstanceId, so adding the same component again just replaces its entry.
				loaders[component.InstanceId] = component;
			}
			if (SystemsOf<IUpdateSystem>(component.GetType()).Any())
			{
				updaters[component.InstanceId] = component;
			}
		}

		public void Remove(long instanceId)
		{
			loaders.Remove(instanceId);
			updaters.Remove(instanceId);
		}

		public void Awake<T>(T component) where T : Component
		{
			// A system runs only if it is registered for the runtime type and is an AwakeSystem of
			// the T used in the call; a mismatch is skipped without error.
			foreach (var system in SystemsOf<AwakeSystem<T>>(component.GetType()))
			{
				system.Awake(component);
			}
		}

		public void Awake<T, A>(T component, A a) where T : Component
		{
			foreach (var system in SystemsOf<AwakeSystem<T, A>>(component.GetType()))
			{
				system.Awake(component, a);
			}
		}

		public void Load()
		{
			// A snapshot, so systems may add or remove components mid-pass; a component disposed
			// earlier in the pass is skipped by the IsDisposed check.
			foreach (Component component in loaders.Values.ToArray())
			{
				foreach (ILoadSystem system in SystemsOf<ILoadSystem>(component.GetType()))
				{
					// Each system call gets its own try, so one failing system does not stop the
					// others.
					Run(() =>
					{
						if (!component.IsDisposed)
						{
							system.Run(component);
						}
					});
				}
			}
		}

		public void Update()
		{
			if (updaters.Count == 0)
			{
				return;
			}
			foreach (Component component in updaters.Values.ToArray())
			{
				foreach (IUpdateSystem system in SystemsOf<IUpdateSystem>(component.GetType()))
				{
					Run(() =>
					{
						if (!component.IsDisposed)
						{
							system.Run(component);
						}
					});
				}
			}
		}

		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		/// <summary>
		/// Runs every [Event(type)] handler with these arguments.
		/// </summary>
		public void Run<A, B>(string type, A a, B b)
		{
			if (!events.TryGetValue(type, out var list))
			{
				return;
			}
			// Handlers whose argument types differ from A and B fail the cast and are skipped
			// silently; each handler runs in its own try.
			foreach (object handler in list)
			{
				try
				{
					(handler as AEvent<A, B>)?.Run(a, b);
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
		}

		public void Register<A, B>(int id, Action<A, B> action)
		{
			if (!actions.TryGetValue(id, out var list))
			{
				actions[id] = list = new List<Delegate>();
			}
			// The same delegate can be added twice and then runs twice.
			list.Add(action);
		}

		/// <summary>
		/// Runs every action registered for id with these arguments.
		/// </summary>
		public void Run<A, B>(int id, A a, B b)
		{
			if (!actions.TryGetValue(id, out var list))
			{
				return;
			}
			// Copied so an action can Register or UnRegister during the run; every action in the
			// copy still runs.
			foreach (Delegate action in list.ToArray())
			{
				Run(() => (action as Action<A, B>)?.Invoke(a, b));
			}
		}

		/// <summary>
		/// Removes a registration equal to the given delegate (same target and method).
		/// </summary>
		public void UnRegister(int id, Delegate action)
		{
			if (actions.TryGetValue(id, out var list))
			{
				// Delegate equality decides the match, and only the first match is removed; an
				// unknown id or delegate is ignored.
				list.Remove(action);
			}
		}
	}
}
