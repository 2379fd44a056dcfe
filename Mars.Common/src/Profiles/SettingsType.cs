namespace Mars.Common.Profiles
{
	/// <summary>
	/// How a module registers its settings with the profile system.
	/// </summary>
	public enum SettingsType
	{
		General,
		User
	}
}
