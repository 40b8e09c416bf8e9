/*
 * Contract for typed values, giving each value's TalvenorType and whether a value is set.
 */
using Talvenor.Common;
using Talvenor.Node;
using MessagePack;
using System;
using System.Linq.Expressions;

namespace Talvenor.Value
{
    public interface ITalvenorValue : IEquatable<ITalvenorValue>
    {
        TalvenorType Type { get; }

        bool HasValue { get; }

        /// <summary>
        /// Comparison method declared alongside the Equals method inherited from IEquatable.
        /// </summary>
        bool IsEqualTo(ITalvenorValue value);
    }
}
