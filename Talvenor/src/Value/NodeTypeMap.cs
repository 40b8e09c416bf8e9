using System;
using System.Collections.Generic;
using System.Linq;
using Talvenor.Value.SimpleTypes;

namespace Talvenor.Value
{
    /// <summary>
    /// One row of the mapping between the value class, its TalvenorType and the .NET type it wraps.
    /// </summary>
    class TalvenorTypeMap
    {
        public TalvenorTypeMap(Type talvenorObjectType, TalvenorType talvenorValueType, Type frameworkType)
        {
            TalvenorObjectType = talvenorObjectType;
            TalvenorValueType = talvenorValueType;
            FrameworkType = frameworkType;
        }

        public Type TalvenorObjectType { get; }
        public TalvenorType TalvenorValueType { get; }
        public Type FrameworkType { get; }
    }

    /// <summary>
    /// Lookup table for the value types that the generic resolvers support. Color and Location are
    /// not listed, so reflection-based creation fails for them.
    /// </summary>
    static class NodeTypeMap
    {
        static List<TalvenorTypeMap> TypeMap;

        private static void AddType(Type talvenorObjectType, TalvenorType talvenorValueType, Type frameworkType)
        {
            TypeMap.Add(new TalvenorTypeMap(talvenorObjectType, talvenorValueType, frameworkType));
        }

        /// <summary>
        /// Adding a TalvenorValue subclass needs a row here. Otherwise its constructor throws from
        /// NodeTypeProvider.
        /// </summary>
        static NodeTypeMap()
        {
            TypeMap = new List<TalvenorTypeMap>();
            AddType(typeof(TalvenorBool), TalvenorType.Bool, typeof(bool));
            AddType(typeof(TalvenorString), TalvenorType.String, typeof(string));
            AddType(typeof(TalvenorInt), TalvenorType.Int, typeof(int));
            AddType(typeof(TalvenorFloat), TalvenorType.Float, typeof(float));
            AddType(typeof(TalvenorDateTime), TalvenorType.DateTime, typeof(DateTime));
            AddType(typeof(TalvenorTimeSpan), TalvenorType.TimeSpan, typeof(TimeSpan));
        }

        /// <summary>
        /// The parameter is a value class such as TalvenorInt, not a framework type; a linear
        /// search suffices for this short list.
        /// </summary>
        public static TalvenorType GetTalvenorTypeFromTalvenorObjectType(Type talvenorObjectType)
        {

            var mapping = TypeMap.FirstOrDefault(i => i.TalvenorObjectType == talvenorObjectType );
            if (mapping == null)
            {
                throw new Exception($"Failed to resolve type for {talvenorObjectType}");
            }

            return mapping.TalvenorValueType;
        }

        public static Type GetTalvenorObjectTypeFromFrameworkType(Type frameworkType)
        {
            Type typeToCheck;
            // Nullable<T> is unwrapped so that int? maps to TalvenorInt just as int does.
            if (frameworkType.IsGenericType && frameworkType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                typeToCheck = Nullable.GetUnderlyingType(frameworkType);
            }
            else
            {
                typeToCheck = frameworkType;
            }

            var mapping = TypeMap.FirstOrDefault(i => i.FrameworkType == typeToCheck);
            if (mapping == null)
            {
                throw new Exception($"Failed to resolve type for {frameworkType}");
            }

            return mapping.TalvenorObjectType;
        }
    }

    /// <summary>
    /// Resolves on every access with no caching, so each value construction scans the table.
    /// </summary>
    static class NodeTypeProvider<TTalvenorValueType>
    {
        public static TalvenorType TalvenorType => NodeTypeMap.GetTalvenorTypeFromTalvenorObjectType(typeof(TTalvenorValueType));
    }

    static class NodeTypeConverter<TFrameworkType>
    {
        public static Type TalvenorObjectType => NodeTypeMap.GetTalvenorObjectTypeFromFrameworkType(typeof(TFrameworkType));
    }
}
