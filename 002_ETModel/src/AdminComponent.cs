namespace ETModel
{
	/// <summary>
	/// The admin (operations) side; the operations it is asked for run on the web admin backend.
	/// </summary>
	public class AdminComponent : SingleComponent<AdminComponent>
	{
	}
}
