/*
 * Marker attribute with no data or behavior, allowed once on a property, field or parameter.
 */
using System;

namespace CallaRa.Import.Entity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,AllowMultiple=false)]
   public class IdentityAttribute:Attribute
    {
        public IdentityAttribute()
        {
        }
    }
}
