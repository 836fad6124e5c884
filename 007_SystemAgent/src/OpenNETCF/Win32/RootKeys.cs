namespace OpenNETCF.Win32
{
	#region Root Keys for Win32
	/// <summary>
	/// Registry root keys
	/// </summary>
	public enum RootKeys : uint
	{
		/// <summary>
		/// Parent to all user configuration
		/// </summary>
		ClassesRoot = 0x80000000,
		/// <summary>
		/// Key to current user
		/// </summary>
		CurrentUser = 0x80000001,
		/// <summary>
		/// Key to machine setting
		/// </summary>
		LocalMachine = 0x80000002,
		/// <summary>
		/// Key to root user
		/// </summary>
		Users = 0x80000003
	}
	#endregion
}
