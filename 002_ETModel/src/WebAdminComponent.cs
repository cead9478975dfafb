namespace ETModel
{
	/// <summary>
	/// The connection to the web admin backend at App.WebAdminUrl.
	/// </summary>
	public class WebAdminComponent : SingleComponent<WebAdminComponent>
	{
		public string Url = App.WebAdminUrl;
		public HttpClient Client = new HttpClient();

		protected override void OnDisposed()
		{
			base.OnDisposed();
			this.Client.Dispose();
		}
	}
}
