/*
 * Validation attribute that fails on null, on values whose string form is empty or whitespace, and
 * on lists with no elements. The error template 缺少{0} takes the member name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CallaRa.Import.Entity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class RequiredAttribute : ValidationAttribute
    {
        public RequiredAttribute()
            : base("缺少{0}")
        {
        }
        public override bool IsValid(object value)
        {
            if (value == null ||string.IsNullOrWhiteSpace(value.ToString()))
            {
                return false;
            }
            if (value is IList && (value as IList).Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
