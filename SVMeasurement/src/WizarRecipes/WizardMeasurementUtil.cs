/*
 * Evaluates derived measurements that are written as text equations over two per-time input
 * series. ParseMeasurementEquation is the entry point: it may first collapse each series to one
 * repeated value, then for each time index functionParse replaces aggregate calls (accumulation,
 * sdev, median, min, max, mean) with numbers, and CalculateEquation resolves
 * first[...]/second[...] index lookups before passing the remaining formula to FormulaUtil. One
 * Hashtable of variables (timespan, T, first, second) is passed along the whole chain and
 * rewritten on every CalculateEquation call, so it always reflects the most recently evaluated
 * index. Other helpers copy series out of a 3-D result array, align a stored series onto a time
 * axis, and detect polar min/max selections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.SVMeasurement.ContourRecipes;
using ValbeVio.SVMeasurement.Recipes;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.WizarRecipes
{
    public static class WizardMeasurementUtil
    {
        /// <summary>
        /// Names by which equations refer to the two input series; CalculateEquation binds them to
        /// the values at the current index, and ParseForTimeBrackets looks for them directly before
        /// a '['.
        /// </summary>
        public const String Measurement1EquationName = "first";
        public const String Measurement2EquationName = "second";
        /// <summary>
        /// Receives a warning when a formula fails to compute and an error when a function call or
        /// its argument list is malformed.
        /// </summary>
        private static LogMessenger Msg = new LogMessenger("WizardMeasurementUtil");

        //hardcoded function names
        public static readonly string[] FunctionList = new string[] { ACCUMULATION_FN, SDEV_FN, MEDIAN_FN, MIN_FN, MAX_FN, MEAN_FN };
        /// <summary>
        /// The order of FunctionList matters: functionParse keeps the last listed name found
        /// anywhere in the equation, so with both min and mean present, mean is resolved first.
        /// Matching is by plain substring, so a name inside a longer word is also found.
        /// </summary>
        public const string ACCUMULATION_FN = "accumulation";
        public const string SDEV_FN = "sdev";
        public const string MEDIAN_FN = "median";
        public const string MIN_FN = "min";
        public const string MAX_FN = "max";
        public const string MEAN_FN = "mean";

        /// <summary>
        /// Selects which running aggregate BasicFunction keeps.
        /// </summary>
        public enum BASIC_FUNCTION_OPERATIONS : int
        {
            Min = 0,
            Max = 1,
            Mean = 2,
        }

        /// <summary>
        /// Finds the first entry of morphologyFeatList whose Name equals
        /// specificMeasure.MeasurementName; its position j is the column read from finalData[k, 0,
        /// j] for k = 0..objectCount. The copied values go into slot measDataIndex (0 or 1) of the
        /// two-slot array stored in forDerivedMeas under key m, which is created on first use so
        /// the second call fills the other slot. If no name matches, nothing changes; finalData's
        /// first dimension must hold at least objectCount + 1 rows.
        /// </summary>
        public static void InjectDerivedMeasData(int objectCount, Hashtable forDerivedMeas, ArrayList morphologyFeatList, Double[,,] finalData, WizardDerivedMeasurement m, InputMeasurementForDerived specificMeasure, int measDataIndex)
        {
            bool looking = true;

            // The looking flag ends the loop after the first matching name, so later duplicates
            // are ignored.
            for (int j = 0; (j < morphologyFeatList.Count) && (looking != false); j++)
            {
                WizardMeasureInfo wmei = (WizardMeasureInfo)morphologyFeatList[j];

                if (specificMeasure.MeasurementName.Equals(wmei.Name))
                {
                    looking = false;

                    Double[][] daDoub = null;

                    if (forDerivedMeas.Contains(m))
                    {
                        // The 'as' cast yields null if the stored value is not a Double[][], and
                        // the guard below then skips the write.
                        daDoub = forDerivedMeas[m] as Double[][];
                    }
                    else
                    {
                        daDoub = new Double[2][];  //1 for each thing we're comparing.
                        forDerivedMeas[m] = daDoub;
                    }

                    if (daDoub != null)
                    {
                        Double[] daMeasData = new Double[objectCount + 1];  // objectCount + 1 for the average of the whole thing (so we don't have to calculate it) 

                        for (int k = 0; k < daMeasData.Length; k++)
                        {
                            daMeasData[k] = finalData[k, 0, j];
                        }

                        daDoub[measDataIndex] = daMeasData;
                    }
                }
            }
        }

        /// <summary>
        /// ids[0] supplies the feature whose trajectory limits the aggregate ranges; without ids,
        /// or when that feature is not a trajectory head, both limits stay -1 and ranges are
        /// bounded only by the arrays. Both input arrays are overwritten in place when their type
        /// is not Value. secondMeas must be at least as long as firstMeas, since both are indexed
        /// by the same t.
        /// </summary>
        public static double[] ParseMeasurementEquation(WizardDerivedMeasurement wdm, double[] firstMeas, double[] secondMeas, int t = -1, int[] ids = null)
        {
            double[] outputPerT = new double[firstMeas.Length];
            Hashtable variables = new Hashtable();

            //get t of the object (the start t and end T
            int objectT = -1;
            int objectMaxT = -1;
            if (!ArrayUtil.IsNullOrEmpty(ids))
            {
                Feature firstObj = DataManager.Instance.GetFeatureObject(ids[0]);
                if (firstObj != null)
                {
                    // Only a trajectory head sets the limits; with no tail the object spans a
                    // single time, so objectT equals objectMaxT.
                    if (firstObj.IsTrajectoryHead)
                    {
                        objectT = firstObj.T;
                        if (firstObj.TrajectoryTail != null)
                        {
                            objectMaxT = firstObj.TrajectoryTail.T;
                        }
                        else
                        {
                            objectMaxT = firstObj.T;
                        }
                    }
                }
            }


            //if t == -1, then we go through the entire object, otherwise we only go through one t instance: (t)
            if (t == -1)
            {
                //pre process equation and add variables
                setMeasurementValuesBasedOnType(firstMeas, wdm.Measurement1.Type);
                setMeasurementValuesBasedOnType(secondMeas, wdm.Measurement2.Type);

                // The raw equation is reused for every index; functionParse returns a new string
                // each time, so resolving aggregates at one index never changes the text seen at
                // the next.
                string equationAfterPowers = wdm.EquationString;

                //Parse equation for every instance of t
                for (int i = 0; i < firstMeas.Length; i++)
                {
                    // Aggregates are replaced by numbers first, with their start and end arguments
                    // evaluated at i, and only then is the remaining arithmetic evaluated at i.
                    string eqFuncResolved = functionParse(equationAfterPowers, firstMeas, secondMeas, outputPerT, variables, i, objectT, objectMaxT);
                    outputPerT[i] = CalculateEquation(eqFuncResolved, firstMeas, secondMeas, outputPerT, variables, i);
                }
            }
            else //Special case: this mainly occurs for end of time polar min and max.
            {
                //pre process equation and add variables
                setMeasurementValuesBasedOnType(firstMeas, wdm.Measurement1.Type);
                setMeasurementValuesBasedOnType(secondMeas, wdm.Measurement2.Type);

                // Only index 1 carries the result for the requested t; index 0 stays 0.0.
                double[] toReturn = new double[2];
                string eqFuncResolved = functionParse(wdm.EquationString, firstMeas, secondMeas, outputPerT, variables, t, objectT, objectMaxT);
                toReturn[1] = CalculateEquation(eqFuncResolved, firstMeas, secondMeas, outputPerT, variables, t);
                return toReturn;
            }

            return outputPerT;
        }
        /// <summary>
        /// Picks one stored measure of sampleID by three fallbacks, the first match in allMeasures
        /// order winning each time: normalized name contains toStringName, then raw name contains
        /// categoryString_baseName, then raw name contains baseName. The series is then placed on a
        /// timespan-long axis starting at the feature's start time, with NaN elsewhere. Example:
        /// tStart 2, three values a b c, timespan 6 gives [NaN, NaN, a, b, c, NaN]; timespan must
        /// be at least tStart plus the series length. Returns null only when the feature is not
        /// found.
        /// </summary>
        public static double[] ResolveToProperMeasure(string toStringName, string baseName, string categoryString, int sampleID, int timespan, bool track = true)
        {
            //seems more efficient to unify morphology measurements
            string frontLegacyName = categoryString + "_" + baseName;
            string toReturnName = string.Empty;

            //see where it starts;
            Feature f = DataManager.Instance.GetFeatureObject(sampleID);
            if (f == null)
            {
                return null;
            }

            int tStart = f.T;

            string[] allMeasures = DataManager.Instance.GetAllMeasures(sampleID, false);

            //Use to string name to find similar name
            for (int i = 0; i < allMeasures.Length; i++)
            {
                string l = allMeasures[i];
                //TEMP fix to get all "same" names under "same" group.
                string temp = l.ToLower().Replace("-", "").Replace(".", "").Replace("_", "");
                string tstn = toStringName.ToLower().Replace("-", "").Replace(".", "").Replace("_", "");

                if (temp.Contains(tstn))
                {
                    toReturnName = l;
                    break;
                }
            }

            //If that failed: use front legacy name and resolve that
            if (toReturnName == string.Empty)
            {
                for (int i = 0; i < allMeasures.Length; i++)
                {
                    // Unlike the first pass, this and the next pass compare raw names, so case and
                    // separators must match exactly.
                    if (allMeasures[i].Contains(frontLegacyName))
                    {
                        toReturnName = allMeasures[i];
                        break;
                    }
                }
            }

            //If that fails, use the baseName to resolve
            if (toReturnName == string.Empty)
            {
                for (int i = 0; i < allMeasures.Length; i++)
                {
                    if (allMeasures[i].Contains(baseName))
                    {
                        toReturnName = allMeasures[i];
                        break;
                    }
                }
            }

            double[] returnArr;

            double[] measurements = DataManager.Instance.GetSeries(toReturnName, sampleID);


            returnArr = new double[timespan];

            //default double.NaN for everywhere
            for (int j = 0; j < returnArr.Length; j++)
            {
                returnArr[j] = Double.NaN;
            }

            //add the measures where needed.
            for (int j = 0; j < measurements.Length; j++)
            {
                // Stored values begin at the feature's first time, so element j lands at time j +
                // tStart.
                returnArr[j + tStart] = measurements[j];
            }

            return returnArr;
        }
        /// <summary>
        /// Evaluates eqString at one index t. An index outside firstMeas returns 0.0, a failed
        /// first/second lookup returns NaN, which the aggregate helpers skip or count as 0, and a
        /// failed formula returns 0.0 with a warning. Variables are reset before each evaluation so
        /// T, first and second refer to t.
        /// </summary>
        private static double CalculateEquation(string eqString, double[] firstMeas, double[] secondMeas, double[] outputPerT, Hashtable variables, int t)
        {
            double toReturn = 0.0d;

            if (t >= firstMeas.Length || t < 0)
            {
                return toReturn;
            }
            //add to hashtable
            variables["timespan"] = firstMeas.Length;
            variables["T"] = t;
            variables[Measurement1EquationName] = firstMeas[t];
            variables[Measurement2EquationName] = secondMeas[t];

            string output = String.Empty;

            if (!WizardMeasurementUtil.ParseForTimeBrackets(eqString, firstMeas, secondMeas, variables, out output))
            {
                return double.NaN;
            }

            string stringAfterFormat = output;

            foreach (string v in variables.Keys)
            {
                // FormulaUtil receives variable names wrapped in square brackets, so "first*2+T"
                // becomes "[first]*2+[T]"; each occurrence of a key is wrapped, including one
                // inside a longer word.
                stringAfterFormat = stringAfterFormat.Replace(v, "[" + v + "]");
            }

            string outputParseToString;
            bool success = FormulaUtil.TryParseAndCompute(stringAfterFormat, out outputParseToString, variables);

            if (success)
            {
                success = double.TryParse(outputParseToString, out toReturn);
            }

            if (!success)
            {
                // A formula failure yields 0.0 rather than NaN, so aggregates treat it as a real
                // value, unlike a failed lookup above.
                toReturn = 0.0d;
                Msg.Warning("Failed to parse {0}", eqString);
            }

            return toReturn;
        }
        /// <summary>
        /// Repeatedly takes one function name, finds the '(' after its first occurrence, matches
        /// the closing ')' with GetEndIndex, resolves nested calls inside that argument text,
        /// computes the call, and splices the numeric text over name and parentheses until no name
        /// remains. Example: "max(0,T,first)+1" becomes "7+1" if BasicFunction returns "7". An
        /// unmatched parenthesis logs an error and returns an empty string.
        /// </summary>
        private static string functionParse(string eqString, double[] firstMeas, double[] secondMeas, double[] outputPerT, Hashtable variables, int t, int minTForObject, int maxTForObject)
        {
            bool hasMoreFunctions = true;
            string functionType = string.Empty;
            string totalEquation = eqString;

            while (hasMoreFunctions)
            {
                functionType = string.Empty;
                //Step 1. Find the functions:
                hasMoreFunctions = false;
                for (int i = 0; i < FunctionList.Length; i++)
                {
                    if (totalEquation.Contains(FunctionList[i]))
                    {
                        hasMoreFunctions = true;
                        functionType = FunctionList[i];
                    }
                }

                if (!hasMoreFunctions)
                {
                    break;
                }

                int iFLocation = totalEquation.IndexOf(functionType);
                int iArgStartLoc = totalEquation.IndexOf('(', iFLocation);
                int iArgEndLoc = GetEndIndex('(', ')', totalEquation, iArgStartLoc);

                // GetEndIndex reports no match as 0; since the '(' follows the function name, a
                // real match can never be at index 0.
                if (iArgEndLoc == 0)
                {
                    Msg.Error("Could not parse function in equation {0}", totalEquation);
                    totalEquation = string.Empty;
                    break;
                }

                // The substring keeps both parentheses, which ExtractArgs requires.
                string internalEquation = totalEquation.Substring(iArgStartLoc, iArgEndLoc + 1 - (iArgStartLoc));

                // Nested calls are resolved once here at the outer t, before the outer function
                // loops; in "mean(0,T,max(0,T,first))" the inner max becomes a constant computed
                // at the outer T rather than at each index mean visits.
                internalEquation = functionParse(internalEquation, firstMeas, secondMeas, outputPerT, variables, t, minTForObject, maxTForObject);

                string resolvedFunction = "";
                switch (functionType)
                {
                    case ACCUMULATION_FN:
                        resolvedFunction = AccumulationFunction(internalEquation, firstMeas, secondMeas, outputPerT, variables, t, minTForObject, maxTForObject);
                        break;
                    case SDEV_FN:
                        resolvedFunction = StandardDeviationFunction(internalEquation, firstMeas, secondMeas, outputPerT, variables, t, minTForObject, maxTForObject);
                        break;
                    case MEDIAN_FN:
                        resolvedFunction = MedianFunction(internalEquation, firstMeas, secondMeas, outputPerT, variables, t, minTForObject, maxTForObject);
                        break;
                    case MIN_FN:
                        resolvedFunction = BasicFunction(internalEquation, firstMeas, secondMeas, outputPerT, variables, t, minTForObject, maxTForObject, BASIC_FUNCTION_OPERATIONS.Min);
                        break;
                    case MAX_FN:
                        resolvedFunction = BasicFunction(internalEquation, firstMeas, secondMeas, outputPerT, variables, t, minTForObject, maxTForObject, BASIC_FUNCTION_OPERATIONS.Max);
                        break;
                    case MEAN_FN:
                        resolvedFunction = BasicFunction(internalEquation, firstMeas, secondMeas, outputPerT, variables, t, minTForObject, maxTForObject, BASIC_FUNCTION_OPERATIONS.Mean);
                        break;
                }

                //build equation again
                totalEquation = string.Format("{0}{1}{2}", totalEquation.Substring(0, iFLocation),
                    resolvedFunction, totalEquation.Substring(iArgEndLoc + 1, totalEquation.Length - iArgEndLoc - 1));
            }

            return totalEquation;
        }
        /// <summary>
        /// Sums the inner expression over the clamped index range, skipping non-numeric results.
        /// Example with no object limits, first = [1,2,3,4] and "(0,T,first)" at t = 2: the end
        /// argument evaluates to 2, indices 0..2 are visited, and the result is "6".
        /// </summary>
        private static string AccumulationFunction(string eqString, double[] firstMeas, double[] secondMeas, double[] outputPerT, Hashtable variables, int t, int minTForObject, int maxTForObject)
        {
            int firstArgInt, secondArgInt;
            string equationInsideFunction;
            eqString = ExtractArgs(eqString, firstMeas, secondMeas, outputPerT, variables, t, out firstArgInt, out secondArgInt, out equationInsideFunction);

            //Accumulate equation inside!
            double M = 0;
            // Same clamping in every aggregate helper: start is at least 0 and the object's first
            // time, end is at most the object's last time and the last array index. Example: args
            // -2 and 20, object times 3..8, length 10 gives 3..8. An empty firstMeas still yields
            // 0..0, and CalculateEquation returns 0.0 for that out-of-range index.
            int minIndex = minTForObject == -1 ? Math.Max(0, firstArgInt) : Math.Max(Math.Max(0, firstArgInt), minTForObject);
            int maxIndex = maxTForObject != -1 ? Math.Min(secondArgInt, maxTForObject) : secondArgInt;
            maxIndex = Math.Min(maxIndex, Math.Max(0, firstMeas.Length - 1));

            for (int i = minIndex; i <= maxIndex; i++)
            {
                double calculatedEquationValue = CalculateEquation(equationInsideFunction, firstMeas, secondMeas, outputPerT, variables, i);
                if (MathUtil.IsNumeric(calculatedEquationValue))
                {
                    M += calculatedEquationValue;
                }
            }

            return M.ToString();
        }
        /// <summary>
        /// Unlike accumulation, min, max and mean, a non-numeric value here counts as 0 instead of
        /// being skipped, so every index in the range contributes.
        /// </summary>
        private static string StandardDeviationFunction(string eqString, double[] firstMeas, double[] secondMeas, double[] outputPerT, Hashtable variables, int t, int minTForObject, int maxTForObject)
        {
            int firstArgInt, secondArgInt;
            string equationInsideFunction;
            eqString = ExtractArgs(eqString, firstMeas, secondMeas, outputPerT, variables, t, out firstArgInt, out secondArgInt, out equationInsideFunction);

            List<double> values = new List<double>();

            //want to start at some streaming point
            int minIndex = minTForObject == -1 ? Math.Max(0, firstArgInt) : Math.Max(Math.Max(0, firstArgInt), minTForObject);
            int maxIndex = maxTForObject != -1 ? Math.Min(secondArgInt, maxTForObject) : secondArgInt;
            maxIndex = Math.Min(maxIndex, Math.Max(0, firstMeas.Length - 1));

            for (int i = minIndex; i <= maxIndex; i++)
            {
                double calculatedEquationValue = CalculateEquation(equationInsideFunction, firstMeas, secondMeas, outputPerT, variables, i);
                if (MathUtil.IsNumeric(calculatedEquationValue))
                {
                    values.Add(calculatedEquationValue);
                }
                else
                {
                    //The way we want it
                    values.Add(0);
                }
            }

            return Statistics.CalcStdDev(values, false).ToString();
        }
        /// <summary>
        /// Non-numeric values count as 0 here too, which can move the median toward zero.
        /// </summary>
        private static string MedianFunction(string eqString, double[] firstMeas, double[] secondMeas, double[] outputPerT, Hashtable variables, int t, int minTForObject, int maxTForObject)
        {
            int firstArgInt, secondArgInt;
            string equationInsideFunction;
            eqString = ExtractArgs(eqString, firstMeas, secondMeas, outputPerT, variables, t, out firstArgInt, out secondArgInt, out equationInsideFunction);

            List<double> values = new List<double>();

            //want to start at some streaming point
            int minIndex = minTForObject == -1 ? Math.Max(0, firstArgInt) : Math.Max(Math.Max(0, firstArgInt), minTForObject);
            int maxIndex = maxTForObject != -1 ? Math.Min(secondArgInt, maxTForObject) : secondArgInt;
            maxIndex = Math.Min(maxIndex, Math.Max(0, firstMeas.Length - 1));

            for (int i = minIndex; i <= maxIndex; i++)
            {
                double calculatedEquationValue = CalculateEquation(equationInsideFunction, firstMeas, secondMeas, outputPerT, variables, i);

                if (MathUtil.IsNumeric(calculatedEquationValue))
                {
                    values.Add(calculatedEquationValue);
                }
                else
                {
                    //The way we want it
                    values.Add(0);
                }
            }

            return Statistics.CalcMedian(values).ToString();
        }
        /// <summary>
        /// Min starts at double.MaxValue and Max at double.MinValue, so a range with no numeric
        /// value returns those extremes as text; Mean with no numeric value returns 0.
        /// </summary>
        private static string BasicFunction(string eqString, double[] firstMeas, double[] secondMeas, double[] outputPerT, Hashtable variables, int t, int minTForObject, int maxTForObject, BASIC_FUNCTION_OPERATIONS op)
        {
            int firstArgInt, secondArgInt;
            string equationInsideFunction;
            eqString = ExtractArgs(eqString, firstMeas, secondMeas, outputPerT, variables, t, out firstArgInt, out secondArgInt, out equationInsideFunction);

            //want to start at some streaming point
            int minIndex = minTForObject == -1 ? Math.Max(0, firstArgInt) : Math.Max(Math.Max(0, firstArgInt), minTForObject);
            int maxIndex = maxTForObject != -1 ? Math.Min(secondArgInt, maxTForObject) : secondArgInt;
            maxIndex = Math.Min(maxIndex, Math.Max(0, firstMeas.Length - 1));

            double tempValue = 0;
            double meanSum = 0;
            int meanCount = 0;

            switch (op)
            {
                case BASIC_FUNCTION_OPERATIONS.Min:
                    tempValue = double.MaxValue;
                    break;
                case BASIC_FUNCTION_OPERATIONS.Max:
                    tempValue = double.MinValue;
                    break;
                case BASIC_FUNCTION_OPERATIONS.Mean:
                    tempValue = 0;
                    meanCount = 0;
                    meanSum = 0;
                    break;
            }

            for (int i = minIndex; i <= maxIndex; i++)
            {
                double calculatedEquationValue = CalculateEquation(equationInsideFunction, firstMeas, secondMeas, outputPerT, variables, i);

                if (MathUtil.IsNumeric(calculatedEquationValue))
                {
                    switch (op)
                    {
                        case BASIC_FUNCTION_OPERATIONS.Min:
                            tempValue = Math.Min(tempValue, calculatedEquationValue);
                            break;
                        case BASIC_FUNCTION_OPERATIONS.Max:
                            tempValue = Math.Max(tempValue, calculatedEquationValue);
                            break;
                        case BASIC_FUNCTION_OPERATIONS.Mean:
                            meanSum += calculatedEquationValue;
                            meanCount++;
                            break;
                    }
                }
            }

            // The mean divides only by the count of numeric values, so skipped indices do not
            // dilute it.
            if (op == BASIC_FUNCTION_OPERATIONS.Mean && meanCount != 0)
            {
                tempValue = meanSum / meanCount;
            }

            return tempValue.ToString();
        }
        /// <summary>
        /// Expects "(start,end,expr)": spaces are removed and the text is split at the first two
        /// commas, so start and end may not contain commas while expr may. Example: "(0, T,
        /// first*2)" gives "0", "T" and "first*2". Start and end are evaluated at the current t and
        /// rounded with Math.Round's default to-even rule, so 2.5 becomes 2. On bad formatting it
        /// logs, returns "", and leaves both ints 0 and the expression empty.
        /// </summary>
        private static string ExtractArgs(string eqString, double[] firstMeas, double[] secondMeas, double[] outputPerT, Hashtable variables, int t, out int firstArgInt, out int secondArgInt, out string equationInsideFunction)
        {
            //Extract both args into 2 strings
            firstArgInt = secondArgInt = 0;
            equationInsideFunction = string.Empty;

            if (!eqString.StartsWith("(") || !hasProperEndFormatting('(', ')', eqString))
            {
                Msg.Error("Improper formatting for AccumulationFunction: {0}", eqString);
                return "";
            }

            eqString = eqString.Replace(" ", "");

            int firstC = eqString.IndexOf(',');
            int secondC = eqString.IndexOf(',', firstC + 1);

            string firstArg = eqString.Substring(1, firstC - 1);
            string secondArg = eqString.Substring(firstC + 1, secondC - (firstC + 1));
            equationInsideFunction = eqString.Substring(secondC + 1, eqString.Length - 1 - (secondC + 1));

            //calculate those two strings into equations 
            double firstArgCalculation = CalculateEquation(firstArg, firstMeas, secondMeas, outputPerT, variables, t);
            double secondArgCalculation = CalculateEquation(secondArg, firstMeas, secondMeas, outputPerT, variables, t);

            //convert them into ints;
            firstArgInt = (int)Math.Round(firstArgCalculation, 0);
            secondArgInt = (int)Math.Round(secondArgCalculation, 0);

            //give that string back.
            return eqString;
        }
        /// <summary>
        /// Returns false as soon as closers outnumber openers at any point, and true only when the
        /// totals match; it checks balance only, so "(a)+(b)" also passes.
        /// </summary>
        private static bool hasProperEndFormatting(char startSequence, char endSequence, string stringToCheck)
        {
            int startSequenceCount = 0;
            int endSequenceCount = 0;
            for (int i = 0; i < stringToCheck.Length; i++)
            {
                if (stringToCheck[i] == startSequence)
                {
                    startSequenceCount++;
                }
                else if (stringToCheck[i] == endSequence)
                {
                    endSequenceCount++;
                }

                if (endSequenceCount > startSequenceCount)
                {
                    return false;
                }
            }

            return (startSequenceCount == endSequenceCount);
        }
        /// <summary>
        /// startIndex should point at startChar; the index where both counts become equal is the
        /// matching close, e.g. 8 for "max(a(b))" from index 3. If the character at startIndex is
        /// neither delimiter, both counts are 0 and startIndex itself is returned. No balance gives
        /// 0.
        /// </summary>
        private static int GetEndIndex(char startChar, char endChar, string stringToCheck, int startIndex)
        {
            int closestMatchingEndIndex = 0;
            int startCounter = 0;
            int endCounter = 0;

            for (int i = startIndex; i < stringToCheck.Length; i++)
            {
                if (stringToCheck[i] == startChar)
                {
                    startCounter++;
                }
                else if (stringToCheck[i] == endChar)
                {
                    endCounter++;
                }

                if (endCounter == startCounter)
                {
                    return i;
                }
            }

            return closestMatchingEndIndex;
        }
        /// <summary>
        /// For any type other than Value, every element is replaced in place by the single value
        /// WizardMeasureOperation.GetValue computes from the whole array, so the caller's array is
        /// changed.
        /// </summary>
        public static void setMeasurementValuesBasedOnType(double[] inputMeas, DerivedInputMeasurementType type)
        {
            if (type == DerivedInputMeasurementType.Value)
            {
                return;
            }

            double calcValue = WizardMeasureOperation.GetValue(type, inputMeas);

            for (int i = 0; i < inputMeas.Length; i++)
            {
                inputMeas[i] = calcValue;
            }
        }

        /// <summary>
        /// Replaces each first[expr] or second[expr] with that series' value at the index expr
        /// evaluates to, resolving nested lookups such as first[second[T]] innermost first. Example
        /// at T = 4 with firstMeas[3] = 7: "first[T-1]*2" becomes " 7 *2". Returns false if a '['
        /// is not preceded by either name, the index evaluates to -1 or below, or the index is out
        /// of range, which also sets result to the text of NaN.
        /// </summary>
        public static bool ParseForTimeBrackets(string eqString, double[] firstMeas, double[] secondMeas, Hashtable variables, out string result)
        {
            result = eqString;
            // check first to see if there are even any brackets we need to detect.
            eqString = eqString.Replace(" ", "");

            for (int i = 0; eqString.Contains('[') && i != -1; i = eqString.IndexOf("[")) // convert to function type scheme like other helpers
            {
                int methodIndex = eqString.IndexOf('[', i); //find first instance of that value

                // The name is compared with the characters just before the '[', e.g. the five
                // before it for "first".
                bool usingFirstMeas = (methodIndex <= 2) ? false : (eqString.Substring(Math.Max(0, methodIndex - Measurement1EquationName.Length), Measurement1EquationName.Length) == Measurement1EquationName);
                bool usingSecondMeas = (methodIndex <= 2) ? false : (eqString.Substring(Math.Max(0, methodIndex - (Measurement2EquationName.Length)), Measurement2EquationName.Length) == Measurement2EquationName);
                // Length of the matched name, used to cut the name off the front when splicing in
                // the value.
                int later = usingFirstMeas ? Measurement1EquationName.Length : Measurement2EquationName.Length;

                if (!usingFirstMeas && !usingSecondMeas)
                {
                    return false;
                }

                int bracketCounter = 1;
                int endBracketIndex = 0;

                // The scan starts at index 0, which finds the ']' matching methodIndex because
                // methodIndex is always the string's first '['; the counter starts at 1, the first
                // '[' raises it to 2, and its closer brings it back to 1.
                for (int j = 0; j < eqString.Length && endBracketIndex == 0; j++)
                {
                    switch (eqString[j])
                    {
                        case '[':
                            bracketCounter++;
                            break;
                        case ']':
                            bracketCounter--;
                            if (bracketCounter == 1)
                            {
                                endBracketIndex = j;
                            }
                            break;
                    }
                }

                string oldSubString = eqString.Substring(methodIndex + 1, endBracketIndex - methodIndex - 1);

                //try to resolve (recursive call if necessary);
                ParseForTimeBrackets(oldSubString, firstMeas, secondMeas, variables, out oldSubString);

                // Variables still hold the T and series values set by CalculateEquation, so
                // expressions such as "T-1" refer to the current index.
                int bracketTIndex = ParseEquationSyncfusion(oldSubString, variables);
                if (bracketTIndex <= -1)
                {
                    return false;
                }

                string meas = double.NaN.ToString();
                if (bracketTIndex < firstMeas.Length && bracketTIndex >= 0)
                {
                    meas = (usingFirstMeas) ? firstMeas[(bracketTIndex)].ToString() : secondMeas[(bracketTIndex)].ToString();
                }

                if (meas == double.NaN.ToString())
                {
                    result = double.NaN.ToString();
                    return false;
                }

                // Spaces around the value keep it separate from neighbouring tokens when the text
                // is spliced.
                eqString = string.Format("{0} {1} {2}", eqString.Substring(0, methodIndex - later), meas, eqString.Substring(endBracketIndex + 1));
            }

            result = eqString;
            return true;
        }
        /// <summary>
        /// Returns the value for a Tzero - The index of the proper value in the append array.
        /// </summary>
        /// <param name="eqString">Should already be preprocessed for equation XMLs</param>
        /// <param name="variables">Should contain the "t" inside the hashtable</param>
        /// <returns></returns>
        public static int ParseEquationSyncfusion(string eqString, Hashtable variables)
        {
            // The result is rounded to one decimal and then truncated toward zero by the int cast:
            // 2.96 gives 3, 2.94 gives 2, and -0.4 gives 0 rather than a failure. A failed
            // computation returns -1, which ParseForTimeBrackets rejects.
            string outputParseToString;
            string sparseString;

            FormulaUtil.TryFormatNoMath(eqString, out sparseString);
            if (!FormulaUtil.TryParseAndCompute(sparseString, out outputParseToString, variables))
            {
                return -1;
            }

            double dOutput = double.Parse(outputParseToString);
            int tIndex = (int)Math.Round(dOutput, 1);

            return tIndex;
        }

        /// <summary>
        /// Add Polar Minimum and maximum
        /// </summary>
        /// <param name="needLocalMax"></param>
        /// <param name="needLocalMin"></param>
        public static void AddPolarMinMax(string[] selectedObjMeasures, string[] objMeasures, out bool needLocalMax, out bool needLocalMin)
        {
            // Each flag becomes true only when its polar constant appears both in objMeasures and
            // in selectedObjMeasures, compared with case-sensitive Equals; otherwise both stay
            // false.
            needLocalMax = false;
            needLocalMin = false;

            List<string> ls = new List<string>(selectedObjMeasures);

            for (int i = 0; i < objMeasures.Length; i++)
            {
                if (objMeasures[i].Equals(TrackingMeasurementCalculator.POLAR_MAX) && ls.Contains(TrackingMeasurementCalculator.POLAR_MAX))
                {
                    needLocalMax = true;
                }

                if (objMeasures[i].Equals(TrackingMeasurementCalculator.POLAR_MIN) && ls.Contains(TrackingMeasurementCalculator.POLAR_MIN))
                {
                    needLocalMin = true;
                }
            }
        }
    }
}
