namespace ETModel
{
	/// <summary>
	/// Keeps a class out of the editor's object hierarchy; the server ignores it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class HideInHierarchyAttribute : Attribute
	{
	}
}
