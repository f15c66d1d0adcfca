namespace QuareFen.Account.Social
{
	/// <param name="ProviderName">Name of social network to show to the user. Example: "Your Apple account is now linked...".</param>
	/// <param name="SuccessHeading">H1 text on the success completion page. Example: "Thank You!". Keep it relatively short to avoid it to be render on multiple rows to the user.</param>
	/// <param name="SuccessText">Text of the success completion page.</param>
	/// <param name="ErrorHeading">H1 text on the completion page when an error occurs. Example: "Ohh snap!". Keep it relatively short to avoid it to be render on multiple rows to the user.</param>
	/// <param name="ErrorText">Text of the error completion page.</param>
	/// <param name="ButtonText">Text shown on the button on pages.</param>
	public sealed record CompletionPageWording(
		string ProviderName,
		string SuccessHeading,
		string SuccessText,
		string ErrorHeading,
		string ErrorText,
		string ButtonText);
}
