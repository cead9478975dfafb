// Stands in for the behaviour-tree library the battle nodes are written for: its editor
// attributes (the server ignores them), the shared Fix3 value and its log. Only what the
// nodes use.
namespace NPBehave
{
	public enum BoolTest
	{
		ShowIfTrue,
	}

	/// <summary>
	/// Values for an editor popup.
	/// </summary>
	public class PopupValues<T>
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NodeMenuLabelAttribute : Attribute
	{
		public NodeMenuLabelAttribute(string menuPath)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class CustomLabelAttribute : Attribute
	{
		public CustomLabelAttribute(string label)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class PopupAttribute : Attribute
	{
		public PopupAttribute(string[] values, string[] options)
		{
		}

		public PopupAttribute(int[] values, string[] options)
		{
		}

		public PopupAttribute(string valuesSource, bool autoUpdate)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ConditionalAttribute : Attribute
	{
		public ConditionalAttribute(string valueSource, BoolTest test = BoolTest.ShowIfTrue)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeFieldListAttribute : Attribute
	{
		public string EmptyLabel { get; set; }
		public string CustomLabel { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeReferenceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ReferenceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SharedValueReferenceAttribute : Attribute
	{
		public SharedValueReferenceAttribute(string label)
		{
		}
	}

	/// <summary>
	/// A Fix3 a tree can share between nodes; here a plain value.
	/// </summary>
	[Serializable]
	public class SharedFix3
	{
		public Fix3 Value;
	}

	public static class Log
	{
		public static void Error(string message) => ETModel.Log.Error(message);
	}
}
