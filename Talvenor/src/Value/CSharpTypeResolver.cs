/*
 * Creates a value object from a .NET value by asking NodeTypeMap for the matching value class and
 * calling its (value, hasValue) constructor by reflection. The overloads differ in whether the
 * compile-time type, the runtime type or a given type picks the class.
 */
using System;

namespace Talvenor.Value
{
    public static class CSharpTypeResolver
    {
        public static ITalvenorValue CreateValue<TValueType>(TValueType initialValue)
        {
            var type = NodeTypeConverter<TValueType>.TalvenorObjectType;
            if (initialValue == null)
            {
                // A null reference or an empty Nullable yields an empty value of the mapped class.
                return (ITalvenorValue) Activator.CreateInstance(type, null, false);
            }

            // For example, CreateValue(5) builds a TalvenorInt holding 5 with hasValue true.
            return (ITalvenorValue) Activator.CreateInstance(type, initialValue, true);
        }

        public static ITalvenorValue CreateValue(object initialValue)
        {
            if (initialValue == null)
            {
                // Null is refused because there is no runtime type to look up.
                throw new ArgumentNullException(nameof(initialValue));
            }
            
            var frameworkType = initialValue.GetType();

            return (ITalvenorValue) Activator.CreateInstance(NodeTypeMap.GetTalvenorObjectTypeFromFrameworkType(frameworkType), initialValue, true);
        }

        public static ITalvenorValue CreateValue(Type frameworkType, object initialValue)
        {
            // hasValue is true exactly when the value is not null.
            return (ITalvenorValue)Activator.CreateInstance(NodeTypeMap.GetTalvenorObjectTypeFromFrameworkType(frameworkType), initialValue, initialValue != null);
        }
    }
}
