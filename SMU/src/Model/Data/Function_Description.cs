/*
 * Builds the user-facing parse error text and the entries of the formula help list. ParseErrorInfo
 * fixes its error, position and message at construction.
 */
namespace SMU.Model.Data
{
	public class ParseErrorInfo
	{
		public ParseErrorInfo(ParseError error, int position, string expression)
		{
			Error = error;
			Position = position;
			Message = ParseErrorMessage(error, position, expression);
		}

		public ParseError Error { get; private set; }

		public int Position { get; private set; }
		public string Message { get; private set; }
		public bool IsError { get { return Error != ParseError.NONE; } }

		public string ParseErrorMessage(ParseError error, int position, string expression)
		{
			var error_message = "ERROR encountered at the ?\r\n";
			// position is a character offset within expression; e.g. 2 in "2*x" gives the line "2*
			// ? x".
			error_message += $"{expression.Substring(0, position)} ? {expression.Substring(position)}\r\n";
			error_message += Utility.Helpers.GetDescription(error);
			return error_message;
		}
	}

	public class FunctionHelp
	{
		public FunctionHelp(Operator op, string help)
		{
			// Name is the operator's description text.
			Name = Utility.Helpers.GetDescription(op);
			Help = help;
			Operator = op;
		}
		public Operator Operator { get; private set; }
		public string Name { get; private set; }
		public string Help { get; private set; }
	}
}
