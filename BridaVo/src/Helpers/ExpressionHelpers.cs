/*
 * Sets a property on an object by reflection, where the property is named through a selector
 * lambda such as x => x.Name.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace BridaVo.Helpers
{
    public static class ExpressionHelpers
    {
        public static void SetPropertyValue<T, TValue>(this T target,
            Expression<Func<T, TValue>> memberLambda, TValue value)
        {
            // Only a plain member-access body is handled. A field, a method call or a body wrapped
            // in a conversion leaves the target unchanged without any error.
            var memberSelectorExpression = memberLambda.Body as MemberExpression;
            if (memberSelectorExpression != null)
            {
                var property = memberSelectorExpression.Member as PropertyInfo;
                if (property != null)
                {
                    property.SetValue(target, value, null);
                }
            }
        }
    }
}
