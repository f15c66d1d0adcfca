namespace QuareFen.Account.Startup
{
	/// <summary>
	/// The <see cref="StartupLoginPolicy"/> of a client app. 
	/// </summary>
	public readonly record struct StartupLoginPolicy(bool IsEnabled, int MaxViews, int Frequency)
	{
		/// <summary>
		/// Empty <see cref="StartupLoginPolicy"/>, with <see cref="IsEnabled"/> <see langword="false"/>,
		/// and all limits to be 0.
		/// </summary>
		public static StartupLoginPolicy Disabled { get; } = new StartupLoginPolicy(false, 0, 0);
	}
}
