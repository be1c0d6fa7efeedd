/*
 * Enumerates the tokens of an expression: operators, functions, constants, brackets and measured
 * quantities. Each member carries a StringValue token and a Description that mostly shows its
 * written form, such as sin(n). Every value is set explicitly, from 0 to 36, so moving a member
 * keeps its number.
 */
using System.ComponentModel;

namespace SMU.Model.Data
{
    public enum Operator : int
    {
        [StringValue(""), Description("")]
        NONE = 0,

        [StringValue("+"), Description("+")]
        ADD = 1,

        [StringValue("-"), Description("-")]
        SUB = 2,

        [StringValue("*"), Description("*")]
        MULT = 3,

        [StringValue("/"), Description("/")]
        DIV = 4,

        /// <summary>
        /// The token is POW but the shown form is ^, so the two tags differ here, unlike ADD to
        /// DIV, where both tags are the same symbol.
        /// </summary>
        [StringValue("POW"), Description("^")]
        POWER = 5,

        /// <summary>
        /// The functions from SINE to FLOOR show their argument as n in the Description; SQRT, for
        /// example, shows sqrt(n).
        /// </summary>
        [StringValue("SIN"), Description("sin(n)")]
        SINE = 6,

        [StringValue("COS"), Description("cos(n)")]
        COS = 7,

        [StringValue("LOG"), Description("log(n)")]
        LOG = 8,

        [StringValue("LN"), Description("ln(n)")]
        LN = 9,

        [StringValue("ABS"), Description("abs(n)")]
        ABS = 10,

        [StringValue("RANDOM"), Description("rnd")]
        RANDOM = 11,

        [StringValue("ASINE"), Description("asin(n)")]
        ASINE = 12,

        [StringValue("ACOS"), Description("acos(n)")]
        ACOS = 13,

        [StringValue("SQRT"), Description("sqrt(n)")]
        SQRT = 14,

        [StringValue("EXP"), Description("exp(n)")]
        EXP = 15,

        [StringValue("CEIL"), Description("ceil(n)")]
        CEIL = 16,

        [StringValue("FLOOR"), Description("floor(n)")]
        FLOOR = 17,

        [StringValue("PI"), Description("pi")]
        PI = 18,

        [StringValue("PER"), Description("per")]
        PER = 19,

        [StringValue("F"), Description("f")]
        F = 20,

        [StringValue ("P"), Description ("p")]
        P = 21,

        [StringValue ("T"), Description ("t")]
        T = 22,

        /// <summary>
        /// CONST and VALUE have empty tags, as NONE does, so neither has a written token of its
        /// own.
        /// </summary>
        [StringValue(""), Description("")]
        CONST = 23,

        [StringValue(""), Description("")]
        VALUE = 24,

        /// <summary>
        /// OPENBRACKET and CLOSEBRACKET are single characters, while BRACKET uses the text (...).
        /// </summary>
        [StringValue("("), Description("(")]
        OPENBRACKET = 25,

        [StringValue(")"), Description(")")]
        CLOSEBRACKET = 26,

        [StringValue("(...)"), Description("(...)")]
        BRACKET = 27,

        [StringValue(","), Description(",")]
        COMMA = 28,

        /// <summary>
        /// ECG uses the lowercase token ecg and the shown form ECG(...), and PULSE follows the same
        /// pattern.
        /// </summary>
        [StringValue("ecg"), Description("ECG(...)")]
        ECG = 29,

        [StringValue("e"), Description("e")]
        E = 30,

        [StringValue("pulse"), Description("Pulse(...)")]
        PULSE = 31,

        /// <summary>
        /// The last five members name measured quantities with upper-case word tokens;
        /// ELAPSED_TIME_VALUE, value 36, uses TIME.
        /// </summary>
        [StringValue("VOLTAGE"), Description("Voltage")]
        VOLTAGE_VALUE = 32,

        [StringValue("CURRENT"), Description("Current")]
        CURRENT_VALUE = 33,

        [StringValue("POWER"), Description("Power")]
        POWER_VALUE = 34,

        [StringValue("RESISTANCE"), Description("Resistance")]
        RESISTANCE_VALUE = 35,

        [StringValue("TIME"), Description("Time")]
        ELAPSED_TIME_VALUE = 36

    }
}
