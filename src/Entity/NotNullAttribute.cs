/*
 * Holds an error message and checks that InputValue, which the caller sets before calling
 * Validate, is not null; no AttributeUsage restricts where it is placed.
 */
using System;

namespace CallaRa.Import.Entity
{
    public class NotNullAttribute :Attribute,IValidate
    {
        public string ErrorMessage { get; set; }
        public object InputValue { get; set; }
        public NotNullAttribute(string message)
        {
            this.ErrorMessage = message;
        }
        public bool Validate()
        {
            return this.InputValue != null;
        }
    }
}
