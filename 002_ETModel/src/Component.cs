namespace ETModel
{
	/// <summary>
	/// Base of every component. InstanceId is 0 once disposed, so a captured id tells whether the
	/// component is still the same live object.
	/// </summary>
	public abstract class Component : IDisposable
	{
		public long InstanceId { get; private set; }

		public Entity Parent { get; internal set; }

		public bool IsDisposed => InstanceId == 0;

		protected Component()
		{
			InstanceId = IdGenerater.GenerateId();
		}

		public virtual void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}
			Game.EventSystem.Remove(InstanceId);
			InstanceId = 0;
			Parent?.RemoveComponent(this);
			Parent = null;
			OnDisposed();
		}

		protected virtual void OnDisposed()
		{
		}
	}

	/// <summary>
	/// A component that holds other components, one of each type.
	/// </summary>
	public class Entity : Component
	{
		private readonly Dictionary<Type, Component> components = new Dictionary<Type, Component>();

		public K AddComponent<K>() where K : Component, new()
		{
			return Attach(ComponentFactory.Create<K>(this));
		}

		public K AddComponent<K, A>(A a) where K : Component, new()
		{
			return Attach(ComponentFactory.Create<K, A>(a, this));
		}

		private K Attach<K>(K component) where K : Component
		{
			if (components.ContainsKey(typeof(K)))
			{
				component.Dispose();
				throw new InvalidOperationException($"component already added: {typeof(K).Name}");
			}
			components.Add(typeof(K), component);
			return component;
		}

		public K GetComponent<K>() where K : Component
		{
			return components.TryGetValue(typeof(K), out var component) ? (K)component : null;
		}

		internal void RemoveComponent(Component component)
		{
			if (components.TryGetValue(component.GetType(), out var c) && c == component)
			{
				components.Remove(component.GetType());
			}
		}

		protected override void OnDisposed()
		{
			foreach (var component in components.Values.ToArray())
			{
				component.Dispose();
			}
			components.Clear();
			base.OnDisposed();
		}
	}

	/// <summary>
	/// A component of which one lives at a time: Instance is set on creation and cleared on
	/// dispose.
	/// </summary>
	public abstract class SingleComponent<T> : Component where T : SingleComponent<T>
	{
		public static T Instance { get; private set; }

		protected SingleComponent()
		{
			Instance = (T)this;
		}

		protected override void OnDisposed()
		{
			if (Instance == this)
			{
				Instance = null;
			}
			base.OnDisposed();
		}
	}

	public abstract class SingleEntity<T> : Entity where T : SingleEntity<T>
	{
		public static T Instance { get; private set; }

		protected SingleEntity()
		{
			Instance = (T)this;
		}

		protected override void OnDisposed()
		{
			if (Instance == this)
			{
				Instance = null;
			}
			DoDispose();
		}

		/// <summary>
		/// The entity's own clean-up; the base disposes its components.
		/// </summary>
		protected virtual void DoDispose()
		{
			base.OnDisposed();
		}
	}

	/// <summary>
	/// Creates components and runs their Awake systems.
	/// </summary>
	public static class ComponentFactory
	{
		public static T Create<T>(Entity parent = null) where T : Component, new()
		{
			var component = new T { Parent = parent };
			Game.EventSystem.Add(component);
			Game.EventSystem.Awake(component);
			return component;
		}

		public static T Create<T, A>(A a, Entity parent = null) where T : Component, new()
		{
			var component = new T { Parent = parent };
			Game.EventSystem.Add(component);
			Game.EventSystem.Awake(component, a);
			return component;
		}
	}
}
