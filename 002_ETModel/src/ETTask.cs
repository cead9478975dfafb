/*
 * Async plumbing for the game thread. ETTask and ETTask<T> are single-use awaitables that the
 * compiler drives through the matching method builders, and ETVoid marks fire-and-forget methods
 * whose builder logs failures. Start runs a method body synchronously up to its first pending
 * await, which then hooks the state machine's MoveNext as a continuation. Completing a task runs
 * its continuations inline. OneThreadSynchronizationContext queues work posted from any thread
 * until the game thread's Update drains it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace ETModel
{
	/// <summary>
	/// An awaitable that completes once. Continuations run on the thread that completes it, which
	/// is the game thread; awaited BCL tasks come back through the game thread's context.
	/// </summary>
	public abstract class ETTaskCompletion : ICriticalNotifyCompletion
	{
		/// <summary>
		/// Any nonzero value counts as completed for IsCompleted and OnCompleted; only 2 makes
		/// GetResult rethrow.
		/// </summary>
		protected int state; // 0 pending, 1 done, 2 faulted
		/// <summary>
		/// Multicast: every awaiter added while pending is combined here, and all of them run in
		/// the order they subscribed.
		/// </summary>
		private Action continuation;
		private ExceptionDispatchInfo exception;

		public bool IsCompleted => state != 0;

		protected void Complete(int result)
		{
			// A task completes once, so SetResult or SetException may be called once per task;
			// CompletedTask and FromResult tasks start completed.
			if (state != 0)
			{
				throw new InvalidOperationException("ETTask already completed");
			}
			state = result;
			// Cleared before invoking so the delegates are released; anything that subscribes
			// during the invocation sees state set and runs at once.
			var c = continuation;
			continuation = null;
			c?.Invoke();
		}

		public void SetException(Exception e)
		{
			// Capturing keeps the original stack trace, which Throw restores when the awaiting
			// code resumes.
			exception = ExceptionDispatchInfo.Capture(e);
			Complete(2);
		}

		protected void ThrowIfFaulted()
		{
			if (state == 2)
			{
				exception.Throw();
			}
		}

		public void OnCompleted(Action action)
		{
			if (state != 0)
			{
				// Already completed: the continuation runs synchronously on the caller's thread
				// instead of being stored.
				action();
				return;
			}
			continuation += action;
		}

		public void UnsafeOnCompleted(Action action) => OnCompleted(action);

		/// <summary>
		/// Runs without being awaited; a failure is logged.
		/// </summary>
		public void Coroutine()
		{
			// On success this does nothing; a fault is logged instead of rethrown, since no
			// GetResult call follows.
			OnCompleted(() =>
			{
				if (state == 2)
				{
					Log.Error(exception.SourceException);
				}
			});
		}
	}

	[AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder))]
	public class ETTask : ETTaskCompletion
	{
		public static ETTask CompletedTask { get; } = new ETTask { state = 1 };

		/// <summary>
		/// The task is its own awaiter, which is why it carries IsCompleted, OnCompleted and
		/// GetResult.
		/// </summary>
		public ETTask GetAwaiter() => this;

		public void GetResult() => ThrowIfFaulted();

		public void SetResult() => Complete(1);
	}

	[AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder<>))]
	public class ETTask<T> : ETTaskCompletion
	{
		private T result;

		public static ETTask<T> FromResult(T value) => new ETTask<T> { state = 1, result = value };

		public ETTask<T> GetAwaiter() => this;

		public T GetResult()
		{
			ThrowIfFaulted();
			return result;
		}

		public void SetResult(T value)
		{
			// The result is stored before Complete, so continuations invoked inside it read the
			// value through GetResult.
			result = value;
			Complete(1);
		}
	}

	/// <summary>
	/// Fire-and-forget async method: it starts at once and logs what it throws.
	/// </summary>
	[AsyncMethodBuilder(typeof(ETAsyncVoidMethodBuilder))]
	public struct ETVoid
	{
		/// <summary>
		/// Has no effect; the method began running when it was called.
		/// </summary>
		public void Coroutine()
		{
		}
	}

	public struct ETAsyncTaskMethodBuilder
	{
		private ETTask task;

		public static ETAsyncTaskMethodBuilder Create() => new ETAsyncTaskMethodBuilder { task = new ETTask() };

		public ETTask Task => task;

		public void SetException(Exception e) => task.SetException(e);

		public void SetResult() => task.SetResult();

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			// MoveNext becomes the awaiter's continuation, so the method resumes on whichever
			// thread completes the awaited task.
			awaiter.OnCompleted(stateMachine.MoveNext);
		}

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
		}

		/// <summary>
		/// Runs the body synchronously until its first await on an incomplete task, so the returned
		/// task may already be complete.
		/// </summary>
		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

		public void SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	public struct ETAsyncTaskMethodBuilder<T>
	{
		private ETTask<T> task;

		public static ETAsyncTaskMethodBuilder<T> Create() => new ETAsyncTaskMethodBuilder<T> { task = new ETTask<T>() };

		public ETTask<T> Task => task;

		public void SetException(Exception e) => task.SetException(e);

		public void SetResult(T value) => task.SetResult(value);

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			awaiter.OnCompleted(stateMachine.MoveNext);
		}

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
		}

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

		public void SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	public struct ETAsyncVoidMethodBuilder
	{
		public static ETAsyncVoidMethodBuilder Create() => default;

		public ETVoid Task => default;

		/// <summary>
		/// An exception escaping the method is only logged here and never reaches the caller.
		/// </summary>
		public void SetException(Exception e) => Log.Error(e);

		public void SetResult()
		{
		}

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			awaiter.OnCompleted(stateMachine.MoveNext);
		}

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
		}

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

		public void SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	/// <summary>
	/// The game thread's context: posted continuations wait here until the main loop runs them.
	/// </summary>
	public class OneThreadSynchronizationContext : SynchronizationContext
	{
		public static OneThreadSynchronizationContext Instance { get; } = new OneThreadSynchronizationContext();

		private readonly System.Collections.Concurrent.ConcurrentQueue<Action> queue = new();

		public int ThreadId { get; private set; }

		/// <summary>
		/// Call on the game thread itself: it records that thread and makes this the current
		/// context only for the calling thread.
		/// </summary>
		public void Install()
		{
			ThreadId = Environment.CurrentManagedThreadId;
			SetSynchronizationContext(this);
		}

		public void Update()
		{
			// Dequeues until the queue is empty, so actions posted while draining, including by
			// these actions, run in the same call.
			while (queue.TryDequeue(out var action))
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					// Each action is guarded separately, so one failure is logged and the rest of
					// the queue still runs.
					Log.Error(e);
				}
			}
		}

		public override void Post(SendOrPostCallback callback, object state) => Post(() => callback(state));

		/// <summary>
		/// The concurrent queue lets thread-pool completions enqueue from any thread while the game
		/// thread drains.
		/// </summary>
		public void Post(Action action) => queue.Enqueue(action);
	}
}
