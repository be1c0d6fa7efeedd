/*
 * Codes for expression parse and evaluation failures, each with a Description text. NONE (0) means
 * no error, and the values are set explicitly from 0 to 18.
 */
using System.ComponentModel;

namespace SMU.Model.Data
{
    public enum ParseError : int
    {
        [Description("No Error")]
        NONE = 0,

        [Description("Unmatched parenthesis")]
        UNBALANCED_BRACKETS = 1,

        [Description("Open bracket expected")]
        OPEN_BRACKET_EXPECTED = 2,

        [Description("Expression syntax")]
        EXPRESSION_SYNTAX = 3,

        [Description("Operator expected")]
        OPERATOR_EXPECTED = 4,

        /// <summary>
        /// From DIVIDE_BY_ZERO to POWER_OVERFLOW the codes describe arithmetic conditions rather
        /// than syntax; DOMAIN_SQRT, for example, covers sqrt(n) with n below zero.
        /// </summary>
        [Description("Divide by zero")]
        DIVIDE_BY_ZERO = 5,

        [Description("Pulse cycles <= zero")]
        PULSE_CYC_LTEQ_ZERO = 6,

        [Description("ln(n) with n <= zero")]
        DOMAIN_LN = 7,

        [Description("log(n) with n <= zero")]
        DOMAIN_LOG = 8,

        [Description("asin(n) with n < -1 or n > 1")]
        DOMAIN_ASINE = 9,

        [Description("acos(n) with n < -1 or n > 1")]
        DOMAIN_ACOS = 10,

        [Description("sqrt(n) with n < zero")]
        DOMAIN_SQRT = 11,

        [Description("numeric overflow")]
        POWER_OVERFLOW = 12,

        [Description("comma expected")]
        COMMA_EXPECTED = 13,

        [Description("waveform does not exist")]
        NO_WAVEFORM = 14,

        /// <summary>
        /// MT_WAVEFORM means a waveform exists but has no points, while NO_WAVEFORM means there is
        /// no waveform at all.
        /// </summary>
        [Description("waveform contains no points")]
        MT_WAVEFORM = 15,

        [Description("Cardiac cycles <= zero")]
        ECG_CYC_LTEQ_ZERO = 16,

        [Description("Too many parts left")]
        TOO_MANY_PARTS = 17,

        [Description("Unexpected comma")]
        UNEXPECTED_COMMA = 18
    }
}
