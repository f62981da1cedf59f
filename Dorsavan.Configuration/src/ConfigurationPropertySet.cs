/*
 * A serializable bundle of exported properties with a description, a timestamp and an optional
 * regex that selects settings to clear. The regex is held as its pattern and options and rebuilt
 * on each read.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Dorsavan.Configuration
{
    [Serializable]
    [KnownType(typeof(RegexOptions))]
    public class ConfigurationPropertySet
    {
        public ConfigurationProperty[] PropertyArray { get; set; }
        public string Description { get; set; }
        public DateTime DateTime { get; set; }
        public Regex ClearRegex
        {
            // Each read builds a new Regex with the stored options. Setting null stores no pattern
            // and RegexOptions.None, so it reads back as null.
            get { return _clearRegex == null ? null : new Regex(_clearRegex, _clearRegexOptions); }
            set
            {
                _clearRegex = value == null ? null : value.ToString();
                _clearRegexOptions = value == null ? RegexOptions.None : value.Options;
            }
        }

        // The regex is kept as its pattern and options: WCF under Mono cannot serialize a Regex.
        private string _clearRegex;
        private RegexOptions _clearRegexOptions;
    }
}
