/*
 * Parses CSS-like style text into three lookups that map property names to string values: class
 * rules, mx| element rules and a single global block. Both constructors pass raw text to Init.
 * Init strips whitespace once and then runs three separate regex passes over the same string.
 * FromNode accepts only an fx:Style element and reads its inner text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Magic.Gui.Unity.Controls
{
    public class Styles
    {
        /// <summary>
        /// Keyed by class name without the leading dot. A property repeated within a class
        /// overwrites the earlier value, and a class that appears twice merges into the same inner
        /// dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> RuleStyles =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Keyed by element type, with the mx| prefix rewritten to mx:, so mx|Button is stored
        /// under mx:Button.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> MixinStyles =
            new Dictionary<string, Dictionary<string, string>>();

        public Dictionary<string, string> GlobalStyles = new Dictionary<string, string>();

        public Styles(XmlNode styleNode)
        {
            Init(styleNode.InnerText);
        }

        public Styles(string content)
        {
            Init(content);
        }

        /// <summary>
        /// Returns null for a null node or for any element other than fx:Style.
        /// </summary>
        public static Styles FromNode(XmlNode node)
        {
            if (node == null || node.Name != "fx:Style")
            {
                return null;
            }

            return new Styles(node);
        }

        private void Init(string content)
        {
            // Without Multiline, ^ anchors only at the start of the string, so only a leading
            // @...; directive is dropped. All whitespace is removed everywhere, including inside
            // values, so "1px solid" becomes "1pxsolid".
            content = Regex.Replace(content, @"(^@[^;]*;|\s)", string.Empty);
            // For example, ".title { color: #fff; size: 12 }" becomes .title{color:#fff;size:12},
            // which yields RuleStyles["title"] = {color:"#fff", size:"12"}. The last property
            // needs no trailing semicolon.
            var styleRegex = Regex.Matches(content, @"\.(\w+){([^}]*)}").Cast<Match>();
            foreach (GroupCollection groups in styleRegex.Select(k => k.Groups))
            {
                var name = groups[1].Value;
                var ruleContent = groups[2].Value;
                var contentRegex = Regex.Matches(ruleContent, @"(\w+):([^;]+)").Cast<Match>();
                foreach (GroupCollection contentGroup in contentRegex.Select(k => k.Groups))
                {
                    // The inner dictionary is created inside the property loop, so a rule with no
                    // properties leaves no entry at all.
                    if (!RuleStyles.ContainsKey(name))
                    {
                        RuleStyles[name] = new Dictionary<string, string>();
                    }

                    RuleStyles[name][contentGroup[1].Value] = contentGroup[2].Value;
                }
            }

            var mxRegex = Regex.Matches(content, @"(mx\|\w+){([^}]*)}").Cast<Match>();
            foreach (GroupCollection groups in mxRegex.Select(k => k.Groups))
            {
                var name = groups[1].Value.Replace("mx|", "mx:");
                var mixinContent = groups[2].Value;
                var contentRegex = Regex.Matches(mixinContent, @"(\w+):([^;]+)").Cast<Match>();
                foreach (GroupCollection contentGroup in contentRegex.Select(k => k.Groups))
                {
                    if (!MixinStyles.ContainsKey(name))
                    {
                        MixinStyles[name] = new Dictionary<string, string>();
                    }

                    MixinStyles[name][contentGroup[1].Value] = contentGroup[2].Value;
                }
            }

            // Only the first global block is read. The \s* never matches anything here, because
            // whitespace is already gone.
            var globalRegex = Regex.Match(content, @"global\s*{([^}]*)}");
            if (!string.IsNullOrEmpty(globalRegex.Value))
            {
                var globalContent = globalRegex.Groups[1].Value;
                var contentRegex = Regex.Matches(globalContent, @"(\w+):([^;]+)").Cast<Match>();
                foreach (GroupCollection contentGroup in contentRegex.Select(k => k.Groups))
                {
                    GlobalStyles[contentGroup[1].Value] = contentGroup[2].Value;
                }
            }
        }
    }
}
