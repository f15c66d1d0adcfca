namespace QuareFen.Account.Social
{
	/// <summary>
	/// The text to adapt the completion page to a specific social network.
	/// </summary>
	public sealed record CompletionPageText(
		string Template,

		string ProviderName,
		string SuccessHeading,
		string SuccessText,
		string ErrorHeading,
		string ErrorText,
		string ButtonText,

		string ReturnToAppUri);
}
