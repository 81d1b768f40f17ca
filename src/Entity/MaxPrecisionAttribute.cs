/*
 * Validation attribute that compares a value's string form, measured in Encoding.Default bytes
 * minus eight, with UpperBound; null passes. For example, with UpperBound 4 a 12-byte string
 * passes and a 13-byte string fails.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace CallaRa.Import.Entity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class MaxPrecisionAttribute : ValidationAttribute
    {
        protected int UpperBound { get; private set; }
        public MaxPrecisionAttribute(int upperBound)
            : base(string.Format("{{0}}字段超过最大精度{0}", upperBound))
        {
            UpperBound = upperBound;
        }
        public override bool IsValid(object value)
        {
            if (value != null && Encoding.Default.GetBytes(value.ToString()).Length-8 > UpperBound)
            {
                return false;
            }
            return true;
        }
    }
}
