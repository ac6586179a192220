using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;

namespace FairbrieftClient.Utils
{
    /// <summary>
    /// Immutable class storing a CheckMask rule 
    ///     - scope     (list of pages to which the rule applies)
    ///     - coretype  (rule can disable or enable certain zones of checkmask)
    ///     - rect      (rectangle defining the zone)
    /// </summary>
    public class CheckMaskRule
    {
        /// <summary>
        /// Pages to which belongs the rule
        /// </summary>
        public CheckMaskRuleScope Scope { get; }
        /// <summary>
        /// Core is what the rule actually do, basically enabling / disabling checkmask to
        /// certain parts of document
        /// </summary>
        public CheckMaskRuleCore Core { get; }
        /// <summary>
        /// Rect defines the rectangle to which CheckMask rules apply, 
        /// it can be then transformed to other units
        /// </summary>
        public Rectangle Rect { get; }
        /// <summary>
        /// Specifies in which distance unit a given rule is stored (user can have alternate representations too)
        /// </summary>
        public CheckMaskRuleDistanceUnit Unit { get; }
        /// <summary>
        /// Used for referencing the rule when merging and overlapping rules
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// In case scope is custom pages, this property specifies them in a list
        /// </summary>
        public List<int> Pages { get; }

        public CheckMaskRule(CheckMaskRuleScope Scope, List<int> Pages, CheckMaskRuleCore Core, Rectangle Rect, CheckMaskRuleDistanceUnit Unit, string Name)
        {
            this.Scope = Scope;
            this.Pages = Pages;
            this.Core = Core;
            this.Rect = Rect;
            this.Unit = Unit;
            this.Name = Name;
        }

        /// <summary>
        /// Parsing of Document Scope configured in FORMEDIT 
        /// </summary>
        public static CheckMaskRule Parse(string Text)
        {
            // Expected input is "{{Scope;Core;Left;Top;Right;Bottom;Name}};", for example
            // "{{1,3-5;Allowed;10mm;20mm;100mm;200mm;Header}};". All braces are removed wherever
            // they appear, so a brace cannot be part of a value.
            try
            {
                // Let's fetch all parameters
                var parameters = Text.Replace("{", "").Replace("}", "").Split(';');

                // The trailing ";" left by CheckMaskRuleSet.Parse produces an empty eighth item.
                // Any items after the seventh are ignored.
                if (parameters.Length < 7)
                    throw new CheckMaskRuleException("Wrong number of parameters in rule");

                var scopeandpages = ParseScope(parameters[0]);
                var CoreType = ParseCore(parameters[1]);
                var area = ParseArea(parameters[2], parameters[3], parameters[4], parameters[5]);

                return new CheckMaskRule(scopeandpages.Item1, scopeandpages.Item2, CoreType, area.Item1, area.Item2, parameters[6]);
            }
            catch (CheckMaskRuleException ex)
            {
                // Only CheckMaskRuleException is wrapped here. Other exceptions, such as a null
                // Text, propagate unchanged.
                throw new Exception($"Error while parsing CheckMaskRule '{Text}'", ex);
            }
        }

        /// <summary>
        /// Each value is an integer followed by a two-letter unit, for example "10mm". All four
        /// values must use the same unit, compared without regard to case.
        /// </summary>
        private static Tuple<Rectangle, CheckMaskRuleDistanceUnit> ParseArea(string Left, string Top, string Right, string Bottom)
        {
            // Three characters is the minimum because the value needs at least one digit plus the
            // two-character unit.
            if (Left.Length < 3)
                throw new CheckMaskRuleException($"Wrong value for Left: {Left}");
            if (Top.Length < 3)
                throw new CheckMaskRuleException($"Wrong value for Top: {Top}");
            if (Right.Length < 3)
                throw new CheckMaskRuleException($"Wrong value for Right: {Right}");
            if (Bottom.Length < 3)
                throw new CheckMaskRuleException($"Wrong value for Bottom: {Bottom}");

            // Units
            var leftU = Left.Substring(Left.Length - 2, 2).ToLower();
            var topU = Top.Substring(Top.Length - 2, 2).ToLower();
            var rightU = Right.Substring(Right.Length - 2, 2).ToLower();
            var bottomU = Bottom.Substring(Bottom.Length - 2, 2).ToLower();

            // Let's first check that all units are the same
            if (leftU != topU || leftU != rightU || leftU != bottomU)
                throw new CheckMaskRuleException($"Area has inconsistent usage of distance unit");

            // "pt" is not accepted here, so Points can only be a target unit in GetRect and never
            // a stored one.
            CheckMaskRuleDistanceUnit unit =
                (leftU == "mm") ? CheckMaskRuleDistanceUnit.Millimeters :
                (leftU == "cm") ? CheckMaskRuleDistanceUnit.Centimeters :
                (leftU == "in") ? CheckMaskRuleDistanceUnit.Inches :
                (leftU == "ft") ? CheckMaskRuleDistanceUnit.Feets :
                CheckMaskRuleDistanceUnit.Invalid;

            if (unit == CheckMaskRuleDistanceUnit.Invalid)
                throw new CheckMaskRuleException($"Unknown unit of distance: {leftU}");

            // Let's then fetch the distances
            var leftS = Left.Substring(0, Left.Length - 2).ToLower();
            var topS = Top.Substring(0, Top.Length - 2).ToLower();
            var rightS = Right.Substring(0, Right.Length - 2).ToLower();
            var bottomS = Bottom.Substring(0, Bottom.Length - 2).ToLower();

            // Int32.TryParse accepts surrounding whitespace and a sign, so "10 mm" and "-5mm"
            // parse. The values are not range-checked.
            Int32 dLeft, dTop, dRight, dBottom;
            if (Int32.TryParse(leftS, out dLeft)
                && Int32.TryParse(topS, out dTop)
                && Int32.TryParse(rightS, out dRight)
                && Int32.TryParse(bottomS, out dBottom))
            {
                // FromLTRB sets Width to Right - Left, so a Right smaller than Left gives a
                // negative width without any error.
                return Tuple.Create(
                    Rectangle.FromLTRB(dLeft, dTop, dRight, dBottom),
                    unit
                    );
            }
            else
            {
                throw new CheckMaskRuleException($"Cannot parse area");
            }
        }

        /// <summary>
        /// A case-insensitive enum name selects that scope and leaves pages empty. Anything else is
        /// read as a page list with scope Custom.
        /// </summary>
        private static Tuple<CheckMaskRuleScope, List<int>> ParseScope(string Text)
        {
            var scope = CheckMaskRuleScope.Custom;
            var pages = new List<int>();

            CheckMaskRuleScope scopeEnum;

            if (Enum.TryParse<CheckMaskRuleScope>(Text, true, out scopeEnum))
            {
                // To know existent pages, we should have two items,
                // 1 the document itself, 2 the form document itself
                scope = scopeEnum;
            }
            else
            {
                // Custom pages
                var PagesStr = Text.Split(',');
                // Each comma-separated item is a single page or an inclusive range. An empty item,
                // such as one from a trailing comma, throws.
                foreach (var page in PagesStr)
                {
                    if (page.Contains("-"))
                    {
                        var PageRange = page.Split('-');
                        Int32 Pfrom;
                        Int32 PTo;
                        if (PageRange.Length == 2 && Int32.TryParse(PageRange[0], out Pfrom) && int.TryParse(PageRange[1], out PTo))
                        {
                            // A reversed range like "5-3" adds no pages and raises no error. Pages
                            // repeated across items are kept twice.
                            for (int i = Pfrom; i <= PTo; i++)
                                pages.Add(i);
                        }
                        else
                        {
                            throw new CheckMaskRuleException($"Cannot parse page '{page}' of '{Text}'");
                        }
                    }
                    else
                    {
                        Int32 iPage;
                        if (Int32.TryParse(page, out iPage))
                        {
                            pages.Add(iPage);
                        }
                        else
                        {
                            throw new CheckMaskRuleException($"Cannot parse page '{page}' of '{Text}'");
                        }
                    }
                }
            }

            return Tuple.Create(scope, pages);
        }

        private static CheckMaskRuleCore ParseCore(string Text)
        {
            // This default is never returned, because parsing either overwrites it or throws.
            CheckMaskRuleCore core = CheckMaskRuleCore.Allowed;

            CheckMaskRuleCore parsedEnum;
            if (Enum.TryParse<CheckMaskRuleCore>(Text, true, out parsedEnum))
            {
                core = parsedEnum;
            }
            else
            {
                throw new CheckMaskRuleException($"Cannot parse rule core '{Text}'");
            }
            return core;
        }

        /// <summary>
        /// AddedMargin is applied in the rule's stored unit before conversion. Every conversion
        /// passes through whole millimeters and truncates toward zero at each step. For example,
        /// 10,20,100,200 mm with margin 5 becomes 5,15,105,205.
        /// </summary>
        public Rectangle GetRect(CheckMaskRuleDistanceUnit DesiredUnit, int AddedMargin = 0)
        {
            // We first get a copy of the rectangle
            var ret = Rect;

            // If margin is different than zero, we need to update the rectangle, in this unit
            // Will inflate to each directioon this number of mm
            ret.Inflate(AddedMargin, AddedMargin);

            // We avoid the case it's in the same unit
            if (Unit == DesiredUnit)
                return ret;

            // Then we convert this rectangle to millimeters first
            Rectangle rectMM = ret;
            // Millimeters has no case here, so rectMM stays equal to ret.
            switch (Unit)
            {
                case CheckMaskRuleDistanceUnit.Centimeters:
                    rectMM = Rectangle.FromLTRB(
                        ret.Left * 10,
                        ret.Top * 10,
                        ret.Right * 10,
                        ret.Bottom * 10
                        ); break;
                case CheckMaskRuleDistanceUnit.Inches:
                    // For example, 3 in becomes 76.2, which truncates to 76 mm.
                    rectMM = Rectangle.FromLTRB(
                        (int)(ret.Left * 25.4),
                        (int)(ret.Top * 25.4),
                        (int)(ret.Right * 25.4),
                        (int)(ret.Bottom * 25.4)
                        ); break;
                case CheckMaskRuleDistanceUnit.Feets:
                    rectMM = Rectangle.FromLTRB(
                        (int)(ret.Left * 304.8),
                        (int)(ret.Top * 304.8),
                        (int)(ret.Right * 304.8),
                        (int)(ret.Bottom * 304.8)
                        ); break;
                case CheckMaskRuleDistanceUnit.Points:
                    // Points never comes out of Parse, so this case is reached only for rules
                    // built through the constructor.
                    rectMM = Rectangle.FromLTRB(
                        (int)(ret.Left * 0.352778),
                        (int)(ret.Top * 0.352778),
                        (int)(ret.Right * 0.352778),
                        (int)(ret.Bottom * 0.352778)
                        ); break;
            }

            // Then we convert from millimeter to targetted unit
            switch (DesiredUnit)
            {
                case CheckMaskRuleDistanceUnit.Millimeters:
                    return rectMM;
                case CheckMaskRuleDistanceUnit.Centimeters:
                    // Integer division truncates, so 76 mm becomes 7 cm.
                    return Rectangle.FromLTRB(
                        rectMM.Left / 10,
                        rectMM.Top / 10,
                        rectMM.Right / 10,
                        rectMM.Bottom / 10);
                case CheckMaskRuleDistanceUnit.Inches:
                    // For example, 300 mm / 25.4 = 11.81, which truncates to 11 in.
                    return Rectangle.FromLTRB(
                        (int)(rectMM.Left / 25.4),
                        (int)(rectMM.Top / 25.4),
                        (int)(rectMM.Right / 25.4),
                        (int)(rectMM.Bottom / 25.4)
                        );
                case CheckMaskRuleDistanceUnit.Feets:
                    return Rectangle.FromLTRB(
                        (int)(rectMM.Left / 304.8),
                        (int)(rectMM.Top / 304.8),
                        (int)(rectMM.Right / 304.8),
                        (int)(rectMM.Bottom / 304.8)
                        );
                case CheckMaskRuleDistanceUnit.Points:
                    // For example, 10 mm * 2.83465 = 28.3, which truncates to 28 pt.
                    return Rectangle.FromLTRB(
                        (int)(rectMM.Left * 2.83465),
                        (int)(rectMM.Top * 2.83465),
                        (int)(rectMM.Right * 2.83465),
                        (int)(rectMM.Bottom * 2.83465)
                        );
                default:
                    return Rect;
            }
        }

        /// <summary>
        /// The output is X, Y, Width, Height rather than the four edges, and no margin is added.
        /// </summary>
        public string GetRectStr(CheckMaskRuleDistanceUnit Unit)
        {
            var rect = GetRect(Unit);
            return $"[{rect.X}, {rect.Y}, {rect.Width}, {rect.Height}]";
        }

        /// <summary>
        /// Same order as GetRectStr: X, Y, Width, Height.
        /// </summary>
        public JSONArray GetRectJSONArray(CheckMaskRuleDistanceUnit Unit)
        {
            var rect = GetRect(Unit);
            JSONArray res = new JSONArray();
            res.Add(rect.X);
            res.Add(rect.Y);
            res.Add(rect.Width);
            res.Add(rect.Height);
            return res;
        }
    }

    /// <summary>
    /// A CheckMaskRuleSet is simply a bunch of CheckMaskRule regrouped in a dictionnary with their Name as key, 
    /// as a rule's name is supposed to be unique
    /// </summary>
    public class CheckMaskRuleSet
    {
        /// <summary>
        /// Number of rules stored in set
        /// </summary>
        public int Count
        {
            get
            {
                return Rules.Count;
            }
        }

        /// <summary>
        /// Keys are rule names, compared case-sensitively by the default comparer.
        /// </summary>
        private Dictionary<string, CheckMaskRule> Rules = new Dictionary<string, CheckMaskRule>();

        public CheckMaskRuleSet()
        {

        }

        public static CheckMaskRuleSet Parse(string Text)
        {
            try
            {
                var ret = new CheckMaskRuleSet();

                // Only "{{...}};" blocks on a single line are picked up, since "." does not match
                // a newline. Text between blocks, or a block without its ";", is ignored.
                foreach (Match match in Regex.Matches(Text, @"{{.*?}};"))
                {
                    var rule = CheckMaskRule.Parse(match.ToString());
                    // A duplicate Name makes Dictionary.Add throw, which fails the whole set.
                    ret.Rules.Add(rule.Name, rule);
                }

                return ret;
            }
            catch (Exception ex)
            {
                // Errors from CheckMaskRule.Parse end up wrapped twice: once per rule and once for
                // the set.
                throw new Exception($"Error while parsing CheckMaskRule '{Text}'", ex);
            }
        }

        public bool Has(string Key)
        {
            return Rules.ContainsKey(Key);
        }

        /// <summary>
        /// Returns null for an unknown key. A null Key throws from the dictionary.
        /// </summary>
        public CheckMaskRule Get(string Key)
        {
            CheckMaskRule ret;
            if (Rules.TryGetValue(Key, out ret))
                return ret;
            else
                return null;
        }

        /// <summary>
        /// Will return the first of the rules found in the list of Keys given as parameter (first key found, or the most precise one if ordered in such way)
        /// </summary>
        /// <param name="Keys"></param>
        /// <returns></returns>
        public CheckMaskRule Get(params string[] Keys)
        {
            // Keys are tried in the given order, so callers list the most specific name first. No
            // keys or no hits returns null.
            foreach (var key in Keys)
            {
                CheckMaskRule ret;
                if (Rules.TryGetValue(key, out ret))
                    return ret;
            }

            return null;
        }
    }
}
