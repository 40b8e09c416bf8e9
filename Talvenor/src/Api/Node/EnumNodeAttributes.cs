/*
 * Node attributes that list the values a node may take, serialized at key 0 as one list.
 */
using System.Collections.Generic;
using Talvenor.Api.Helpers;
using Talvenor.Value;
using MessagePack;

namespace Talvenor.Api.Node
{
    [MessagePackObject]
    public class EnumNodeAttributes : INodeAttributes
    {
        public EnumNodeAttributes(IReadOnlyList<ITalvenorValue> allowedValues)
        {
            AllowedValues = allowedValues;
        }

        [Key(0)]
        public IReadOnlyList<ITalvenorValue> AllowedValues { get; }
    }
}
