using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.ServerStatusTracking;

namespace Torrimex.Obdatra.OfflineHandling
{
	/// <summary>
	/// Wraps a menu handler so that it runs only while the master is online.
	/// </summary>
	public class OfflineHandlingMultiChangedEventHandler
	{
		private readonly MultiChangedEventHandler _handler;

		public OfflineHandlingMultiChangedEventHandler(MultiChangedEventHandler handler)
		{
			_handler = handler;
		}

		public MultiChangedEventHandler EventHandler
		{
			get { return OnMultiChanged; }
		}

		private void OnMultiChanged(object sender, MultiChangedEventArgs e)
		{
			if (MasterStatusHelper.IsOnline(NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs.MasterStatusFlags))
			{
				_handler(sender, e);
			}
		}
	}
}
