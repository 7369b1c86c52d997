using System.Text;

/// <summary>
/// Writes a number with a dot between each group of three digits: "1234567" gives "1.234.567".
/// </summary>
public static class TextNumberDotDivider
{
	public static string Convert(string number)
	{
		var sign = number.StartsWith("-") ? "-" : "";
		var digits = number.Substring(sign.Length);
		var result = new StringBuilder();
		for (var i = 0; i < digits.Length; i++)
		{
			if (i > 0 && (digits.Length - i) % 3 == 0)
			{
				result.Append('.');
			}
			result.Append(digits[i]);
		}
		return sign + result;
	}
}
