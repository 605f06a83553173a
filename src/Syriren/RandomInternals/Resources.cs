/*
 * Holds fixed English messages for argument checks as string constants.
 */
namespace Syriren.RandomInternals
{
    /// <summary>
    /// These are const, so their values are copied into the calling code at compile time. Changing
    /// a message takes effect only after that code is rebuilt.
    /// </summary>
    public class Resources
    {
        // Argument_* Resources
        public const string ArgumentCannotBeBetweenOneAndNegativeOne = "Value cannot be in the range -1 < x < 1.";
        public const string ArgumentLessThanOne = "Value must be greater than or equal to one.";
        public const string ArgumentMustBePositive = "Value must be positive.";
        public const string ArgumentMinValueGreaterThanMaxValue = "In the specified range, the minimum is greater than maximum.";
        public const string ArgumentUpperBoundMustBeLargerThanOrEqualToLowerBound = "The upper bound must be at least as large as the lower bound.";
    }
}
