namespace Mars.Common.Logging
{
	/// <summary>
	/// The console program's log.
	/// </summary>
	public static class CliLog
	{
		public static readonly MarsLogger Instance = new MarsLogger("CliLog");
	}

	/// <summary>
	/// The log of a second instance that hands its work to the running one.
	/// </summary>
	public static class SlaveLog
	{
		public static readonly MarsLogger Instance = new MarsLogger("SlaveLog");
	}
}
