using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DravoNia.Utility {

    // Sorts expressions treating numeric values as non-separate tokens, as opposed to a standard ASCII sorting comparer.
    public class NaturalStringComparer : IComparer<string>, IComparer {
        /// <summary>
        /// Created on first access to Instance; that shared instance is case sensitive unless a
        /// caller changes the public field, which affects every user of it.
        /// </summary>
        private static readonly Lazy<NaturalStringComparer> lazy =
            new Lazy<NaturalStringComparer>(() => new NaturalStringComparer());

        public static NaturalStringComparer Instance {
            get { return lazy.Value; }
        }

        public bool CaseSensitive = true;         // case sensitive compare for Natural Sort
        /// <summary>
        /// Each match is either a run of digits or a run of non-digits, so two strings tokenize
        /// into alternating numeric and text pieces that can be compared position by position.
        /// </summary>
        private static readonly Regex r = new Regex("(\\d+|\\D+)", RegexOptions.Compiled);      // regex is for Natural Sort

        public NaturalStringComparer() { }
        public NaturalStringComparer(bool cases) {
            CaseSensitive = cases;
        }

        public int Compare(object x, object y) {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            return Compare(x.ToString(), y.ToString());
        }

        public int Compare(string x, string y) {
            if (x == null) 
                return y == null ? 0 : -1;
            if (y == null) 
                return 1;
            // An empty string has no regex tokens, so it is handled by an ordinary string compare
            // before tokenizing.
            if ((x == "") || (y == ""))            // empty always sorts first
                return x.CompareTo(y);         
            if (!CaseSensitive) {
                // Uppercasing both sides makes the per-token CompareTo calls below ignore case.
                x = x.ToUpper();
                y = y.ToUpper();
            }

            var xseq = r.Matches(x);
            var yseq = r.Matches(y);

            int intComp;
            // Holds the first plain string difference between numerically equal number tokens,
            // e.g. "02" against "2", and is used only when nothing else differs.
            int strComp        = 0;                // If the loop below (over the tokens denoted by the regex") exists without early return, then they are in this case almost identical,
                                                   // and we return strComp instead to determine oher order

            int last = Math.Min(xseq.Count, yseq.Count);

            // Compare e.g. "Blah22Blah" to "Blah3Blah" token-wise by tokenizng each string using "(\\d+|\\D+)" and comparing e.g. {"Blah22", "Blah"} to {"blah3", "blah"}
            // via across the aligned collections. Compare numbers numerically (sorted to later), everything else ASCIIbetically (comparing case sensitively or insensitively).
            // Note that if e.g. tokens "Blah" and "blah" are different and there is a earlier number token difference, then the "Blah" and "blah" difference is unexamined and irrelevant.
            // If a difference is found it determines which is greater, otherwise if xseq.count != yseq.count their relative sizes are the determing factor.
            for (int index = 0; index < last; index++) {

                // A token is all digits or all non-digits, so testing its first character is
                // enough to tell which kind it is.
                if (Char.IsDigit(xseq[index].Value, 0) && Char.IsDigit(yseq[index].Value, 0)) {
                    bool compareAsStrings = false;
                    try {
                        // first try to parse as ints
                        bool errorFlag = true;          // cleared if either conversion fails in which case we still need to check the string representation for the number
                        int xn = 0;
                        int yn = 0;

                        // A digit run too long for int makes TryParse return false rather than
                        // throw, which routes it to CompareIntegerStrings.
                        errorFlag = int.TryParse(xseq[index].Value, out xn);
                        errorFlag = errorFlag && int.TryParse(yseq[index].Value, out yn);

                        if (errorFlag) {                  // parsed OK, directly compare, else fall back on string comparison

                            // x and y are numbers. should we check strings for leading zeros?
                            // nah, it's cute to sort "002" and "02" the same way. Change your input is you think otherwise =)
                            // This does mean that this rule will take precedence over string comparison earlier in the string.
                            // "z002 after z1foo" is greater that "z1foo after z02"
                            intComp = xn.CompareTo(yn);

                        } else {

                            // compare numeric substrings

                            intComp = CompareIntegerStrings(xseq[index].Value, yseq[index].Value);
                        }

                        if (intComp != 0) return intComp;
                        else {      // numeric representation was the same, so keep track of string result in case ther later is no difference
                            // Only the first such difference is kept, so an earlier token decides
                            // the tie over a later one.
                            if (strComp == 0) strComp = xseq[index].Value.CompareTo(yseq[index].Value);
                        }
                    }
                    catch (FormatException) {
                        compareAsStrings = true;
                    }
                    catch (OverflowException) {
                        compareAsStrings = true;
                    }
                    // Number tokens already compared go to the next token; a number against text
                    // falls through to the plain string compare.
                    if (!compareAsStrings)
                        continue;
                }

                intComp = xseq[index].Value.CompareTo(yseq[index].Value);
                if (intComp != 0) return intComp;
            }

            // if we've made it here, then it means the regex resulted in tokens with identical comparisons for every token
            // as it would for a case insensitive string comparison. I imagine for "cAsE INSensiTivE" it's undefined which string is greater
            // since they compare the same, so keep track of which as a strComp
            // Again, the combination we don't deal with numbers with different number of leading zeros dependcy on order of comparison. Though it's consistent.

            return xseq.Count != yseq.Count ? xseq.Count.CompareTo(yseq.Count) : strComp;
        }

        // This is a hacky method for comparing only the integer representation of a string of two equal length integer strings
        // it does not throw OverflowExceptions
        // it does not check anywhere close to all the constraints.

        // Example: x = "0003" and Y="0002" -> return is same as x = "3" and y = "2" -> retuns 1.
        private static int CompareIntegerStrings(string x, string y) {
            // Two digit runs of different lengths are ordered by length, so "0003" counts as
            // greater than "12" here.
            if (x.Length - y.Length != 0) return x.Length - y.Length;    // be faster at the strings case and avoid a little extra looping in the case of equal lengths

            for (int index = 0; index < x.Length; index++) {
                // Subtracting the first differing digits gives their numeric order, e.g. '7'
                // against '4' returns 3.
                if (x[index] != y[index])         // they are not equal at this character
                    return Int32.Parse(x.Substring(index, 1)) - Int32.Parse(y.Substring(index, 1));
            }

            return 0;       // integer representation is numerically equal
        }

    }
}
