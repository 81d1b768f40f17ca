/*
 * Validation attribute whose single bound covers two cases: a value implementing IList fails when
 * it has more elements than UpperBound, and any other non-null value fails when its string form
 * exceeds UpperBound bytes in Encoding.Default. Null passes. The error template keeps {0} for the
 * member name and embeds the bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace CallaRa.Import.Entity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class MaxLengthAttribute : ValidationAttribute
    {
        protected int UpperBound { get; private set; }
        public MaxLengthAttribute(int upperBound)
            : base(string.Format("{{0}}字段超过最大允许长度或数量{0}", upperBound))
        {
            UpperBound = upperBound;
        }
        public override bool IsValid(object value)
        {
            if(value is IList)
            {
                var l = value as IList;
                if(l.Count> UpperBound)
                {
                    return false;
                }
            }
            else
            {
                if (value != null && Encoding.Default.GetBytes(value.ToString()).Length > UpperBound)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
