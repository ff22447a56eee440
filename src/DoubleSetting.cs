using System.Globalization;
using System.Runtime.InteropServices;

/// <summary>
/// A length kept as text in the invariant format, so task files stay portable across machine
/// locales.
/// </summary>
[ComVisible(false)]
public sealed class DoubleSetting
{
	private string text = string.Empty;

	public DoubleSetting()
	{
	}

	public string GetText()
	{
		return text;
	}

	public void SetText(string value)
	{
		text = value;
	}

	/// <summary>
	/// Empty or unparsable text gives 0.
	/// </summary>
	public double GetValue()
	{
		double value;
		if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		return 0.0;
	}

	public void SetValue(double value)
	{
		text = value.ToString(CultureInfo.InvariantCulture);
	}
}
