/*
 * Evaluates small boolean and arithmetic expressions in two passes. RpnExp rewrites infix text
 * into postfix using a character stack of pending operators. GetValueByRpn reads that postfix left
 * to right, pushing numbers, true/false literals and quoted text onto an object stack and
 * replacing the top two entries with each operator's result. GetValueByRpn expects RpnExp's
 * layout: two-character operators appear as adjacent characters, operands are split by spaces, and
 * an operand may sit directly against its operator. Example: "2>=1&&3<4" becomes "2 1>= 3 4<&&",
 * which evaluates to true.
 */
using System;
using System.Globalization;

namespace GateWay.Data.Common
{
    public static class ExpressionHelper
    {
        /// <summary>
        /// Turns an infix expression into postfix (RPN) for GetValueByRpn. Operand characters and
        /// everything inside double quotes are copied through; other input spaces are dropped. Each
        /// operator appends one space so that neighbouring operands stay separate. Example: "1+2*3"
        /// gives "1 2 3*+".
        /// </summary>
        public static string RpnExp(string exp)
        {
            string strRpn = "";
            // Every pushed operator takes one input character, and a two-character operator takes
            // two entries for its two characters, so a stack as long as the input never overflows.
            char[] stack = new char[exp.Length];
            int spCur = -1;
            bool inString = false;
            for (int i = 0; i < exp.Length; i++)
            {
                char c = exp[i];
                // Inside quotes a sign or a space is text, not an operator.
                if (c == '"')
                {
                    inString = !inString;
                }
                // Both quote marks are kept: the opening one is copied here, and the closing one,
                // read after inString turns false, reaches the default case below.
                if (inString)
                {
                    strRpn += c;
                    continue;
                }
                switch (c)
                {
                    case '!':
                    case '>':
                    case '<':
                    case '=':
                        // A comparison flushes every pending operator back to the nearest '(' or
                        // logical operator, so it binds looser than arithmetic but tighter than &&
                        // and ||.
                        while (spCur >= 0)
                        {
                            char top = stack[spCur--];
                            if (top == '(' || top == '&' || top == '|')
                            {
                                stack[++spCur] = top;
                                break;
                            }
                            else
                            {
                                strRpn += top;
                            }
                        }
                        stack[++spCur] = c;
                        // A two-character comparison is stored reversed, with its '=' beneath the
                        // first character, so popping emits ">=", "<=", "!=" or "==" in source
                        // order; the extra i++ skips the '=' already consumed.
                        if (i + 1 < exp.Length && exp[i + 1] == '=')
                        {
                            stack[spCur] = '=';
                            stack[++spCur] = c;
                            i++;
                        }
                        strRpn += " ";
                        break;
                    case '&':
                    case '|':
                        // Logical operators pop everything back to '(', comparisons and arithmetic
                        // included, which makes && and || bind loosest; they also pop each other,
                        // so a chain of them groups left to right.
                        while (spCur >= 0)
                        {
                            char top = stack[spCur--];
                            if (top == '(')
                            {
                                stack[++spCur] = top;
                                break;
                            }
                            else
                            {
                                strRpn += top;
                            }
                        }
                        stack[++spCur] = c;
                        // A doubled '&' or '|' stays as two stack entries and is emitted as "&&"
                        // or "||", which are the forms GetValueByRpn evaluates.
                        if (i + 1 < exp.Length && exp[i + 1] == c)
                        {
                            stack[spCur] = c;
                            stack[++spCur] = c;
                            i++;
                        }
                        strRpn += " ";
                        break;
                    case '+':
                    case '-':
                        // Popping pending arithmetic first makes + and - left-associative and
                        // lower than * and /: "1-2+3" gives "1 2- 3+", which evaluates to 2.
                        while (spCur >= 0)
                        {
                            char top = stack[spCur--];
                            if (top == '(')
                            {
                                stack[++spCur] = top;
                                break;
                            }
                            // + and - stop at '(' or at a pending comparison or logical operator, so
                            // arithmetic binds tighter than either to its left. A '!' or '=' counts
                            // as a comparison only with another '=' beneath it, which is how "!="
                            // and "==" are stored.
                            if (top == '>' || top == '<' || top == '&' || top == '|' ||
                                ((top == '!' || top == '=') && spCur >= 0 && stack[spCur] == '='))
                            {
                                stack[++spCur] = top;
                                break;
                            }
                            else
                            {
                                strRpn += top;
                            }
                        }
                        stack[++spCur] = c;
                        strRpn += " ";
                        break;
                    case '*':
                    case '/':
                        // Popping an earlier * or / makes these left-associative as well: "8/4*2"
                        // gives "8 4/ 2*", which evaluates to 4.
                        while (spCur >= 0)
                        {
                            char top = stack[spCur--];
                            if (top == '(')
                            {
                                stack[++spCur] = top;
                                break;
                            }
                            // * and / pop only a pending * or /, so they bind tighter than addition,
                            // comparisons and logical operators.
                            if (top != '*' && top != '/')
                            {
                                stack[++spCur] = top;
                                break;
                            }
                            else
                            {
                                strRpn += top;
                            }
                        }
                        stack[++spCur] = c;
                        strRpn += " ";
                        break;
                    case '(':
                        // The '(' only marks a boundary where the popping loops above stop.
                        stack[++spCur] = c;
                        strRpn += " ";
                        break;
                    case ')':
                        // Pops pending operators up to the matching '(' and discards it; with no
                        // '(' on the stack the loop empties the stack.
                        while (spCur >= 0)
                        {
                            char top = stack[spCur--];
                            if (top == '(')
                            {
                                break;
                            }
                            else
                            {
                                strRpn += top;
                            }
                        }
                        strRpn += " ";
                        break;
                    case ' ':
                        break;
                    // Digits, '.', letters and the closing quote are copied as operand text.
                    default:
                        strRpn += c;
                        break;
                }
            }
            // Operators still pending at the end are emitted from the top down, so the most recent
            // and tightest-bound one comes first.
            while (spCur >= 0)
            {
                char top = stack[spCur--];
                strRpn += top;
            }
            return strRpn;
        }

        /// <summary>
        /// Returns a boxed double for arithmetic, a boxed bool for a comparison or logical
        /// operator, or the operand itself when the expression is a single value such as "42" or a
        /// quoted text.
        /// </summary>
        public static object GetValueByRpn(string rpnExp)
        {
            // Each pushed entry consumes at least one character, so a stack as long as the input
            // is enough.
            object[] stack = new object[rpnExp.Length];

            object leftVal, rightVal, result = null;
            bool inNumber = false;
            bool inString = false;
            int spCur = -1;
            // strNode collects the current operand; it is pushed by a following space, by the last
            // character, or by the operator that directly follows it.
            string strNode = "";
            for (int i = 0; i < rpnExp.Length; i++)
            {
                char c = rpnExp[i];
                // The lookahead strings are empty near the end, so Substring never reads past the
                // input.
                string twoChars = i + 1 < rpnExp.Length ? rpnExp.Substring(i, 2) : "";
                string fourChars = i + 3 < rpnExp.Length ? rpnExp.Substring(i, 4) : "";
                string fiveChars = i + 4 < rpnExp.Length ? rpnExp.Substring(i, 5) : "";

                if (inString == false)
                {
                    // Outside quotes only digits and '.' build a number and other letters are
                    // skipped; this check is off inside quotes, so a quoted "true" or "12" stays
                    // text.
                    if ((c >= '0' && c <= '9') || c == '.')
                    { inNumber = true; strNode += c; }
                    // A true or false literal matches in any letter case and is stored lower-case
                    // for the checks below; i moves to its last letter, so a literal ending the
                    // input is still pushed.
                    if (fourChars.ToLower() == "true") { strNode = "true"; i += 3; c = rpnExp[i]; }
                    if (fiveChars.ToLower() == "false") { strNode = "false"; i += 4; c = rpnExp[i]; }
                }
                if (c == '"')
                {
                    if (inNumber == false)
                    {
                        inString = !inString;
                        if (inString == false)
                        {
                            // The closing quote pushes the text, an empty string included.
                            stack[++spCur] = strNode;
                            strNode = "";
                        }
                    }
                    else
                    {
                        inNumber = false;
                    }
                }
                else if (inString)
                {
                    strNode += c;
                    // A character inside quotes is text, never an operator.
                    continue;
                }
                if (inString == false)
                {
                    // The last-character test pushes an operand that ends the input, as in a bare
                    // "42".
                    if ((c == ' ' || i==rpnExp.Length-1) && strNode != "")
                    {
                        if(strNode=="true" || strNode=="false")
                            stack[++spCur] = Convert.ToBoolean(strNode);
                        else
                        {
                            // Numbers parse with the invariant culture, so '.' is always the
                            // decimal separator.
                            stack[++spCur] = Convert.ToDouble(strNode, CultureInfo.InvariantCulture);
                            inNumber = false;
                        }
                        strNode = "";
                    }
                }
                // Both operands are popped, right first, and the second '&' or '|' is skipped by
                // the i++ inside the switch.
                if (twoChars == "&&" || twoChars == "||")
                {
                    if (strNode != "")
                    {
                        stack[++spCur] = Convert.ToBoolean(strNode);
                        strNode = "";
                    }
                    rightVal = stack[spCur--];
                    leftVal = stack[spCur--];
                    if (leftVal is bool && rightVal is bool)
                    {
                        bool left = (bool)leftVal;
                        bool right = (bool)rightVal;

                        switch (twoChars)
                        {
                            case "&&":
                                result = left && right;
                                i++;
                                break;
                            case "||":
                                result = left || right;
                                i++;
                                break;
                        }
                        stack[++spCur] = result;
                    }
                }
                // Comparisons push a bool, which a later && or || can consume.
                if (c == '>' || c == '<' || c == '!' || c == '=')
                {
                    // An operand written directly before the operator, such as the "1" in "2 1>=",
                    // is still in strNode and is pushed first.
                    if (strNode != "")
                    {
                        if (strNode == "true" || strNode == "false")
                            stack[++spCur] = Convert.ToBoolean(strNode);
                        else
                            stack[++spCur] = Convert.ToDouble(strNode, CultureInfo.InvariantCulture);
                        strNode = "";
                        inNumber = false;
                    }
                    // The right operand is on top, so popping it first keeps left and right in
                    // written order.
                    rightVal = stack[spCur--];
                    leftVal = stack[spCur--];
                    // Any pair but two numbers, such as two strings, two bools or a string and a
                    // number, compares as text with string.Compare under the current culture, so
                    // the order follows culture rules, not character codes.
                    if (!(leftVal is double && rightVal is double))
                    {
                        // Numbers become text with the invariant culture, so "\"2\">10" compares
                        // "2" with "10" as text and yields true.
                        string left = Convert.ToString(leftVal, CultureInfo.InvariantCulture);
                        string right = Convert.ToString(rightVal, CultureInfo.InvariantCulture);
                        switch (c)
                        {
                            case '>':
                                // The second character of a two-character operator is skipped with
                                // i++; a lone '!' or '=' throws with the operator and its
                                // position.
                                if (twoChars == ">=")
                                {
                                    result = string.Compare(left, right) >= 0;
                                    i++;
                                }
                                else
                                {
                                    result = string.Compare(left, right) > 0;
                                }
                                break;
                            case '<':
                                if (twoChars == "<=")
                                {
                                    result = string.Compare(left, right) <= 0;
                                    i++;
                                }
                                else
                                {
                                    result = string.Compare(left, right) < 0;
                                }
                                break;
                            case '!':
                                if (twoChars == "!=")
                                {
                                    result = string.Compare(left, right) != 0;
                                    i++;
                                }
                                else
                                {
                                    throw new Exception("! " + i);
                                }
                                break;
                            case '=':
                                if (twoChars == "==")
                                {
                                    result = string.Compare(left, right) == 0;
                                    i++;
                                }
                                else
                                {
                                    throw new Exception("= " + i);
                                }
                                break;

                        }
                        stack[++spCur] = result;
                    }

                    // Reached with a result only when both operands are doubles, since the text
                    // branch covers every other pair; equality is exact, so "0.1+0.2==0.3" is
                    // false.
                    if (leftVal is double && rightVal is double)
                    {
                        double left = (double)leftVal;
                        double right = (double)rightVal;
                        switch (c)
                        {
                            case '>':
                                if (twoChars == ">=")
                                {
                                    result = left >= right;
                                    i++;
                                }
                                else
                                {
                                    result = left > right;
                                }
                                break;
                            case '<':
                                if (twoChars == "<=")
                                {
                                    result = left <= right;
                                    i++;
                                }
                                else
                                {
                                    result = left < right;
                                }
                                break;
                            case '!':
                                if (twoChars == "!=")
                                {
                                    result = left != right;
                                    i++;
                                }
                                else
                                {
                                    throw new Exception("! " + i);
                                }
                                break;
                            case '=':
                                if (twoChars == "==")
                                {
                                    result = left == right;
                                    i++;
                                }
                                else
                                {
                                    throw new Exception("= " + i);
                                }
                                break;

                        }
                        stack[++spCur] = result;
                    }
                }
                if (c == '+' || c == '-' || c == '*' || c == '/')
                {
                    if (strNode != "")
                    {
                        stack[++spCur] = Convert.ToDouble(strNode, CultureInfo.InvariantCulture);
                        strNode = "";
                        inNumber = false;
                    }
                    rightVal = stack[spCur--];
                    leftVal = stack[spCur--];
                    // Arithmetic needs two doubles, and a bool or string operand throws with the
                    // operator and its position. Division follows IEEE rules, so "1 0/" yields
                    // positive infinity rather than an exception.
                    if (leftVal is double && rightVal is double)
                    {
                        double left = (double)leftVal;
                        double right = (double)rightVal;
                        switch (c)
                        {
                            case '+':
                                result = left + right;
                                break;
                            case '-':
                                result = left - right;
                                break;
                            case '*':
                                result = left * right;
                                break;
                            case '/':
                                result = left / right;
                                break;
                            default:
                                result = 0;
                                break;
                        }
                    }
                    else
                    {
                        throw new Exception(c + " " + i);
                    }
                    stack[++spCur] = result;
                }
            }
            // The result is whatever is on top at the end; with nothing pushed, as for an empty
            // string, reading index -1 throws IndexOutOfRangeException.
            result = stack[spCur--];
            return result;
        }
    }
}
