/*
 * Validation attribute that restricts a value to the strings given at construction, compared
 * case-insensitively; null or blank values pass. In single-value mode the whole string must equal
 * one entry. Otherwise the string is split on '^' and every part must match, e.g. with entries A
 * and B, 'a^b' passes and 'a^c' fails. An empty part, as in 'a^', must itself be an entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CallaRa.Import.Entity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidAttribute : ValidationAttribute
    {
        protected IList<string> ValidValue { get; private set; }
        protected bool IsSingleValue { get; private set; }
        public ValidAttribute(string[] validArray, bool singleValue=true)
            : base("字段[{0}]=[{{0}}]不是有效值")
        {
            ValidValue = new List<string>();
            IsSingleValue = singleValue;
            foreach (var item in validArray)
            {
                ValidValue.Add(item);
            }
            
        }
        public override bool IsValid(object value)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return true;
            }
            if (IsSingleValue)
            {
                return ValidValue.ToList().Find(c => c.Equals(value.ToString(), StringComparison.OrdinalIgnoreCase)) != null;
            }
            var varr = value.ToString().Split('^');
            foreach (var item in varr)
            {
                if(ValidValue.ToList().Find(c => c.Equals(item, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
