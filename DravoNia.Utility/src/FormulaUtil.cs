/*
 * Evaluates math expressions with one shared Syncfusion CalcQuickBase engine and checks whether
 * text is a usable formula. When a direct parse throws, every variable written as [name] that is
 * also a key of the supplied Hashtable has its own expression computed recursively. The result is
 * wrapped in parentheses and substituted, and the expression is parsed again. A per-thread set of
 * keys being evaluated turns self-referencing variables into failures instead of endless
 * recursion. The validity checks either bracket bare identifiers and count each as 1, or give
 * every bracketed name the value 1, then try to compute.
 */
using Syncfusion.Calculate;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace DravoNia.Utility
{
    public class FormulaUtil
    {

        /// <summary>
        /// Static but not thread-static, so every thread uses this one engine; only keysInProgress
        /// is per-thread.
        /// </summary>
        private static CalcQuickBase microCalc;

        /// <summary>
        /// Variable keys whose expressions are being evaluated on the current thread.
        /// </summary>
        [ThreadStatic]
        private static HashSet<object> keysInProgress;

        public static CalcQuickBase MicroCalc
        {
            get
            {
                if (microCalc == null)
                {
                    microCalc = new CalcQuickBase();
                }
                return microCalc;
            }
        }

        public static bool IsValidExpression(string expression)
        {
            string result;
            // Short-circuits in this order: plain computation, then identifier bracketing, then
            // bracketed names set to 1.
            return TryParseAndCompute(expression, out result) || TryFormatNoMath(expression, out result) || IsSyntaxValid(expression);
        }


        public static bool TryParseAndCompute(string expression, out string result, Hashtable variables = null)
        {
            string an_unnecessary_intermediate_string;
            bool hopefully_better_output = ComputeLowerExpression(expression, out an_unnecessary_intermediate_string, variables);
            // Callers get an empty string whenever computation fails.
            result = hopefully_better_output ? an_unnecessary_intermediate_string : string.Empty;
            return hopefully_better_output;
        }

        /// <summary>
        /// Little bit more usefulish as it takes in Hashtable and out the actual result
        /// </summary>
        [DebuggerNonUserCode]
        private static bool ComputeLowerExpression(string expression, out string result, Hashtable variables = null)
        {
            // With an empty table the fallback has nothing to substitute and reparses the
            // unchanged expression.
            if (variables == null)
            {
                variables = new Hashtable();
            }
            result = string.Empty;
            bool succeeded = true;
            try
            {
                result = MicroCalc.ParseAndCompute(expression);
            }
            catch
            {
                foreach (object key in variables.Keys)
                {
                    // Only keys appearing in brackets are resolved. Example: {x: "2+3"} with
                    // "[x]*4" fails the first parse, x resolves to "5", the text becomes "(5)*4"
                    // and the result is "20".
                    if (expression.Contains("[" + key.ToString() + "]"))
                    {
                        string variableResult = string.Empty;
                        if (keysInProgress == null)
                        {
                            keysInProgress = new HashSet<object>();
                        }
                        // Add returns false if this key is already being evaluated higher up on
                        // this thread, e.g. x = "[x]+1", so the cycle is reported as failure.
                        if (!keysInProgress.Add(key))
                        {
                            succeeded = false;
                            continue;
                        }
                        try
                        {
                            // The same table is passed down so nested references resolve too.
                            succeeded &= FormulaUtil.ComputeLowerExpression(variables[key].ToString(), out variableResult, variables);
                        }
                        finally
                        {
                            // Removing in finally keeps a thrown evaluation from leaving the key
                            // marked, which would make later uses look like cycles.
                            keysInProgress.Remove(key);
                        }
                        // Once any variable fails, succeeded stays false, so later substitutions and
                        // the second evaluation are skipped.
                        if (succeeded)
                        {
                            // Parentheses keep precedence: y = "1+2" in "[y]*3" becomes "(1+2)*3"
                            // = 9, not 7.
                            expression = expression.Replace("[" + key.ToString() + "]", "(" + variableResult + ")");
                        }
                    }
                }
                try
                {
                    if (succeeded)
                    {
                        result = MicroCalc.ParseAndCompute(expression);
                    }
                }
                catch
                {
                    succeeded = false;
                }
            }
            return succeeded;
        }

        public static bool IsSyntaxValid(string expression)
        {
            string whocares;
            Hashtable variables = new Hashtable();
            // A name runs from '[' to the next ']' or to the end of the text. Each name maps to 1,
            // so "[a]/[b]" is checked as "(1)/(1)". Repeated names just overwrite.
            for (int i = 0; i < expression.Length; i++)
            {
                if (expression[i] == '[')
                {
                    string variableName = "";
                    // Skips the '['; the loop stops on ']', which the for increment then steps
                    // past.
                    i++;
                    while (i < expression.Length && expression[i] != ']')
                    {
                        variableName += expression[i];
                        i++;
                    }
                    if (variableName != "")
                    {
                        variables[variableName] = 1;
                    }
                }
            }
            return FormulaUtil.ComputeLowerExpression(expression, out whocares, variables);
        }

        public static bool TryFormatNoMath(string expression, out string result)
        {
            bool success = true;
            string importantNumbersForChecking = "";
            result = string.Empty;

            // Rejects null or blank input before any indexing.
            if (string.IsNullOrWhiteSpace(expression))
            {
                return false;
            }

            for (int i = 0; i < expression.Length; i++)
            {
                // An identifier starts with a letter or underscore and may go on with digits.
                // "rate*2+x1" yields "[rate]*2+[x1]", and the check string "1*2+1" computes, so it
                // succeeds.
                if (char.IsLetter(expression[i]) || expression[i] == '_')
                {
                    result += '[';
                    importantNumbersForChecking += '1';
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_'))
                    {
                        result += expression[i];
                        i++;
                    }
                    result += ']';
                    // The inner loop already stands on the first non-identifier character; this
                    // undoes the coming for increment so that character is still copied.
                    i--;
                }
                else
                {
                    result += expression[i];
                    importantNumbersForChecking += expression[i];
                }
            }
            if (!FormulaUtil.ComputeLowerExpression(importantNumbersForChecking, out importantNumbersForChecking))
            {
                result = string.Empty;
                success = false;
            }
            return success;
        }

        public static bool IsValidVariableName(string variableName)
        {
            return FormulaUtil.IsBracketed(variableName) || FormulaUtil.IsConstrainedVariableName(variableName);
        }

        /// <summary>
        /// Checks that the name does not start with a digit and holds only letters, digits and underscores
        /// </summary>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public static bool IsConstrainedVariableName(string variableName)
        {
            // Blank names and names starting with a digit fail before the character loop runs.
            bool returnValue = !string.IsNullOrWhiteSpace(variableName) && !char.IsDigit(variableName[0]);
            if (returnValue)
            {
                // Stops at the first character that is not a letter, digit or underscore.
                for (int i = 0; i < variableName.Length && returnValue != false; i++)
                {
                    returnValue = char.IsLetterOrDigit(variableName[i]) || variableName[i] == '_';
                }
            }
            return returnValue;
        }

        public static bool IsBracketed(string variableName)
        {
            bool bracketed = !string.IsNullOrWhiteSpace(variableName) && !char.IsDigit(variableName[0]);
            if (bracketed)
            {
                // Length > 2 rejects "[]"; the text between the brackets is not checked.
                bracketed = (variableName[0] == '[' && variableName[variableName.Length - 1] == ']' && variableName.Length > 2);
            }
            return bracketed;
        }

        public static string RemoveNameBrackets(string variableName)
        {
            if (!FormulaUtil.IsBracketed(variableName))
            {
                // Input without brackets gives an empty string, not the input unchanged.
                return string.Empty;
            }
            variableName = variableName.Substring(1, variableName.Length - 2);
            return variableName;
        }

        /// <summary>
        /// Pulls out any assumed column name combination of letter + letterOrDigit groupings
        /// </summary>
        /// <param name="expression">Expression to scan</param>
        public static List<string> FindVariableNames(string expression)
        {
            List<string> rval = new List<string>();
            // Unlike TryFormatNoMath, underscores neither start nor continue a name, and
            // duplicates are kept in order: "a_b+a" gives ["a", "b", "a"].
            for (int i = 0; i < expression.Length; ++i)
            {
                if (char.IsLetter(expression[i]))
                {
                    var sb = new StringBuilder();
                    while (i < expression.Length && char.IsLetterOrDigit(expression[i]))
                    {
                        sb.Append(expression[i++]);
                    }
                    rval.Add(sb.ToString());
                }
            }
            return rval;
        }
    }
}
