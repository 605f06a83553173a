namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.CreateUser" /> function.
	/// </summary>
	public struct CreateUserOptions
	{
		/// <summary>
		/// The continuance token used to create the new user.
		/// </summary>
		public ContinuanceToken ContinuanceToken { get; set; }
	}
}
