namespace ETModel
{
	// Serial coroutine executor (DistServerComponent.Reader/Writer). No caller uses a member yet.
	public class CorExecutor
	{
	}

	// Single-flight shared async load (ZoneFigureComponent.Task). No caller uses a member yet.
	public class ShareTask
	{
	}
}
