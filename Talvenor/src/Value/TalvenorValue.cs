/*
 * Generic base for simple values, where TValue is the wrapped .NET type and TNodeSubtype is the
 * concrete subclass. Each construction uses TNodeSubtype to look up the TalvenorType in
 * NodeTypeMap. Instances are immutable; an empty one keeps a payload but its Value getter throws.
 * IsEqualTo requires matching types, treats two empties as equal, and otherwise compares payloads
 * with the default comparer; the Equals overloads route through it.
 */
using System;
using System.Collections.Generic;
using Talvenor.Serialization;

namespace Talvenor.Value
{
    public class TalvenorValue<TValue, TNodeSubtype> : ITalvenorValue
    {
        private readonly TValue _value;

        protected TalvenorValue(TValue value, bool hasValue = true)
        {
            // Only a value that claims to be set must be non-null; empty values may carry null.
            if (hasValue && value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _value = value;
            HasValue = hasValue;
            Type = NodeTypeProvider<TNodeSubtype>.TalvenorType;
        }

        public TValue Value
        {
            get
            {
                if (!HasValue)
                {
                    // Throws a plain Exception, so check HasValue before reading.
                    throw new Exception("No value");
                }

                return _value;
            }
        }

        public TalvenorType Type { get; }

        public bool HasValue { get; private set; }

        public virtual bool IsEqualTo(ITalvenorValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }


            if (value.Type != Type)
            {
                return false;
            }


            if (!HasValue && !value.HasValue)
            {
                return true;
            }

            if (!HasValue || !value.HasValue)
            {
                return false;
            }

            // Reached with a matching type and both values set; a different class reporting the
            // same type would throw InvalidCastException here.
            var talvenorValue = (TalvenorValue<TValue, TNodeSubtype>) value;
            var valueOfOther = talvenorValue.Value;
            return EqualityComparer<TValue>.Default.Equals(Value, valueOfOther);
        }

        public override string ToString()
        {
            if (!HasValue)
            {
                return "null";
            }

            return Value.ToString();
        }

        public bool Equals(ITalvenorValue other)
        {
            return IsEqualTo(other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An object that is not a value becomes null here and makes IsEqualTo throw
            // ArgumentNullException.
            return IsEqualTo(obj as ITalvenorValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Wraps on overflow; a null payload hashes as 0.
                var hashCode = EqualityComparer<TValue>.Default.GetHashCode(_value);
                hashCode = (hashCode * 397) ^ (int) Type;
                hashCode = (hashCode * 397) ^ HasValue.GetHashCode();
                return hashCode;
            }
        }
    }
}
