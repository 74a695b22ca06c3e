// Stands in for Syncfusion.Calculate.CalcQuickBase, written for the members the program calls: a
// plain arithmetic formula evaluator. A formula (an optional leading '=' is dropped) has numbers,
// + - * / ^, unary signs, parentheses, comparisons (= <> < > <= >=, giving 1 or 0), variables
// written [name] whose value is set through the indexer (itself a number or formula), and the
// functions ABS SQRT EXP LN LOG LOG10 SIN COS TAN ROUND INT SUM AVERAGE MIN MAX POWER. Anything
// else throws FormatException. Results are written with the current culture's "R" format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Syncfusion.Calculate
{
	public class CalcQuickBase : IDisposable
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The formula or value stored under a variable name.</summary>
		public string this[string key]
		{
			get { string v; return values.TryGetValue(key, out v) ? v : string.Empty; }
			set { values[key] = value; }
		}

		public string ParseAndCompute(string formula)
		{
			if (formula == null) throw new ArgumentNullException("formula");
			return Compute(formula, new HashSet<string>(StringComparer.OrdinalIgnoreCase)).ToString("R", CultureInfo.CurrentCulture);
		}

		double Compute(string formula, HashSet<string> visiting)
		{
			string f = formula.Trim();
			if (f.StartsWith("=")) f = f.Substring(1);
			var p = new Parser(f, this, visiting);
			double v = p.Comparison();
			p.SkipSpace();
			if (!p.AtEnd) throw new FormatException("Unexpected '" + f.Substring(p.Pos) + "' in formula.");
			return v;
		}

		double Variable(string name, HashSet<string> visiting)
		{
			string v;
			if (!values.TryGetValue(name, out v)) throw new FormatException("Unknown variable [" + name + "].");
			double d;
			if (double.TryParse(v, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
				|| double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return d;
			if (!visiting.Add(name)) throw new FormatException("Variable [" + name + "] refers to itself.");
			try { return Compute(v, visiting); }
			finally { visiting.Remove(name); }
		}

		public void Dispose()
		{
			values.Clear();
		}

		class Parser
		{
			readonly string s;
			readonly CalcQuickBase calc;
			readonly HashSet<string> visiting;
			public int Pos;

			public Parser(string s, CalcQuickBase calc, HashSet<string> visiting)
			{
				this.s = s;
				this.calc = calc;
				this.visiting = visiting;
			}

			public bool AtEnd { get { return Pos >= s.Length; } }

			public void SkipSpace()
			{
				while (Pos < s.Length && char.IsWhiteSpace(s[Pos])) Pos++;
			}

			bool Take(string token)
			{
				SkipSpace();
				if (string.CompareOrdinal(s, Pos, token, 0, token.Length) != 0) return false;
				Pos += token.Length;
				return true;
			}

			public double Comparison()
			{
				double a = Sum();
				while (true)
				{
					if (Take("<=")) a = a <= Sum() ? 1 : 0;
					else if (Take(">=")) a = a >= Sum() ? 1 : 0;
					else if (Take("<>")) a = a != Sum() ? 1 : 0;
					else if (Take("<")) a = a < Sum() ? 1 : 0;
					else if (Take(">")) a = a > Sum() ? 1 : 0;
					else if (Take("=")) a = a == Sum() ? 1 : 0;
					else return a;
				}
			}

			double Sum()
			{
				double a = Product();
				while (true)
				{
					if (Take("+")) a += Product();
					else if (Take("-")) a -= Product();
					else return a;
				}
			}

			double Product()
			{
				double a = Unary();
				while (true)
				{
					if (Take("*")) a *= Unary();
					else if (Take("/")) a /= Unary();
					else return a;
				}
			}

			double Unary()
			{
				if (Take("-")) return -Unary();
				if (Take("+")) return Unary();
				return Power();
			}

			double Power()
			{
				double a = Primary();
				if (Take("^")) return Math.Pow(a, Unary());
				return a;
			}

			double Primary()
			{
				SkipSpace();
				if (AtEnd) throw new FormatException("Formula ends too early.");
				char c = s[Pos];
				if (Take("("))
				{
					double v = Comparison();
					if (!Take(")")) throw new FormatException("')' expected.");
					return v;
				}
				if (c == '[')
				{
					int end = s.IndexOf(']', Pos + 1);
					if (end < 0) throw new FormatException("']' expected.");
					string name = s.Substring(Pos + 1, end - Pos - 1);
					Pos = end + 1;
					return calc.Variable(name, visiting);
				}
				if (char.IsDigit(c) || c == '.')
				{
					int start = Pos;
					while (Pos < s.Length && (char.IsDigit(s[Pos]) || s[Pos] == '.')) Pos++;
					if (Pos < s.Length && (s[Pos] == 'e' || s[Pos] == 'E'))
					{
						int save = Pos++;
						if (Pos < s.Length && (s[Pos] == '+' || s[Pos] == '-')) Pos++;
						if (Pos < s.Length && char.IsDigit(s[Pos])) { while (Pos < s.Length && char.IsDigit(s[Pos])) Pos++; }
						else Pos = save;
					}
					double d;
					if (!double.TryParse(s.Substring(start, Pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
						throw new FormatException("Bad number '" + s.Substring(start, Pos - start) + "'.");
					return d;
				}
				if (char.IsLetter(c))
				{
					int start = Pos;
					while (Pos < s.Length && (char.IsLetterOrDigit(s[Pos]) || s[Pos] == '_')) Pos++;
					string name = s.Substring(start, Pos - start).ToUpperInvariant();
					if (!Take("(")) throw new FormatException("Unknown name '" + name + "'.");
					var args = new List<double>();
					if (!Take(")"))
					{
						do args.Add(Comparison()); while (Take(",") || Take(";"));
						if (!Take(")")) throw new FormatException("')' expected.");
					}
					return Function(name, args);
				}
				throw new FormatException("Unexpected '" + c + "' in formula.");
			}

			static double Function(string name, List<double> a)
			{
				Func<int, double> one = n =>
				{
					if (a.Count != n) throw new FormatException(name + " takes " + n + " argument(s).");
					return a[0];
				};
				switch (name)
				{
					case "ABS": return Math.Abs(one(1));
					case "SQRT": return Math.Sqrt(one(1));
					case "EXP": return Math.Exp(one(1));
					case "LN": return Math.Log(one(1));
					case "LOG": return a.Count == 2 ? Math.Log(a[0], a[1]) : Math.Log10(one(1));
					case "LOG10": return Math.Log10(one(1));
					case "SIN": return Math.Sin(one(1));
					case "COS": return Math.Cos(one(1));
					case "TAN": return Math.Tan(one(1));
					case "INT": return Math.Floor(one(1));
					case "ROUND": return a.Count == 2 ? Math.Round(a[0], (int)a[1], MidpointRounding.AwayFromZero) : Math.Round(one(1), MidpointRounding.AwayFromZero);
					case "POWER": one(2); return Math.Pow(a[0], a[1]);
					case "SUM": return a.Sum();
					case "AVERAGE": if (a.Count == 0) throw new FormatException("AVERAGE needs arguments."); return a.Average();
					case "MIN": if (a.Count == 0) throw new FormatException("MIN needs arguments."); return a.Min();
					case "MAX": if (a.Count == 0) throw new FormatException("MAX needs arguments."); return a.Max();
					default: throw new FormatException("Unknown function " + name + ".");
				}
			}
		}
	}
}
