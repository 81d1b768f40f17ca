/*
 * Validation attribute that tests a value's string form against the pattern given at construction
 * using Regex.IsMatch, so a match anywhere in the text passes unless the pattern is anchored. Null
 * passes, which leaves presence to a required check. The description given at construction becomes
 * the error message as it stands.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace CallaRa.Import.Entity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class RegularAttribute : ValidationAttribute
    {
        /// <summary>  
        /// 正则  
        /// </summary>  
        protected string Regex { get; private set; }
        /// <summary>  
        /// 错误类型  
        /// </summary>  
        protected string Description { get; private set; }
        /// <summary>  
        /// 构造一个正则验证属性  
        /// </summary>  
        /// <param name="regex">正则表达式</param>  
        /// <param name="description">正则类型</param>  
        public RegularAttribute(string regex, string description)
            : base(string.Format("{0}", description))
        {
            Regex = regex;
            Description = description;
        }
        public override bool IsValid(object value)
        {
            if (value == null )
            {
                return true;
            }
            return System.Text.RegularExpressions.Regex.IsMatch(value.ToString(), Regex);   
        }
    }
}
