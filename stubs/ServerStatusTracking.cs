// STAND-IN for the server status tracking of the navigation client: the master (model server) is
// online unless a caller sets LastMasterStatusChangedEventArgs otherwise.
using System;

namespace Torrimex.Obdatra.ServerStatusTracking
{
	[Flags]
	public enum MasterStatusFlags
	{
		None = 0,
		Online = 1
	}

	public class MasterStatusChangedEventArgs : EventArgs
	{
		public MasterStatusChangedEventArgs(MasterStatusFlags flags)
		{
			MasterStatusFlags = flags;
		}

		public MasterStatusFlags MasterStatusFlags { get; private set; }
	}

	public class NodeStatusRegister
	{
		public static readonly NodeStatusRegister Instance = new NodeStatusRegister();

		public MasterStatusChangedEventArgs LastMasterStatusChangedEventArgs { get; set; } = new MasterStatusChangedEventArgs(MasterStatusFlags.Online);
	}

	public static class MasterStatusHelper
	{
		public static bool IsOnline(MasterStatusFlags flags)
		{
			return (flags & MasterStatusFlags.Online) != 0;
		}
	}
}
