/*
 * Token kinds for grid filter expressions, numbered 0 to 21 by position, so inserting or
 * reordering members changes the numbers of later ones.
 */
using System;

namespace Mimerex.WebApp.Models.Grid.Filter
{
    public enum TokenType
    {
        IntValue=0,
        FloatValue,
        StringValue,
        ExactValue,
        LParenthesis,
        PParenthesis,
        Less,
        Greater,
        LessEqual,
        GreaterEqual,
        Equal,
        Not,
        NotEqual,
        And,
        Or,
        Yes,
        No,
        Now,
        Today,
        NullValue,
        WhiteSpace,
        DateTime
    }
}
