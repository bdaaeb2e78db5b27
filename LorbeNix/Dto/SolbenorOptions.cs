/*
 * Stores boolean options keyed by an enum and maps each enum value to a text name. The enum
 * members end in an underscore, and GetOptionName returns the name without it.
 */
using System.Collections.Generic;

namespace LorbeNix.Dto
{
    public class SolbenorOptions
    {
        public enum OptionsType
        {
            SuppressStateScreens_,
            DisableDtran_,
            IsLinkedAccount_
        }

        /// <summary>
        /// The property is get-only, but the dictionary stays mutable, so callers can also change
        /// entries directly.
        /// </summary>
        public IDictionary<OptionsType, bool> Options { get; } = new Dictionary<OptionsType, bool>();

        public void SetOption(OptionsType option, bool value)
        {
            // Add throws on an existing key, so an existing key is overwritten instead. For
            // example, setting DisableDtran_ to true and then false leaves one entry, false.
            if (Options.ContainsKey(option))
            {
                Options[option] = value;
            }
            else
            {
                Options.Add(option, value);
            }
        }

        public string GetOptionName(OptionsType option)
        {
            // A value outside the three cases, such as a cast integer, returns this empty string.
            var optionStr = string.Empty;
            switch (option)
            {
                case OptionsType.SuppressStateScreens_:
                    optionStr = "SuppressStateScreens";
                    break;
                case OptionsType.DisableDtran_:
                    optionStr = "DisableDtran";
                    break;
                case OptionsType.IsLinkedAccount_:
                    optionStr = "IsLinkedAccount";
                    break;
            }
            return optionStr;
        }
    }
}
