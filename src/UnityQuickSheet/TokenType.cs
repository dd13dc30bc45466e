/*
 * Token categories used when splitting CSV text into commas, quotes and values.
 */
namespace UnityQuickSheet
{
	/// <summary>
	/// CSV separation of the token type
	/// </summary>
	public enum TokenType {
		Comma,
		Quote,
		Value,
	}
}
