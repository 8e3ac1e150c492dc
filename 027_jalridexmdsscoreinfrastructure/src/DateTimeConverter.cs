/*
 * Writes DateTime values as invariant-culture "yyyy-MM-dd HH:mm:ss" strings and reads them back,
 * falling back to general parsing for other string forms.
 */
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Used to (de)serialize a <see cref="DateTime"/> instance.
/// </summary>
public sealed class DateTimeConverter : JsonConverter<DateTime>
{
	/// <summary>
	/// No fractional seconds or offset are written, so sub-second precision and Kind are dropped on
	/// write.
	/// </summary>
	private const string Format = "yyyy-MM-dd HH:mm:ss";

	public override DateTime Read(
		ref System.Text.Json.Utf8JsonReader reader,
		Type typeToConvert,
		System.Text.Json.JsonSerializerOptions options)
	{
		if (reader.TokenType is System.Text.Json.JsonTokenType.String &&
		    reader.GetString() is { } serialized)
		{
			// A string in the exact format is taken as UTC and returned with Kind Utc.
			if (DateTime.TryParseExact(
				    serialized, Format, System.Globalization.CultureInfo.InvariantCulture,
				    System.Globalization.DateTimeStyles.AssumeUniversal |
				    System.Globalization.DateTimeStyles.AdjustToUniversal, out var result))
			{
				return result;
			}

			// Fallback for other invariant-culture forms; these are not forced to UTC and keep
			// whatever Kind the parser gives.
			if (DateTime.TryParse(serialized, System.Globalization.CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
		}

		// Non-string tokens and text that neither parse accepts all end here.
		throw new System.Text.Json.JsonException("Unable to convert value to DateTime.");
	}

	public override void Write(
		System.Text.Json.Utf8JsonWriter writer,
		DateTime value,
		System.Text.Json.JsonSerializerOptions options) =>
		writer.WriteStringValue(value.ToString(
			Format,
			System.Globalization.CultureInfo.InvariantCulture));
}
