/*
 * Node attributes that bound a value by minimum, maximum and step. Each of the three is written
 * and read through TalvenorValueFormatter because it is typed as the ITalvenorValue interface.
 */
using MessagePack;
using Talvenor.Api.Helpers;
using Talvenor.Value;

namespace Talvenor.Api.Node
{
    [MessagePackObject]
    public class RangeNodeAttributes : INodeAttributes
    {
        /// <summary>
        /// The constructor stores the three values as given and does not check that the minimum is
        /// at most the maximum.
        /// </summary>
        public RangeNodeAttributes(ITalvenorValue minimum, ITalvenorValue maximum, ITalvenorValue step)
        {
            Minimum = minimum;
            Maximum = maximum;
            Step = step;
        }

        [Key(0)]
        [MessagePackFormatter(typeof(TalvenorValueFormatter))]
        public ITalvenorValue Minimum { get; }

        [Key(1)]
        [MessagePackFormatter(typeof(TalvenorValueFormatter))]
        public ITalvenorValue Maximum { get; }

        [Key(2)]
        [MessagePackFormatter(typeof(TalvenorValueFormatter))]
        public ITalvenorValue Step { get; }
    }
}
