// Stand-in for the outside billing (payment) service: it knows of no payment, so every role is
// unpaid, until a test's own call marks one.
namespace ETModel
{
	public static class Billing
	{
		private static readonly Dictionary<string, List<int>> paid = new Dictionary<string, List<int>>();

		/// <summary>
		/// Marks a payment of amount by the role. Only tests call this.
		/// </summary>
		public static void MarkPaid(string guid, int amount)
		{
			lock (paid)
			{
				paid.Add(guid, amount);
			}
		}

		/// <summary>
		/// The role's payments not taken before; none while it is unpaid.
		/// </summary>
		public static List<int> TakePaid(string guid)
		{
			lock (paid)
			{
				return paid.Remove(guid, out var amounts) ? amounts : new List<int>();
			}
		}
	}
}
