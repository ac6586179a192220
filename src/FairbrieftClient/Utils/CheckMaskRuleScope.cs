/*
 * Check mask rule settings: whether an element is allowed, mandatory or forbidden, the unit of a
 * distance, and which pages a rule covers.
 */
namespace FairbrieftClient.Utils
{
    public enum CheckMaskRuleCore
    {
        Allowed,
        Mandatory,
        Forbidden
    }

    public enum CheckMaskRuleDistanceUnit
    {
        Millimeters,
        Centimeters,
        Inches,
        Feets,
        Points,
        Invalid
    }

    public enum CheckMaskRuleScope
    {
        All,
        Even,
        Odd,
        NoLast,
        NoFirst,
        First,
        Last,
        Custom
    }
}
