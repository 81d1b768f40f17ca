/*
 * Attribute that checks InputValue against the enum type given at construction. A null value
 * passes; otherwise Enum.IsDefined decides, so the value must be a member, a value of the
 * underlying type, or a member name. InputValue must be set before Validate.
 */
using System;

namespace CallaRa.Import.Entity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class DefinedAttribute:Attribute,IValidate
    {
        public string ErrorMessage { get; set; }
        public Type Type { get; set; }
        public object InputValue { get; set; }
        public DefinedAttribute(Type type,string message)
        {
            this.Type = type;
            this.ErrorMessage = message;
        }
        public bool Validate()
        {
            if(this.InputValue==null)
            {
                return true;
            }
            else
            {
                return Enum.IsDefined(this.Type, this.InputValue);
            }
        }
    }
}
