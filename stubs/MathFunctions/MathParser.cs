// Stand-in for the MathFunctions formula parser asset (not shipped): evaluates wave formulas in decimal.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MathFunctions
{
	/// <summary>Parameters a formula may name by letter.</summary>
	public enum Parameters { N }

	/// <summary>
	/// Recursive descent over + - * / ( ), unary minus, decimal numbers and parameter letters.
	/// </summary>
	public class MathParser
	{
		public Dictionary<Parameters, decimal> Parameters = new Dictionary<Parameters, decimal>();

		string text;
		int pos;

		public decimal Calculate(string formula)
		{
			text = formula;
			pos = 0;
			decimal value = Sum();
			Skip();
			if (pos < text.Length)
				throw new FormatException("Unexpected '" + text[pos] + "' at " + pos + " in \"" + text + "\"");
			return value;
		}

		void Skip() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

		bool Take(char c)
		{
			Skip();
			if (pos < text.Length && text[pos] == c) { pos++; return true; }
			return false;
		}

		decimal Sum()
		{
			decimal value = Product();
			while (true)
			{
				if (Take('+')) value += Product();
				else if (Take('-')) value -= Product();
				else return value;
			}
		}

		decimal Product()
		{
			decimal value = Unary();
			while (true)
			{
				if (Take('*')) value *= Unary();
				else if (Take('/')) value /= Unary();
				else return value;
			}
		}

		decimal Unary()
		{
			if (Take('-')) return -Unary();
			if (Take('+')) return Unary();
			return Primary();
		}

		decimal Primary()
		{
			if (Take('('))
			{
				decimal value = Sum();
				if (!Take(')')) throw new FormatException("Missing ')' in \"" + text + "\"");
				return value;
			}
			Skip();
			int start = pos;
			if (pos < text.Length && char.IsLetter(text[pos]))
			{
				while (pos < text.Length && char.IsLetterOrDigit(text[pos])) pos++;
				string name = text.Substring(start, pos - start);
				Parameters p;
				if (!Enum.TryParse(name, out p))
					throw new FormatException("Unknown parameter '" + name + "' in \"" + text + "\"");
				return Parameters[p];
			}
			while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
			if (pos == start) throw new FormatException("Number expected at " + pos + " in \"" + text + "\"");
			return decimal.Parse(text.Substring(start, pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
		}
	}
}
