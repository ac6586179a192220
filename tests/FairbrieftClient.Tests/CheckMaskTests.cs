/*
 * Tests turn check-mask text into rules and rectangles, and turn the PDF module's violation report
 * into a JSON shape list plus two sets of rule names. A rule reads
 * {{pages;core;left;top;right;bottom;name}}; with a named scope or page list, a core word such as
 * Mandatory, Forbidden or Allowed, and four distances in one unit. CheckMaskRule.Parse reads one
 * rule, CheckMaskRuleSet.Parse and Settings.CheckMaskRules read several, and GetRect converts a
 * parsed rectangle to another unit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvavex.Wrappers;
using FairbrieftClient.UI;
using FairbrieftClient.Utils;
using SimpleJSON;
using Xunit;

namespace FairbrieftClient.Tests
{
    public class CheckMaskTests
    {
        // The job: the mask of the settings becomes rules, the address rule is looked up by its
        // names and its rectangle taken in mm with the 5 mm margin, as JobData.CheckAddresses does.
        [Fact]
        public void SettingsCheckMaskGivesAddressRectangleWithMargin()
        {
            var Settings = new Settings { CheckMask = "{{1;Mandatory;20mm;40mm;105mm;85mm;Recipient}};{{All;Forbidden;0cm;0cm;2cm;2cm;Border}};" };

            var Rules = Settings.CheckMaskRules;
            // The mask has no rule named Adressfeld, yet Get returns the Recipient rule, so a
            // match on any one of the names given is enough here.
            var Rule = Rules.Get("Adressfeld", "Recipient");

            Assert.Equal(2, Rules.Count);
            Assert.Equal(CheckMaskRuleCore.Mandatory, Rule.Core);
            // Each side moves 5 mm outward: left 20 becomes 15, top 40 becomes 35, right 105
            // becomes 110, bottom 85 becomes 90.
            Assert.Equal(Rectangle.FromLTRB(15, 35, 110, 90), Rule.GetRect(CheckMaskRuleDistanceUnit.Millimeters, 5));
        }

        [Theory]
        [InlineData("10mm;20mm;30mm;40mm", CheckMaskRuleDistanceUnit.Millimeters)]
        [InlineData("10CM;20cm;30Cm;40cm", CheckMaskRuleDistanceUnit.Centimeters)]
        [InlineData("10in;20in;30in;40in", CheckMaskRuleDistanceUnit.Inches)]
        [InlineData("10ft;20ft;30ft;40ft", CheckMaskRuleDistanceUnit.Feets)]
        public void ParseReadsEachUnit(string Area, CheckMaskRuleDistanceUnit Unit)
        {
            // In an interpolated string {{ gives one brace, so the first row parses
            // {{All;Allowed;10mm;20mm;30mm;40mm;Zone}};, and the mixed-case CM row shows that
            // units match in any letter case.
            var Rule = CheckMaskRule.Parse($"{{{{All;Allowed;{Area};Zone}}}};");

            Assert.Equal(Unit, Rule.Unit);
            Assert.Equal(Rectangle.FromLTRB(10, 20, 30, 40), Rule.Rect);
        }

        [Fact]
        public void ParseReadsNamedScopeOrPageList()
        {
            // Scope and core words match in any letter case; a named scope leaves Pages empty,
            // while 1,3-5 gives scope Custom with the range expanded to 3, 4, 5.
            var Named = CheckMaskRule.Parse("{{odd;forbidden;1mm;1mm;2mm;2mm;A}};");
            var Custom = CheckMaskRule.Parse("{{1,3-5;Allowed;1mm;1mm;2mm;2mm;B}};");

            Assert.Equal(CheckMaskRuleScope.Odd, Named.Scope);
            Assert.Empty(Named.Pages);
            Assert.Equal(CheckMaskRuleCore.Forbidden, Named.Core);
            Assert.Equal(CheckMaskRuleScope.Custom, Custom.Scope);
            Assert.Equal(new List<int> { 1, 3, 4, 5 }, Custom.Pages);
        }

        // Each row fails in a different check; every one comes out as the rule's wrapper around a
        // CheckMaskRuleException.
        [Theory]
        [InlineData("{{All;Allowed;1mm;1mm;2mm;2mm}}")]         // too few parameters
        [InlineData("{{1,x;Allowed;1mm;1mm;2mm;2mm;A}};")]      // bad page
        [InlineData("{{1-x;Allowed;1mm;1mm;2mm;2mm;A}};")]      // bad page range
        [InlineData("{{All;Maybe;1mm;1mm;2mm;2mm;A}};")]        // bad core
        [InlineData("{{All;Allowed;mm;1mm;2mm;2mm;A}};")]       // value without a number
        [InlineData("{{All;Allowed;1xmm;1mm;2mm;2mm;A}};")]     // number that does not parse
        [InlineData("{{All;Allowed;1pt;1pt;2pt;2pt;A}};")]      // unknown unit
        [InlineData("{{All;Allowed;1mm;1cm;2mm;2mm;A}};")]      // mixed units
        public void ParseRejectsMalformedRule(string Text)
        {
            // Whatever check fails, the thrown exception carries the whole rule text in its
            // message and the CheckMaskRuleException as its inner exception.
            var Error = Assert.ThrowsAny<Exception>(() => CheckMaskRule.Parse(Text));

            Assert.IsType<CheckMaskRuleException>(Error.InnerException);
            Assert.Contains(Text, Error.Message);
        }

        [Fact]
        public void RuleSetWrapsRuleErrorsAndRejectsDuplicateNames()
        {
            // An error in one rule of a set is wrapped by the rule and again by the set, so the
            // CheckMaskRuleException sits two levels down; the repeated name A gives an
            // ArgumentException one level down.
            var BadRule = Assert.ThrowsAny<Exception>(() => CheckMaskRuleSet.Parse("{{All;Allowed;1mm;1mm;2mm;2mm;A}};{{All;Maybe;1mm;1mm;2mm;2mm;B}};"));
            var Duplicate = Assert.ThrowsAny<Exception>(() => CheckMaskRuleSet.Parse("{{All;Allowed;1mm;1mm;2mm;2mm;A}};{{1;Forbidden;1mm;1mm;2mm;2mm;A}};"));

            Assert.IsType<CheckMaskRuleException>(BadRule.InnerException.InnerException);
            Assert.IsType<ArgumentException>(Duplicate.InnerException);
        }

        [Fact]
        public void GetRectAppliesMarginInStoredUnitThenConverts()
        {
            var Centimeters = CheckMaskRule.Parse("{{All;Allowed;2cm;3cm;4cm;5cm;A}};");
            var Inches = CheckMaskRule.Parse("{{All;Allowed;1in;1in;2in;2in;B}};");
            var Millimeters = CheckMaskRule.Parse("{{All;Allowed;20mm;20mm;100mm;100mm;C}};");

            // A margin of 1 is 1 cm, i.e. 10 mm on each side.
            Assert.Equal(Rectangle.FromLTRB(10, 20, 50, 60), Centimeters.GetRect(CheckMaskRuleDistanceUnit.Millimeters, 1));
            // 25.4 and 50.8 are truncated.
            Assert.Equal(Rectangle.FromLTRB(25, 25, 50, 50), Inches.GetRect(CheckMaskRuleDistanceUnit.Millimeters));
            // 56.693 and 283.465 are truncated.
            Assert.Equal(Rectangle.FromLTRB(56, 56, 283, 283), Millimeters.GetRect(CheckMaskRuleDistanceUnit.Points));
            // 300 mm is 11.81 in, truncated to 11.
            Assert.Equal(Rectangle.FromLTRB(0, 0, 11, 11), CheckMaskRule.Parse("{{All;Allowed;0mm;0mm;300mm;300mm;D}};").GetRect(CheckMaskRuleDistanceUnit.Inches));
        }

        [Fact]
        public void ViolationsBecomeShapesAndRuleSets()
        {
            // Width is right minus left and height bottom minus top: 30 − 10 = 20 mm and 50 − 20 =
            // 30 mm, then 4 − 1 = 3 cm and 3 − 2 = 1 cm. Report pages count from 0 and
            // PageSelection from 1, so Page:0 gives 1 and Page:2 gives 3; the third entry lacks
            // the Page: prefix and still yields 1.
            var Violations = "{CheckMask;mandatory;10mm;20mm;30mm;50mm;Adressfeld;Page:0}"
                + "{CheckMask;forbidden;1cm;2cm;4cm;3cm;Logo;Page:2}"
                + "{CheckMask;forbidden;5mm;5mm;6mm;6mm;Fold;1}";

            // The out sets gather the violated rules' names by their core word; Fold counts
            // although its page field differs.
            var Shapes = ParseShapes(PdfToolboxUtils.CheckMaskViolationToShapes(Violations, out var Mandatory, out var Forbidden));

            Assert.Equal(3, Shapes.Count);
            Assert.Equal("Rectangle", Shapes[0]["Type"].Value);
            Assert.Equal("10mm;20mm", Shapes[0]["Position"].Value);
            Assert.Equal("green", Shapes[0]["Color"].Value);
            Assert.Equal("20mm", Shapes[0]["Width"].Value);
            Assert.Equal("30mm", Shapes[0]["Height"].Value);
            Assert.Equal("1", Shapes[0]["PageSelection"].Value);
            Assert.Equal("red", Shapes[1]["Color"].Value);
            Assert.Equal("3cm", Shapes[1]["Width"].Value);
            Assert.Equal("1cm", Shapes[1]["Height"].Value);
            Assert.Equal("3", Shapes[1]["PageSelection"].Value);
            Assert.Equal("1", Shapes[2]["PageSelection"].Value);
            Assert.Equal(new HashSet<string> { "Adressfeld" }, Mandatory);
            Assert.Equal(new HashSet<string> { "Logo", "Fold" }, Forbidden);
        }

        [Fact]
        public void ViolationsStopAtMalformedEntry()
        {
            // The middle entry has no name field, so parsing ends there: only the shape and name
            // of First survive, and Last is never read.
            var Violations = "{CheckMask;forbidden;1mm;1mm;2mm;2mm;First;Page:0}"
                + "{CheckMask;forbidden;1mm;1mm;2mm;2mm;Page:0}"
                + "{CheckMask;mandatory;1mm;1mm;2mm;2mm;Last;Page:0}";

            var Shapes = ParseShapes(PdfToolboxUtils.CheckMaskViolationToShapes(Violations, out var Mandatory, out var Forbidden));

            Assert.Equal(1, Shapes.Count);
            Assert.Empty(Mandatory);
            Assert.Equal(new HashSet<string> { "First" }, Forbidden);
        }

        [Fact]
        public void ViolationSizesKeepTheDecimalPointInAnyCulture()
        {
            var Culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under de-DE, whose decimal separator is a comma, 10.5 must still be read and 30 −
            // 10.5 written as 19.5; the finally block restores the culture for other tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try {
                var Shapes = ParseShapes(PdfToolboxUtils.CheckMaskViolationToShapes("{CheckMask;forbidden;10.5mm;20mm;30mm;20.25mm;Logo;Page:0}", out _, out _));

                Assert.Equal("19.5mm", Shapes[0]["Width"].Value);
                Assert.Equal("0.25mm", Shapes[0]["Height"].Value);
            } finally {
                System.Globalization.CultureInfo.CurrentCulture = Culture;
            }
        }

        /// <summary>
        /// The shape list goes to the PDF module as written, a JSON array with no trailing comma.
        /// </summary>
        private static JSONArray ParseShapes(string Shapes)
        {
            // A trailing comma before the closing bracket fails this check before parsing.
            Assert.EndsWith("}]", Shapes);
            return JSON.Parse(Shapes).AsArray;
        }
    }
}
