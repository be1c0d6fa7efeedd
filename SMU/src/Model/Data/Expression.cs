/*
 * Turns a formula string into a tree of IFunction objects and keeps the latest parse error for
 * display. Setting Value converts the text to ASCII and parses it at once, while Function parses
 * on demand when no tree is cached. Parse splits the text at operator characters and folds signs
 * and split exponent literals into numbers. It then replaces each bracket group, with any named
 * function before it, by a recursively parsed subtree, and folds ^, then * and /, then + and -.
 * Every token receives the shared Per, Point, F, PI, E, Rand and five measured-value objects, and
 * those measured-value objects all read the one DataPoints list. Any syntax failure stores
 * errorInfo and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace SMU.Model.Data
{
	public class Expression : ModelBase
	{
		/// <summary>
		/// Starts as NONE so ValueIsValid is true before any parse. BuildErrorInfo replaces it on
		/// every failure, and Parse resets it only when it returns a non-null tree.
		/// </summary>
		ParseErrorInfo errorInfo = new ParseErrorInfo(ParseError.NONE, 0, "");
		List<FunctionHelp> functionHelps;
		/// <summary>
		/// The single list that the five measured-value objects read; the DataPoints setter hands
		/// any replacement to all of them.
		/// </summary>
		List<SMUDataPoint> dataPoints = new List<SMUDataPoint>();

		/// <summary>
		/// Mirrored into per by the MinPoint and MaxPoint setters.
		/// </summary>
		int minPoint = 0;
		int maxPoint = 0;
		string expression;
		Per per;
		Point point;
		F f;
		Amp amp;
		Rand rand;
		E e;
		PI pi;
		VoltageValue voltageValue;
		CurrentValue currentValue;
		PowerValue powerValue;
		ResistanceValue resistanceValue;
		ElapsedTimeValue elapsedTimeValue;
		/// <summary>
		/// Cached parse result. Null makes the Function getter parse Value again.
		/// </summary>
		IFunction function;
		/// <summary>
		/// Chooses the help list and whether PULSE and ECG calls are accepted.
		/// </summary>
		ExpressionType type;

		public Expression(ExpressionType type)
		{
			this.type = type;
			voltageValue = new VoltageValue(dataPoints);
			currentValue = new CurrentValue(dataPoints);
			powerValue = new PowerValue(dataPoints);
			resistanceValue = new ResistanceValue(dataPoints);
			elapsedTimeValue = new ElapsedTimeValue(dataPoints);
			// Set through the fields, not the properties: the MinPoint and MaxPoint setters call
			// per, which is still null at this point.
			minPoint = 0;
			maxPoint = 0;
			// Per starts with both points at 0, and F is built on this same Per instance, so later
			// SetMinPoint and SetMaxPoint calls act on the object F holds as long as Per is not
			// replaced.
			Per = new Per(MinPoint, MaxPoint);
			F = new F(per);
			Point = new Point();
			Rand = new Rand();
			E = new E();
			PI = new PI();
			functionHelps = new List<FunctionHelp>();
			// Runs last because the list it fills depends on type.
			AddFunctionHelp();
		}

		public ExpressionType Type { get { return type; } }

		/// <summary>
		/// Always 0 here, whatever the formula.
		/// </summary>
		public override double Max { get { return 0; } }
		public override double Min { get { return 0; } }
		/// <summary>
		/// Each setter also updates the current per object, the one every token and each Pulse or
		/// Ecg node was given.
		/// </summary>
		public int MinPoint { get { return minPoint; } set { minPoint = value; per.SetMinPoint(value); } }
		public int MaxPoint { get { return maxPoint; } set { maxPoint = value; per.SetMaxPoint(value); } }
		public Per Per { get { return per; } set { per = value; } }
		public Point Point { get { return point; } set { point = value; } }
		public F F { get { return f; } set { f = value; } }
		public Amp Amp { get { return amp; } set { amp = value; } }
		public Rand Rand { get { return rand; } set { rand = value; } }
		public E E { get { return e; } set { e = value; } }
		public PI PI { get { return pi; } set { pi = value; } }

		public ParseErrorInfo ErrorInfo { get { return errorInfo; } }
		/// <summary>
		/// Setting converts to ASCII, then parses straight away and rethrows any parse exception
		/// after notifying; a null converted string is stored without parsing or notification.
		/// </summary>
		public string Value 
		{
			get { return expression; }
			set 
			{
				var result = Utility.UnicodeToAsciiConverter.ConvertToAscii(value);
				expression = result;
				if (expression != null)
				{
					try
					{
						// Cleared before parsing so a failed parse leaves no stale tree; the next
						// Function get then tries again.
						function = null;
						function = Parse(expression);
						RaisePropertyChanged("Value", true, true, true);
					}
					catch
					{
						// Notify before rethrowing so listeners still see the new text, and
						// ErrorMessage already holds the failure stored by BuildErrorInfo.
						RaisePropertyChanged("Value", true, true, true);
						throw;
					}
				}
			} 
		}

		public IFunction Function
		{
			get
			{
				// Parse returns null for null or empty text, so such a Value is parsed again on
				// every get; bad syntax makes this getter throw.
				if (function == null)
				{
					function = null;
					function = Parse(Value);
					return function;
				}
				else
				{
					return function;
				}
			}
		}

		/// <summary>
		/// Reports the state left by the last parse that touched errorInfo, including one run by
		/// IsValidValue.
		/// </summary>
		public bool ValueIsValid { get { return errorInfo.Error == ParseError.NONE; } }
		public string ErrorMessage { get { return errorInfo.Message; } }
		public List<FunctionHelp> FunctionHelps { get { return functionHelps; } }

		public List<SMUDataPoint> DataPoints 
		{ 
			get { return dataPoints; } 
			set 
			{ 
				// Each measured-value object is rebound to the same new list so they keep reading
				// one shared source.
				dataPoints = value;
				this.voltageValue.DataPoints = value;
				this.currentValue.DataPoints = value;
				this.powerValue.DataPoints = value;
				this.resistanceValue.DataPoints = value;
				this.elapsedTimeValue.DataPoints = value;
				RaisePropertyChanged("DataPoints", false, true, false);
			}
		}

		/// <summary>
		/// Validates by parsing and catching any exception. It leaves the cached function unchanged
		/// but can update errorInfo, so ErrorMessage then describes this candidate.
		/// </summary>
		public override bool IsValidValue(object value)
		{
			if (value.GetType() == typeof(string))
			{
				try
				{
					Parse((string)value);
					return errorInfo.Error == ParseError.NONE;
				}
				catch
				{
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the parsed tree, or null for null or empty text; syntax errors throw from the
		/// helpers after errorInfo is set.
		/// </summary>
		public IFunction Parse(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return null;
			}

			// Replace removes every space in one call, so this body runs at most once.
			while(expression.Contains(' '))
			{
				expression = expression.Replace(" ", "");
			}

			//gets through one edge case where 'E' gets split into an operator.
			if (expression.ToUpperInvariant().Contains("E"))
			{
				try
				{
					// Only a whole-string number returns here, e.g. "1e-3" gives Value 0.001; text
					// such as "EXP(1)" or "2*1e-3" fails TryParse and goes on to the tokeniser.
					if (double.TryParse(expression, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double res))
					{
						return new Value(res);
					}
				}
				catch { }

				//ok who knows what this is about throw it to the loop below?
			}
			
			// Each operator character becomes its own part flagged as an operator, and each run
			// between operators becomes one operand part; e.g. "-1*2" gives "-", "1", "*", "2".
			var operators = ExpressionPart.AllOperators;
			List<ExpressionPart> parts = new List<ExpressionPart>();
			string part = "";
			for (int i = 0; i < expression.Length; i++)
			{
				if (operators.Contains(expression[i]))
				{
					if (part != "")
					{
						parts.Add(new ExpressionPart(part, false, per, point, f, pi, e, rand, voltageValue, currentValue, powerValue, resistanceValue, elapsedTimeValue, type));
					}
					part = "";
					part += expression[i].ToString();
					parts.Add(new ExpressionPart(part, true, per, point, f, pi, e, rand, voltageValue, currentValue, powerValue, resistanceValue, elapsedTimeValue, type));
					part = "";
				}
				else
				{
					part += expression[i].ToString();
				}
			}

			if (part != "")
			{
				parts.Add(new ExpressionPart(part, false, per, point, f, pi, e, rand, voltageValue, currentValue, powerValue, resistanceValue, elapsedTimeValue, type));
			}

			//at this point there may also be two operators together, which can be a valid expression. e.g. -1*2 which would otherwise fail
			for (int i = 0; i < parts.Count; i++)
			{
				// A leading + or - followed by a number folds into it when at least three parts
				// exist: "-1*2" becomes "-1", "*", "2", with the Value negated in place. A lone
				// "-5" has only two parts and is left for the subtraction pass.
				if (i == 0 && i < parts.Count - 2)
				{
					if (parts[i].OperatorType == Operator.ADD || parts[i].OperatorType == Operator.SUB)
					{
						if (parts[i + 1].Converted && parts[i + 1].Function.GetType() == typeof(Model.Data.Value))
						{
							if (parts[i].OperatorType == Operator.SUB)
							{
								((Model.Data.Value)parts[i + 1].Function).Negate();
							}
							parts[i + 1].Part = parts[i].Part + parts[i + 1].Part;
							// Drop the sign and step back so the loop resumes at the merged
							// number.
							parts.RemoveAt(i);
							i--;
							continue;
						}
					}
				}

				// A + or - after an operator other than ")" is a sign: "2*-3" becomes "2", "*",
				// "-3". After ")" or an operand, as in "(2)-3" or "2-3", it stays a binary
				// operator.
				if (i < parts.Count - 1)
				{
					if (parts[i].OperatorType == Operator.ADD || parts[i].OperatorType == Operator.SUB)
					{
						if (parts[i + 1].Converted && parts[i + 1].Function.GetType() == typeof(Model.Data.Value) && i > 0 && parts[i - 1].IsOperator && parts[i - 1].OperatorType != Operator.CLOSEBRACKET)
						{
							if (parts[i].OperatorType == Operator.SUB)
							{
								((Model.Data.Value)parts[i + 1].Function).Negate();
							}
							parts[i + 1].Part = parts[i].Part + parts[i + 1].Part;
							parts.RemoveAt(i);
							i--;
						}
					}
				}
			}

			// CheckParts throws instead of returning false here, and errorInfo is reset only when
			// a tree is actually built.
			if (CheckParts(parts))
			{
				var result = ParseSub(parts);
				if (result != null)
				{
					errorInfo = new ParseErrorInfo(ParseError.NONE, 0, "");
				}
				return result;
			}

			return null;
		}

		/// <summary>
		/// Rejects unbalanced brackets and a formula starting with *, / or ^. A leading + or - is
		/// allowed. Throws on failure, so the false return is not reached in practice. An empty
		/// list is reported as a syntax error.
		/// </summary>
		bool CheckParts(List<ExpressionPart> parts)
		{
			// Only the net count is checked, so ")(" passes here and is rejected later by
			// PartsBetweenBrackets.
			int brackets = 0;
			string full = "";
			foreach (var item in parts)
			{
				full += item.Part;
				if (item.OperatorType == Operator.OPENBRACKET) 
				{ 
					brackets++;
				}
				else if (item.OperatorType == Operator.CLOSEBRACKET)
				{
					brackets--;
				}
			}

			if (brackets != 0)
			{
				// BuildErrorInfo takes a part index; the text length is never smaller than the
				// part count, so the marker lands at the end.
				BuildErrorInfo(parts, ParseError.UNBALANCED_BRACKETS, full.Length, throwException:true);
				return false;
			}

			if (parts.Count == 0)
			{
				BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, 0, throwException: true);
				return false;
			}

			switch (parts[0].Part)
			{
				case "*":
				case "/":
				case "^":
					BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, 1, throwException: true);
					return false;
			}

			return true;
		}

		/// <summary>
		/// Builds one tree from a token list and calls itself for each bracket group and function
		/// argument, so every nesting level goes through CheckParts again.
		/// </summary>
		public IFunction ParseSub(List<ExpressionPart> parts)
		{
			if (!CheckParts(parts))
			{
				return null;
			}

			// Runs first so split exponent literals are single numbers before brackets and
			// operators are folded.
			SearchForNumbers(ref parts);

			// Each pass handles the unconverted "(" parts it reaches. A function call ends the
			// pass with break, and the while loop rescans from index 0 because the list has
			// shrunk.
			while (GetUnConvertedCount(parts, Operator.OPENBRACKET) > 0)
			{
				for (int i = 0; i < parts.Count; i++)
				{
					var bit = parts[i];
					if (bit.IsOperator && bit.OperatorType == Operator.OPENBRACKET)
					{
						// Trace for "2*SIN(1)": the group is "(", "1", ")", full is "(1)", the
						// list becomes "2", "*", "SIN", "(", and the inner list becomes "1".
						var betweenBrackets = PartsBetweenBrackets(parts, i);
						string full = "";
						foreach (var item in betweenBrackets)
						{
							full += item.Part;
						}

						// Removes all but one group part, leaving the "(" at index i to hold the
						// result.
						for (int bb = 1, bbCnt = betweenBrackets.Count; bb < bbCnt; bb++)
						{
							parts.RemoveAt(i);
						}

						// Strip the outer brackets; for "()" the inner list is empty and the
						// recursive CheckParts throws a syntax error.
						betweenBrackets.RemoveAt(betweenBrackets.Count - 1);
						betweenBrackets.RemoveAt(0);

						if (i > 0)
						{
							// A preceding name, compared case-insensitively, turns the group into
							// that function's argument: the name part takes the new node with text
							// such as "SIN(1)", and the leftover "(" is removed.
							if (parts[i - 1].Part.ToUpperInvariant() == "SIN")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Sin(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "COS")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Cos(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "ASIN")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new ASin(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "ACOS")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new ACos(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "LN")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Ln(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "LOG")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Log(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "EXP")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Exp(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "ABS")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Abs(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "SQRT")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Sqrt(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
							if (parts[i - 1].Part.ToUpperInvariant() == "CEIL")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Ceiling(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}

							if (parts[i - 1].Part.ToUpperInvariant() == "FLOOR")
							{
								full = parts[i - 1].Part + full;
								parts[i - 1].SetFunction(new Floor(ParseSub(betweenBrackets)), full);
								parts.RemoveAt(i);
								i--;
								break;
							}

							// PULSE needs exactly five top-level arguments, each parsed on its
							// own, and receives this Per. For Graph expressions the name is not
							// matched and the group is parsed as a plain bracket instead.
							if (parts[i - 1].Part.ToUpperInvariant() == "PULSE" && this.type == ExpressionType.Arb) // Pulse is not support in Graph expressions
							{
								full = parts[i - 1].Part + full;

								List<List<ExpressionPart>> partsBetweenCommas = PartsBetweenCommas(betweenBrackets);

								if (partsBetweenCommas == null)
								{
									BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, position: i - 1, throwException: true);
									return null;
								}

								if (partsBetweenCommas.Count != 5)
								{
									BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, position: i - 1, throwException: true);
									return null;
								}
								// Pulse Ex)  1, 5, 0.001, 0.0001, 0.0001
							
								parts[i - 1].SetFunction(new Pulse(ParseSub(partsBetweenCommas[0]), ParseSub(partsBetweenCommas[1]), ParseSub(partsBetweenCommas[2]), ParseSub(partsBetweenCommas[3]), ParseSub(partsBetweenCommas[4]), this.Per), full);
								parts.RemoveAt(i);
								i--;
								break;
							}

							// ECG works like PULSE but needs thirteen arguments.
							if (parts[i - 1].Part.ToUpperInvariant() == "ECG" && this.type == ExpressionType.Arb) // Ecg is not support in Graph expressions
							{
								full = parts[i - 1].Part + full;

								List<List<ExpressionPart>> partsBetweenCommas = PartsBetweenCommas(betweenBrackets);

								if (partsBetweenCommas == null)
								{
									BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, position: i - 1, throwException: true);
									return null;
								}

								if (partsBetweenCommas.Count != 13)
								{
									BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, position: i - 1, throwException: true);
									return null;
								}
								// ECG Ex) 1, 10, 0, 0.5, 0.03333, 40, 0.1, 0.15, 3, 0, 0.3, 0.25, 1.5
								parts[i - 1].SetFunction(new Ecg(ParseSub(partsBetweenCommas[0]), ParseSub(partsBetweenCommas[1]), ParseSub(partsBetweenCommas[2]), ParseSub(partsBetweenCommas[3]),
									ParseSub(partsBetweenCommas[4]), ParseSub(partsBetweenCommas[5]), ParseSub(partsBetweenCommas[6]), ParseSub(partsBetweenCommas[7]),
									ParseSub(partsBetweenCommas[8]), ParseSub(partsBetweenCommas[9]), ParseSub(partsBetweenCommas[10]), ParseSub(partsBetweenCommas[11]), ParseSub(partsBetweenCommas[12]),
									this.Per), full);
								parts.RemoveAt(i);
								i--;
								break;
							}
						}

						// A plain group: the "(" part takes the inner tree and the group text,
						// e.g. "(3)".
						parts[i].SetFunction(ParseSub(betweenBrackets), full);
					}
				}
			}

			// The call order sets precedence: ^ first, then * and / together, then + and -
			// together. Each pass works left to right. So "8/2*2" gives (8/2)*2=8, and "5-2+1"
			// gives (5-2)+1=4.
			ConvertOperators(ref parts, Operator.POWER);
			ConvertOperators(ref parts, Operator.MULT);
			ConvertOperators(ref parts, Operator.DIV);
			ConvertOperators(ref parts, Operator.ADD);
			ConvertOperators(ref parts, Operator.SUB);

			// Anything still unconverted, such as an operator whose neighbour never became a
			// value, is reported with the marker before the first such part.
			if (GetUnConvertedCount(parts) > 0)
			{
				int pos = 0;
				for (int o = 0; o < parts.Count; o++)
				{
					if (!parts[o].Converted)
					{
						pos = o;
						break;
					}
				}

				BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, pos, throwException: true);
				return null;
			}

			// Two values with no operator between them remain, e.g. "2(3)" leaves "2" and "(3)",
			// reported with the marker before the second part.
			if (parts.Count > 1)
			{
				BuildErrorInfo(parts, ParseError.TOO_MANY_PARTS, 1, throwException: true);
				return null;
			}

			return parts[0].Function;
		}

		/// <summary>
		/// Splits a PULSE or ECG argument list at commas that are not inside brackets. An empty
		/// argument before a comma throws UNEXPECTED_COMMA, while a trailing comma adds no final
		/// entry, so "1,2," yields two lists.
		/// </summary>
		List<List<ExpressionPart>> PartsBetweenCommas(List<ExpressionPart> bits)
		{
			List<List<ExpressionPart>> results = new List<List<ExpressionPart>>();
			List<ExpressionPart> bobs = new List<ExpressionPart>();
			int brackets = 0;
			foreach (var i in bits)
			{
				if (i.IsOperator && i.OperatorType == Operator.COMMA && brackets == 0)
				{
					if (bobs.Count == 0)
					{
						BuildErrorInfo(bits, ParseError.UNEXPECTED_COMMA, 0, throwException: true);
						return null;
					}

					results.Add(bobs);
					bobs = new List<ExpressionPart>();
					continue;
				}
				else if (i.IsOperator && i.OperatorType == Operator.OPENBRACKET)
				{
					brackets++;
				}
				else if (i.IsOperator && i.OperatorType == Operator.CLOSEBRACKET)
				{
					brackets--;
				}

				bobs.Add(i);
			}

			if (bobs.Count > 0)
			{
				results.Add(bobs);
			}

			return results;
		}

		/// <summary>
		/// Merges an exponent literal split by the tokeniser, such as 1e, -, 3, back into one
		/// number. Every position is checked, and a leading sign is taken in only at the start.
		/// </summary>
		void SearchForNumbers(ref List<ExpressionPart> parts)
		{
			// Trace for "-1e-3*2": parts are "-", "1e", "-", "3", "*", "2". With first = 0 the
			// sign moves pos to 1; when "1e" is an unconverted part ending in E followed by "-",
			// cnt reaches 3; "3" is all digits, so "-1e-3" parses to -0.001 at index 0 and indices
			// 3 down to 1 are removed.
			for (int first = 0; first < parts.Count; first++)
			{
				int pos = first;
				int cnt = first + 1;
				if (first == 0 && parts[pos].IsOperator)
				{
					if (parts[pos].OperatorType == Operator.ADD || parts[pos].OperatorType == Operator.SUB)
					{
						pos++;
						cnt++;
					}
				}

				// The literal needs enough parts after it. A sign is taken in only when it sits
				// at index 0.
				if (pos + 1 < parts.Count && !parts[pos].Converted && parts[pos].Part.ToUpperInvariant().EndsWith('E'))
				{
					if (parts[pos + 1].IsOperator)
					{
						if (parts[pos + 1].OperatorType == Operator.ADD || parts[pos + 1].OperatorType == Operator.SUB)
						{
							cnt++;
						}
					}
					// The exponent must be plain ASCII digits, so "1e-3.5" is not merged.
					if (cnt < parts.Count && IsDigitsOnly(parts[cnt].Part))
					{
						string toBuild = "";
						for (int i = first; i <= cnt; i++)
						{
							toBuild += parts[i].Part;
						}

						if (double.TryParse(toBuild, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double res))
						{
							parts[first].SetFunction(new Value(res), toBuild);
							// Parts are removed from the end back to first + 1, so the earlier
							// indices stay valid. Index first now holds the whole literal.
							for (int cr = cnt; cr > first; cr--)
							{
								parts.RemoveAt(cr);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks for ASCII digits 0 to 9 only; an empty string passes, but parts are never empty.
		/// </summary>
		bool IsDigitsOnly(string str)
		{
			foreach (char c in str)
			{
				if (c < '0' || c > '9')
					return false;
			}

			return true;
		}

		/// <summary>
		/// Folds every instance of one operator, and of the other operator on its level, until a
		/// pass converts nothing more. Here last
		/// starts above any possible count, so at least one pass runs.
		/// </summary>
		void ConvertOperators(ref List<ExpressionPart> parts, Operator operatorType)
		{
			int last = parts.Count + 1;
			int current = GetUnConvertedCount(parts, operatorType);
			// Stops when a pass converts nothing at this level, e.g. when an operator's neighbour
			// is still unconverted; those leftovers surface in the unconverted check in ParseSub.
			while (current < last)
			{
				last = current;

				for (int i = 0; i < parts.Count; i++)
				{
					if (!parts[i].Converted && parts[i].IsOperator)
					{
						if (SameLevel(parts[i].OperatorType, operatorType))
						{
							switch (parts[i].OperatorType)
							{
								// Folding is left to right, so "2^3^2" becomes
								// Power(Power(2,3),2), which is 64.
								case Operator.POWER:
									if (i > 0 && i < parts.Count - 1)
									{
										if (parts[i - 1].Converted && parts[i + 1].Converted)
										{
											string full = "";
											full += parts[i - 1].Part;
											full += parts[i].Part;
											full += parts[i + 1].Part;
											parts[i].SetFunction(new Power(parts[i - 1].Function, parts[i + 1].Function), full);
											parts.RemoveAt(i + 1);
											parts.RemoveAt(i - 1);
											// The folded node now sits at i - 1, so after i-- the
											// loop's i++ lands on the next operator.
											i--;
										}
									}
									else
									{
										// An operator at the first or last position has a missing
										// operand, e.g. "2^" fails here.
										BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, i, extraInfo:" in build power operator.", throwException: true);
									}
									break;
								case Operator.MULT:
									if (i > 0 && i < parts.Count - 1)
									{
										if (parts[i - 1].Converted && parts[i + 1].Converted)
										{
											string full = "";
											full += parts[i - 1].Part;
											full += parts[i].Part;
											full += parts[i + 1].Part;
											parts[i].SetFunction(new Multiply(parts[i - 1].Function, parts[i + 1].Function), full);
											parts.RemoveAt(i + 1);
											parts.RemoveAt(i - 1);
											i--;
										}
									}
									else
									{
										BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, i, extraInfo: " in build multiply operator.", throwException: true);
									}
									break;
								case Operator.DIV:
									if (i > 0 && i < parts.Count - 1)
									{
										if (parts[i - 1].Converted && parts[i + 1].Converted)
										{
											string full = "";
											full += parts[i - 1].Part;
											full += parts[i].Part;
											full += parts[i + 1].Part;
											parts[i].SetFunction(new Divide(parts[i - 1].Function, parts[i + 1].Function), full);
											parts.RemoveAt(i + 1);
											parts.RemoveAt(i - 1);
											i--;
										}
									}
									else
									{
										BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, i, extraInfo: " in build divide operator.", throwException: true);
									}
									break;
								case Operator.ADD:
									if (i > 0 && i < parts.Count - 1)
									{
										if (parts[i - 1].Converted && parts[i + 1].Converted)
										{
											// A converted left neighbour that is flagged as an
											// operator makes this + a sign: its text joins the
											// right part and the + is dropped.
											if (parts[i - 1].IsOperator)
											{
												parts[i + 1].Part = parts[i].Part + parts[i + 1].Part;
												parts.RemoveAt(i);
												i--;
											}
											else
											{
												string full = "";
												full += parts[i - 1].Part;
												full += parts[i].Part;
												full += parts[i + 1].Part;
												parts[i].SetFunction(new Add(parts[i - 1].Function, parts[i + 1].Function), full);
												parts.RemoveAt(i + 1);
												parts.RemoveAt(i - 1);
												i--;
											}
										}
									}
									else if (i == 0 && parts.Count > 1)
									{
										parts[i + 1].Part = parts[i].Part + parts[i + 1].Part;
										parts.RemoveAt(i);
										i--;
									}
									else
									{
										BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, i, extraInfo: " in build add operator.", throwException: true);
									}
									break;
								case Operator.SUB:
									if (i > 0 && i < parts.Count - 1)
									{
										if(parts[i - 1].Converted && parts[i + 1].Converted)
										{
											// With a converted, operator-flagged left neighbour,
											// the - is unary: it becomes 0 - right and the left
											// part stays in place.
											if (parts[i - 1].IsOperator)
											{
												string full = "";
												full += parts[i].Part;
												full += parts[i + 1].Part;
												parts[i].SetFunction(new Subtract(new Value(0), parts[i + 1].Function) , full);
												parts.RemoveAt(i + 1);
												i--;
											}
											else
											{ 
												string full = "";
												full += parts[i - 1].Part;
												full += parts[i].Part;
												full += parts[i + 1].Part;
												parts[i].SetFunction(new Subtract(parts[i - 1].Function, parts[i + 1].Function), full);
												parts.RemoveAt(i + 1);
												parts.RemoveAt(i - 1);
												i--;
											}
										}
									}
									else if (i == 0 && parts.Count > 1 && parts[i + 1].Converted)
									{
										parts[i].SetFunction(new Subtract(new Value(0), parts[i + 1].Function), parts[i].Part + parts[i + 1].Part);
										parts.RemoveAt(i + 1);
										i--;
									}
									else
									{
										BuildErrorInfo(parts, ParseError.EXPRESSION_SYNTAX, i, extraInfo: " in build subtrace operator.", throwException: true);
									}
									break;
								default:
									break;
							}
						}
					}
				}

				current = GetUnConvertedCount(parts, operatorType);
			}
		}

		// * and / share one level, as do + and -.
		bool SameLevel(Operator a, Operator b)
		{
			if (a == b)
			{
				return true;
			}
			if ((a == Operator.MULT || a == Operator.DIV) && (b == Operator.MULT || b == Operator.DIV))
			{
				return true;
			}
			return (a == Operator.ADD || a == Operator.SUB) && (b == Operator.ADD || b == Operator.SUB);
		}

		/// <summary>
		/// Rebuilds the text from the parts and turns the part index position into a character
		/// offset: the length of the parts before it. For "2", "*", "(3)" with position 2 the
		/// marker sits at 2; a position past the end puts it at the end. Every caller here passes
		/// throwException true, so the message reaches the caller as a plain Exception.
		/// </summary>
		void BuildErrorInfo(List<ExpressionPart> parts, ParseError error, int position, string extraInfo = "", bool throwException=true)
		{
			string expression = "";
			int pos = 0;
			for (int i = 0; i < parts.Count; i++)
			{
				var bit = parts[i];
				expression += bit.Part;

				if (i < position)
				{
					pos = expression.Length;
				}
			}

			errorInfo = new ParseErrorInfo(error, pos, expression);

			if(throwException)
			{
				if (error != ParseError.NONE)
				{
					throw new Exception(errorInfo.Message);
				}
			}
		}

		/// <summary>
		/// Counts parts of any kind not yet converted.
		/// </summary>
		int GetUnConvertedCount(List<ExpressionPart> parts)
		{
			int cnt = 0;
			foreach (var i in parts)
			{
				if (!i.Converted) cnt++;
			}
			return cnt;
		}

		/// <summary>
		/// Counts unconverted parts whose operator shares the given level.
		/// </summary>
		int GetUnConvertedCount(List<ExpressionPart> parts, Operator operatorType)
		{
			int cnt = 0;
			foreach (var i in parts)
			{
				if (!i.Converted && SameLevel(i.OperatorType, operatorType))
				{
					cnt++;
				}
			}
			return cnt;
		}

		/// <summary>
		/// Returns the parts from startIndex through the matching ")" inclusive, tracking depth so
		/// nested groups stay inside; startIndex must point at a "(".
		/// </summary>
		public List<ExpressionPart> PartsBetweenBrackets(List<ExpressionPart> parts, int startIndex)
		{
			List<ExpressionPart> returnParts = new List<ExpressionPart>();
			int skip = 0;
			int c = 0;
			for (c = startIndex; c < parts.Count; c++)
			{
				returnParts.Add(parts[c]);
				if(parts[c].OperatorType == Operator.OPENBRACKET)
				{
					skip++;
				}
				else if(parts[c].OperatorType == Operator.CLOSEBRACKET)
				{
					skip--;
					if (skip == 0)
					{
						return returnParts;
					}
				}
			}

			// No match: c equals parts.Count here, which puts the marker at the end of the text.
			BuildErrorInfo(parts, ParseError.UNBALANCED_BRACKETS, c, extraInfo: $" between {startIndex} and {c}.", throwException: true);
			return null;
		}

		/// <summary>
		/// Returns the first help entry for op, or null when the current type's list has none.
		/// </summary>
		public FunctionHelp GetHelp(Operator op)
		{
			return FunctionHelps.Where(n => n.Operator == op).FirstOrDefault();
		}

		/// <summary>
		/// Fills the help list by type: beyond the shared operators and functions, Arb adds Per, F,
		/// Pulse, T and Ecg, Graph adds the five measured values, and any other type leaves it
		/// empty.
		/// </summary>
		void AddFunctionHelp()
		{
			switch (this.type)
			{
				case ExpressionType.Arb:
					functionHelps.Add(new FunctionHelp(Add.Operation, Add.HelpText));
					functionHelps.Add(new FunctionHelp(Subtract.Operation, Subtract.HelpText));
					functionHelps.Add(new FunctionHelp(Multiply.Operation, Multiply.HelpText));
					functionHelps.Add(new FunctionHelp(Divide.Operation, Divide.HelpText));
					functionHelps.Add(new FunctionHelp(Power.Operation, Power.HelpText));
					functionHelps.Add(new FunctionHelp(Bracket.Operation, Bracket.HelpText));
					functionHelps.Add(new FunctionHelp(Sin.Operation, Sin.HelpText));
					functionHelps.Add(new FunctionHelp(Cos.Operation, Cos.HelpText));
					functionHelps.Add(new FunctionHelp(ASin.Operation, ASin.HelpText));
					functionHelps.Add(new FunctionHelp(ACos.Operation, ACos.HelpText));
					functionHelps.Add(new FunctionHelp(Abs.Operation, Abs.HelpText));
					functionHelps.Add(new FunctionHelp(Log.Operation, Log.HelpText));
					functionHelps.Add(new FunctionHelp(Ln.Operation, Ln.HelpText));
					functionHelps.Add(new FunctionHelp(Exp.Operation, Exp.HelpText));
					functionHelps.Add(new FunctionHelp(Sqrt.Operation, Sqrt.HelpText));
					functionHelps.Add(new FunctionHelp(Floor.Operation, Floor.HelpText));
					functionHelps.Add(new FunctionHelp(Ceiling.Operation, Ceiling.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.Per.Operation, SMU.Model.Data.Per.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.F.Operation, SMU.Model.Data.F.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.PI.Operation, SMU.Model.Data.PI.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.E.Operation, SMU.Model.Data.E.HelpText));
					functionHelps.Add(new FunctionHelp(Pulse.Operation, Pulse.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.Point.Operation, SMU.Model.Data.Point.HelpText));
					// T is listed with Point's help text.
					functionHelps.Add(new FunctionHelp(Operator.T, SMU.Model.Data.Point.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.Rand.Operation, SMU.Model.Data.Rand.HelpText));
					functionHelps.Add(new FunctionHelp(Ecg.Operation, Ecg.HelpText));
					break;
				case ExpressionType.Graph:
					functionHelps.Add(new FunctionHelp(Add.Operation, Add.HelpText));
					functionHelps.Add(new FunctionHelp(Subtract.Operation, Subtract.HelpText));
					functionHelps.Add(new FunctionHelp(Multiply.Operation, Multiply.HelpText));
					functionHelps.Add(new FunctionHelp(Divide.Operation, Divide.HelpText));
					functionHelps.Add(new FunctionHelp(Power.Operation, Power.HelpText));
					functionHelps.Add(new FunctionHelp(Bracket.Operation, Bracket.HelpText));
					functionHelps.Add(new FunctionHelp(Sin.Operation, Sin.HelpText));
					functionHelps.Add(new FunctionHelp(Cos.Operation, Cos.HelpText));
					functionHelps.Add(new FunctionHelp(ASin.Operation, ASin.HelpText));
					functionHelps.Add(new FunctionHelp(ACos.Operation, ACos.HelpText));
					functionHelps.Add(new FunctionHelp(Abs.Operation, Abs.HelpText));
					functionHelps.Add(new FunctionHelp(Log.Operation, Log.HelpText));
					functionHelps.Add(new FunctionHelp(Ln.Operation, Ln.HelpText));
					functionHelps.Add(new FunctionHelp(Exp.Operation, Exp.HelpText));
					functionHelps.Add(new FunctionHelp(Sqrt.Operation, Sqrt.HelpText));
					functionHelps.Add(new FunctionHelp(Floor.Operation, Floor.HelpText));
					functionHelps.Add(new FunctionHelp(Ceiling.Operation, Ceiling.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.PI.Operation,
					SMU.Model.Data.PI.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.E.Operation, SMU.Model.Data.E.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.Point.Operation, SMU.Model.Data.Point.HelpText));
					functionHelps.Add(new FunctionHelp(SMU.Model.Data.Rand.Operation, SMU.Model.Data.Rand.HelpText));
					functionHelps.Add(new FunctionHelp(VoltageValue.Operation, VoltageValue.HelpText));
					functionHelps.Add(new FunctionHelp(CurrentValue.Operation, CurrentValue.HelpText));
					functionHelps.Add(new FunctionHelp(PowerValue.Operation, PowerValue.HelpText));
					functionHelps.Add(new FunctionHelp(ResistanceValue.Operation, ResistanceValue.HelpText));
					functionHelps.Add(new FunctionHelp(ElapsedTimeValue.Operation, ElapsedTimeValue.HelpText));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Returns the HasChanged flag kept by the base class.
		/// </summary>
		public override bool Changed()
		{
			return base.HasChanged;
		}
	}
}
