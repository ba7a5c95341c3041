/*
 * Converts one text item to one of five case styles, picked by an integer input whose named values
 * come from the CaseChange enum. SolveInstance reads the text and case number and turns null text
 * into an empty string. It then dispatches to the invariant lower and upper conversions or to one
 * of three helpers for sentence, title and toggle case. Case numbers outside the enum return the
 * text unchanged.
 */
using System;
using System.Drawing;
using System.Globalization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using Comma.GH.Components.Properties;

namespace Comma.GH.Components.Datas
{
    public class ChangeCaseComponent : GH_Component
    {
        public ChangeCaseComponent()
          : base(
              "Change Case",
              "Case",
              "Changes text case similar to Microsoft Word: Sentence case, lowercase, UPPERCASE, Capitalize Each Word, tOGGLE cASE",
              "Comma",
              "Data")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Text",
                "T",
                "Text to change case",
                GH_ParamAccess.item);

            // Defaults to 0, which is SentenceCase as the first enum member.
            pManager.AddIntegerParameter(
                "Case",
                "C",
                "Specify case conversion type",
                GH_ParamAccess.item,
                0);

            // Named values let the user pick a style from a menu, and their numbers follow the
            // enum order 0 to 4.
            if (pManager[1] is Param_Integer iParam)
            {
                iParam.AddNamedValue("Sentence case", (int)CaseChange.SentenceCase);
                iParam.AddNamedValue("lowercase", (int)CaseChange.LowerCase);
                iParam.AddNamedValue("UPPERCASE", (int)CaseChange.UpperCase);
                iParam.AddNamedValue("Capitalize Each Word", (int)CaseChange.CapitalizeEachWord);
                iParam.AddNamedValue("tOGGLE cASE", (int)CaseChange.ToggleCase);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Text",
                "T",
                "Converted text",
                GH_ParamAccess.item
                );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = null;
            int changeCase = 0;

            if (!DA.GetData("Text", ref text))
                return;

            if (!DA.GetData("Case", ref changeCase))
                return;

            // A null text item produces an empty string rather than leaving the output unset.
            if (text == null)
            {
                DA.SetData(0, string.Empty);
                return;
            }

            string result;

            switch (changeCase)
            {
                case (int)CaseChange.SentenceCase:
                    result = ToSentenceCase(text);
                    break;
                case (int)CaseChange.LowerCase:
                    result = text.ToLowerInvariant();
                    break;
                case (int)CaseChange.UpperCase:
                    result = text.ToUpperInvariant();
                    break;
                case (int)CaseChange.CapitalizeEachWord:
                    result = ToCapitalizeEachWord(text);
                    break;
                case (int)CaseChange.ToggleCase:
                    result = ToToggleCase(text);
                    break;
                // Any other number, such as 7 or -1, passes the text through untouched.
                default:
                    result = text;
                    break;
            }

            DA.SetData(0, result);
        }

        /// <summary>
        /// Walks the text once, uppercasing the first letter and lowercasing every later letter
        /// until a period, exclamation mark or question mark turns capitalising back on.
        /// Non-letters are copied as they are. Example: "hello. WORLD?ok" becomes "Hello.
        /// World?Ok". Null or whitespace-only input is returned unchanged.
        /// </summary>
        private string ToSentenceCase(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            var sb = new System.Text.StringBuilder(input.Length);
            // Starts true so the first letter of the text is capitalised even when digits or
            // spaces come before it.
            bool capitalizeNextLetter = true;

            foreach (char c in input)
            {
                if (char.IsLetter(c))
                {
                    if (capitalizeNextLetter)
                    {
                        sb.Append(char.ToUpperInvariant(c));
                        capitalizeNextLetter = false;
                    }
                    else
                    {
                        sb.Append(char.ToLowerInvariant(c));
                    }
                }
                else
                {
                    sb.Append(c);
                    if (c == '.' || c == '!' || c == '?')
                    {
                        capitalizeNextLetter = true;
                    }
                }
            }

            return sb.ToString();
        }

        private string ToCapitalizeEachWord(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // A fixed en-US TextInfo keeps the title casing the same whatever culture the host
            // runs in.
            var ti = new CultureInfo("en-US", false).TextInfo;
            // Lowercasing first is needed because TextInfo.ToTitleCase leaves words that are
            // entirely uppercase as they are; with it, "NASA rocket" becomes "Nasa Rocket".
            string lower = input.ToLowerInvariant();

            return ti.ToTitleCase(lower);
        }

        /// <summary>
        /// Swaps each uppercase letter to lowercase and each lowercase letter to uppercase, and
        /// leaves characters with no case, such as digits and punctuation, as they are. Example:
        /// "Hello 2U" becomes "hELLO 2u".
        /// </summary>
        private string ToToggleCase(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var chars = input.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];
                if (char.IsUpper(c))
                    chars[i] = char.ToLowerInvariant(c);
                else if (char.IsLower(c))
                    chars[i] = char.ToUpperInvariant(c);
                else
                    chars[i] = c;
            }

            return new string(chars);
        }

        protected override Bitmap Icon => Properties.Resources.Comma_Data_ChangeCase;
        public override Guid ComponentGuid => new Guid("AD7CDB49-CF74-4FCB-B9EC-EEFEF409190F");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }

    /// <summary>
    /// The numeric values 0 to 4 serve both as the switch cases and as the named values on the Case
    /// input, so reordering members changes what each integer selects.
    /// </summary>
    public enum CaseChange
    {
        SentenceCase,
        LowerCase,
        UpperCase,
        CapitalizeEachWord,
        ToggleCase
    }
}
