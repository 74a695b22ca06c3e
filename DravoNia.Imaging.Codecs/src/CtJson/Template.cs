/*
 * Splits a string into literal text pieces and the bracketed inputs between them, then rebuilds it
 * or turns selected inputs back into text. Parse leaves Text one entry longer than Inputs (the
 * text before each input plus the tail), and Format and Textify index Text[Inputs.Count] on that
 * basis. Compile uses Textify to replace every bound input with its compiled text. The static
 * Format overloads pad numbers to a width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using DravoNia.Imaging.Codecs.Embedded;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.CtJson

{
    public class Template
    {
        public static string Markers = "<>";

        public List<TemplateInput> Inputs = new List<TemplateInput>();
        public List<string> Text = new List<string>();
        /// <summary>
        /// Also true for a template with no inputs, since All is true on an empty list.
        /// </summary>
        public bool IsBound
        {
            get
            {
                return Inputs.All(v => v.IsBound);
            }
        }

        public bool IsWellFormed
        {
            get
            {
                return Inputs.All(v => v.Var != TVar.FreeForm);
            }
        }

        public static Template Parse(string s)
        {
            Template result = new Template();

            // Index of the last character consumed by an input; starting at -1 makes the first
            // text piece begin at index 0.
            int lastEndIndex = -1;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '<')
                {
                    // If TryParse rejects the span, the '<' stays in the literal text and scanning
                    // resumes at the next character.
                    int end = s.SkipGroup(i, int.MaxValue, "<>()[]{}", "'\"") - 1;
                    if (end >= i)
                    {
                        TemplateInput ct;
                        if (TemplateInput.TryParse(s, i + 1, end, out ct))
                        {
                            result.Text.Add(s.Slice(lastEndIndex + 1, i));
                            result.Inputs.Add(ct);
                            i = lastEndIndex = end;
                        }
                    }
                }
            }
            // The tail is added even when empty, so Text stays one longer than Inputs.
            result.Text.Add(s.Substring(lastEndIndex + 1));

            return result;
        }

        public override string ToString()
        {
            return Format();
        }

        public string Format()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Inputs.Count; i++)
            {
                sb.Append(Text[i]);
                sb.Append(Markers[0]);
                sb.Append(Inputs[i].Format());
                sb.Append(Markers[1]);
            }
            sb.Append(Text[Inputs.Count]);

            return sb.ToString();
        }

        public Template Compile()
        {
            return Textify(ti =>
            {
                if (!ti.IsBound)
                    return null;

                return ti.Compile();
            });
        }

        public Template Textify(TVar v)
        {
            return Textify(ti =>
            {
                if (ti.Var != v)
                    return null;

                return Markers[0] + ti.Format() + Markers[1];
            });
        }

        /// <summary>
        /// Text accumulates in sb until an input for which the textifier returns null; that input
        /// is kept and the accumulated text becomes the piece before it. Example: text [a, b, c],
        /// inputs [x, y], only x mapped to X: result text [aXb, c], inputs [y].
        /// </summary>
        private Template Textify(Func<TemplateInput, string> textifier)
        {
            Template result = new Template();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < Inputs.Count; i++)
            {
                sb.Append(Text[i]);
                var ret = textifier(Inputs[i]);
                if (ret != null)
                {
                    sb.Append(ret);
                    continue;
                }
                result.Text.Add(sb.ToString());
                result.Inputs.Add(Inputs[i]);
                sb.Clear();
            }
            sb.Append(Text[Inputs.Count]);
            result.Text.Add(sb.ToString());

            return result;
        }

        /// <summary>
        /// pad -1 yields an empty string and pad below 2 gives no padding; otherwise 7 with pad 3
        /// gives 007, and -7 gives -007 with the sign outside the width.
        /// </summary>
        public static string Format(long val, int pad)
        {
            if (pad == -1)
                return "";

            if (pad < 2)
                return val.ToString();

            return val.ToString("D" + pad);
        }

        /// <summary>
        /// Here the width includes the sign: for -1.5 with pad 6, R gives -1.5, PadLeft gives
        /// 00-1.5, then index 0 becomes '-' and index 6-4=2 becomes '0', giving -001.5.
        /// </summary>
        public static string Format(double val, int pad)
        {
            if (pad == -1)
                return "";

            string rval = val.ToString("R");
            if (pad > rval.Length)
            {
                int originalLength = rval.Length;
                rval = rval.PadLeft(pad, '0');
                if (val < 0)
                {
                    char[] chars = rval.ToCharArray();
                    chars[0] = '-';
                    chars[pad - originalLength] = '0'; 
                    return new string(chars);
                }
            }
            return rval;
        }
    }
}
