/*
 * Lets the data contract serializers read and write immutable lists: an ImmutableList<T> stands
 * in the file as a plain List<T> and is turned back into an immutable list when read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.Serialization;

namespace EResultsLite.Common.Utilities
{
    public class ImmutableSurrogateSerializer : ISerializationSurrogateProvider
    {
        public Type GetSurrogateType(Type type)
        {
            return IsImmutableList(type) ? typeof(List<>).MakeGenericType(type.GetGenericArguments()) : type;
        }

        public object GetObjectToSerialize(object obj, Type targetType)
        {
            return obj != null && IsImmutableList(obj.GetType())
                ? Activator.CreateInstance(typeof(List<>).MakeGenericType(obj.GetType().GetGenericArguments()), obj)
                : obj;
        }

        public object GetDeserializedObject(object obj, Type targetType)
        {
            if (obj == null || !IsImmutableList(targetType))
            {
                return obj;
            }
            var createRange = typeof(ImmutableList).GetMethod(nameof(ImmutableList.CreateRange))
                .MakeGenericMethod(targetType.GetGenericArguments());
            return createRange.Invoke(null, new[] { obj });
        }

        private static bool IsImmutableList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ImmutableList<>);
        }
    }
}
