/*
 * Bool value with three shared instances for empty, false and true; Create hands back a shared one
 * rather than allocating.
 */
using MessagePack;

namespace Talvenor.Value.SimpleTypes
{
    [MessagePackObject]
    public class TalvenorBool : TalvenorValue<bool, TalvenorBool>
    {
        /// <summary>
        /// Holds false as its payload but reports no value, so reading Value throws.
        /// </summary>
        public static TalvenorBool Null { get; } = new TalvenorBool(false, false);

        public static TalvenorBool False { get; } = new TalvenorBool(false, true);

        public static TalvenorBool True { get; } = new TalvenorBool(true, true);
        
        public static TalvenorBool Create(bool value)
        {
            if (value)
            {
                return True;
            }

            return False;
        }

        public TalvenorBool(bool value, bool hasValue = true)
            : base(value, hasValue)
        {
        }
    }
}
