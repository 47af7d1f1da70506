/*
 * Extension and helper methods over System.Xml nodes: finding children, reading typed attributes,
 * writing element text, pruning empty fields from entry records, pretty-printing, and comparing
 * two trees. AreEqual gives a yes/no structural match, while GetDifferences walks both trees
 * together and appends a (path, localValue, newValue) tuple for each attribute, text or child that
 * differs, recursing into matched children. Both methods pair children by name instead of
 * position, matching the k-th same-named child on one side with the k-th on the other. Temporary
 * lists, dictionaries and string builders come from CollectionCache scopes and are returned when
 * each scope ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Ixretec.SystemCore
{
    public static class XmlUtilities
    {
        /// <summary>
        /// Searches one level only, returning the first direct child whose Name matches; a null
        /// node or no match gives null.
        /// </summary>
        public static XmlNode FindChild(this XmlNode node, string zName)
        {
            if (node == null)
                return null;

            for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.Name == zName)
                    return child;
            }

            return null;
        }
        
        /// <summary>
        /// The attribute's integer value, or defaultValue when it is missing or not an integer.
        /// </summary>
        public static int GetIntAttribute(XmlNode node, string zName, int defaultValue)
        {
            XmlAttribute attribute = node?.Attributes?[zName];
            return (attribute != null && int.TryParse(attribute.Value, out int value)) ? value : defaultValue;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case, with surrounding whitespace
        /// trimmed, so values like "1" or "yes" fall back to defaultValue, as does a missing node
        /// or attribute.
        /// </summary>
        public static bool GetBoolAttribute(XmlNode node, string zName, bool defaultValue)
        {
            XmlAttribute attribute = node?.Attributes?[zName];
            return (attribute != null && bool.TryParse(attribute.Value, out bool value)) ? value : defaultValue;
        }

        public static void WriteElementString(XmlWriter writer, string node, string value)
        {
            // Values containing <, > or & go into a CDATA section so they appear literally instead
            // of as entities; a null value throws on Contains.
            if (value.Contains("<") || value.Contains(">") || value.Contains("&"))
            {
                writer.WriteStartElement(node);
                writer.WriteCData(value);
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteElementString(node, value);
            }
        }

        /// <summary>
        /// Removes empty child elements directly under each top-level entry, after skipping leading
        /// comments and the first skipFirstEntries entries; deeper levels are left untouched.
        /// </summary>
        public static void StripEmptyEntryFields(XmlDocument doc, int skipFirstEntries)
        {
            XmlElement root = doc.DocumentElement;
            if (root == null)
                return;

            XmlNode entryNode = root.FirstChild;
            
            // Skip comments
            while (entryNode != null && entryNode.NodeType == XmlNodeType.Comment)
                entryNode = entryNode.NextSibling;

            // Each skipped entry also skips any comments after it, so comments never count toward
            // skipFirstEntries; running out of siblings leaves entryNode null and nothing is
            // stripped.
            if (skipFirstEntries > 0)
            {
                while (skipFirstEntries > 0)
                {
                    entryNode = entryNode?.NextSibling;

                    // Skip comments
                    while (entryNode != null && entryNode.NodeType == XmlNodeType.Comment)
                        entryNode = entryNode.NextSibling;

                    skipFirstEntries--;
                }
            }

            // Comments among later entries are visited too, but they have no children, so nothing
            // is removed from them.
            for (XmlNode entry = entryNode; entry != null; entry = entry.NextSibling)
            {
                XmlNode child = entry.FirstChild;
                while (child != null)
                {
                    // The next sibling is captured first, because RemoveChild detaches child and
                    // its NextSibling would then no longer lead onward.
                    XmlNode nextChild = child.NextSibling;
                    // Case where empty tag: ie <tag />
                    if (child is XmlElement asElement && asElement.IsEmpty)
                    {
                        // IsEmpty is true for the self-closing form even when attributes are
                        // present, so <tag a="1"/> is removed.
                        entry.RemoveChild(child);
                    }
                    // Case where has instantiated tag but nothing within: ie <tag></tag>
                    else if (child.NodeType == XmlNodeType.Element && String.IsNullOrEmpty(child.InnerXml))
                    {
                        // InnerXml excludes attributes, so <tag a="1"></tag> is removed as well.
                        entry.RemoveChild(child);
                    }

                    child = nextChild;
                }
            }
        }

        /// <summary>
        /// Writes only the node's content through WriteContentTo, not its own start and end tags,
        /// indenting that many characters per level; any exception comes back as its message
        /// instead of being thrown.
        /// </summary>
        public static string ToString(this XmlNode node, int indentation)
        {
            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    using (XmlTextWriter xw = new XmlTextWriter(sw))
                    {
                        xw.Formatting = Formatting.Indented;
                        xw.Indentation = indentation;
                        node.WriteContentTo(xw);
                    }
                    // Read after the writer has been disposed, which flushes its buffered output
                    // into the StringWriter.
                    return sw.ToString();
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Order-insensitive comparison; children are matched by name, so with repeated names each
        /// child is compared to the next unmatched same-named one. The debug flag is unused and null
        /// arguments throw.
        /// </summary>
        public static bool AreEqual(this XmlNode node, XmlNode other, bool debug = false)
        {
            // Return immediately if we are the same object
            if (node == other)
                return true;

            // Compare attributes
            if (node.Attributes != null && other.Attributes != null && node.Attributes.Count != other.Attributes.Count)
            {
                // Applies only when both nodes have attribute collections; non-element nodes have
                // null Attributes and skip this check.
                return false;
            }

            // Early out
            if (node.OuterXml == other.OuterXml)
                return true;

            // Compare inner values
            if (node.ChildNodes.Count != other.ChildNodes.Count)
            {
                // Identical markup has already returned true, so what follows only accepts trees
                // whose attributes or children appear in a different order.
                return false;
            }
            
            // Compare text
            if (node.ChildNodes.Count == 1 && node.InnerText != other.InnerText)
            {
                // With a single child, such as one text node, differing InnerText decides the
                // result without recursing.
                return false;
            }

            // Compare attributes
            if (node.Attributes != null && node.Attributes.Count > 0)
            {
                // Each attribute of node is looked up by name in a pooled copy of other's
                // attributes; a missing name or a different value fails.
                using (var scope = CollectionCache.GetListScoped<XmlAttribute>())
                {
                    var otherAttrs = scope.Value;
                    other.Attributes.ForEach<XmlAttribute>(x => otherAttrs.Add(x));
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        var temp = otherAttrs.Find(x => x.Name == attr.Name);
                        if (temp == null)
                            return false;
                        else if (temp.Value != attr.Value)
                            return false;
                    }
                }
            }

            // Compare child nodes
            if (node.ChildNodes.Count > 0)
            {
                using (var scope = CollectionCache.GetListScoped<XmlNode>())
                {
                    var otherNodes = scope.Value;
                    other.ChildNodes.ForEach<XmlNode>(x => otherNodes.Add(x));
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        var ch = otherNodes.Find(x => x.Name == child.Name);
                        if (ch == null)
                            return false;
                        // Removing the match from the pooled copy keeps a second same-named child
                        // of node from pairing with it again; the pair is then compared
                        // recursively.
                        otherNodes.Remove(ch);
                        
                        // Compare
                        if (!child.AreEqual(ch))
                            return false;
                    }
                }
            }


            // Everything matched regardless of order; for example, <a x="1" y="2"/> equals <a
            // y="2" x="1"/>.
            return true;
        }

        /// <summary>
        /// Paths join element names with "/", add ".name" for an attribute, and add ":k" for the
        /// k-th same-named child; child and text differences put node's content in localValue and
        /// other's in newValue.
        /// </summary>
        public static void GetDifferences(this XmlNode node, 
                                          XmlNode other, 
                                          List<(string path, string localValue, string newValue)> differences, 
                                          StringBuilder parentTraversal = null)
        {
            if (node == other)
                return;

            bool releaseParentOnCapture = false;
            // Only the outermost call rents a builder here and releases it at the end; recursive
            // calls receive the caller's currentTraversal.
            if (parentTraversal == null)
            {
                parentTraversal = CollectionCache.GetStringBuilder();
                releaseParentOnCapture = true;
            }

            using (var scope = CollectionCache.GetStringBuilderScoped())
            using (var scope2 = CollectionCache.GetStringBuilderScoped())
            {
                var currentTraversal = scope.Value;
                var tempSB = scope2.Value;

                // For example, currentTraversal "root/item", delimiter ".", append "id" and i -1
                // give "root/item.id"; the delimiter is skipped when the path is empty.
                string ConstructTraversal(string delimeter, string append, int i)
                {
                    tempSB.Clear().Append(currentTraversal);
                    if (tempSB.Length > 0)
                    {
                        tempSB.Append(delimeter);
                    }
                    tempSB.Append(append);

                    if (i >= 0)
                    {
                        tempSB.Append(":").Append(i);
                    }

                    return tempSB.ProfiledToString();
                }

                // The Document node adds no name, so paths begin at the root element.
                if (node.NodeType != XmlNodeType.Document)
                {
                    if (parentTraversal.Length > 0)
                    {
                        currentTraversal.Append(parentTraversal).Append("/");
                    }
                    currentTraversal.Append(node.Name);
                }

                // Compare attr
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        // An attribute that is missing from other or has a different value there
                        // is reported under path.attributeName.
                        XmlAttribute otherAttr = other.Attributes[attribute.Name];
                        if (otherAttr == null)
                            differences.Add(
                                (path: ConstructTraversal(".", attribute.Name, -1), 
                                newValue: attribute.Value,
                                localValue: ""));
                        else if (otherAttr.Value != attribute.Value)
                            differences.Add(
                                (path: ConstructTraversal(".", attribute.Name, -1), 
                                newValue: attribute.Value,
                                localValue: otherAttr.Value));

                    }
                }
                // Second pass, reporting attributes found only on other; shared attributes were
                // handled above.
                if (other.Attributes != null && other.Attributes.Count > 0)
                {
                    foreach (XmlAttribute attr in other.Attributes)
                    {
                        var temp = node.Attributes[attr.Name];
                        if (temp == null)
                        {
                            differences.Add(
                                (path: ConstructTraversal(".", attr.Name, -1), 
                                newValue: "", 
                                localValue: attr.Value));
                        }
                    }
                }


                // Compare children
                using (var scope3 = CollectionCache.GetDictionaryScoped<string, int>())
                using (var scope4 = CollectionCache.GetDictionaryScoped<string, int>())
                {
                    var localNameToFrequency = scope3.Value;
                    var otherNameToFrequency = scope4.Value;
                    foreach (XmlNode c in node.ChildNodes)
                    {
                        localNameToFrequency[c.Name] = DictionaryUtilities.GetOrDefault(localNameToFrequency, c.Name, 0) + 1;
                    }
                    foreach (XmlNode c in other.ChildNodes)
                    {
                        otherNameToFrequency[c.Name] = DictionaryUtilities.GetOrDefault(otherNameToFrequency, c.Name, 0) + 1;
                    }



                    // FirstChild == LastChild identifies exactly one child only when HasChildNodes
                    // is true, so true here means at least one side has a single child.
                    bool hasOneChildOrLess = (node.HasChildNodes && node.FirstChild == node.LastChild)
                        || (other.HasChildNodes && other.FirstChild == other.LastChild);
                    // The whole inner markup is compared as one value; for example, <a>text</a>
                    // against <a><b/></a> gives one difference, "text" versus "<b />".
                    if (hasOneChildOrLess && (!node.HasChildNodes || !other.HasChildNodes || node.FirstChild.Name != other.FirstChild.Name))
                    {
                        // Possibly not pure xml nodes
                        if(node.InnerXml != other.InnerXml)
                        {
                            differences.Add(
                                (path: ConstructTraversal("", "", -1), 
                                localValue: node.InnerXml, 
                                newValue: other.InnerXml));
                        }
                    }
                    else if (hasOneChildOrLess && 
                        node.FirstChild != null && 
                        other.FirstChild != null && 
                        node.FirstChild.NodeType == other.FirstChild.NodeType
                        && (node.FirstChild.NodeType == XmlNodeType.CDATA || node.FirstChild.NodeType == XmlNodeType.Text)
                        && node.FirstChild.Value != other.FirstChild.Value)
                    {
                        // Matching single text or CDATA children whose values differ are reported
                        // under the bare node path.
                        differences.Add(
                            (path: ConstructTraversal("", "", -1), 
                            localValue: node.FirstChild.Value, 
                            newValue: other.FirstChild.Value));
                    }
                    else
                    {
                        // Compare child nodes
                        if (node.ChildNodes.Count > 0)
                        {
                            using (var scope5 = CollectionCache.GetDictionaryScoped<string, int>())
                            {
                                var ocurrences = scope5.Value;
                                foreach (XmlNode child in node.ChildNodes)
                                {
                                    // The k-th same-named child of node is paired with the k-th of
                                    // other in document order; for example, node's second <item>
                                    // meets other's second <item>.
                                    var ch = other.FindChildOccurrence(child.Name, DictionaryUtilities.GetOrDefault(ocurrences, child.Name, 0));
                                    if (ch == null)
                                    {
                                        // An unpaired child of node is reported with its full
                                        // markup as localValue and an indexed path such as
                                        // root/item:1.
                                        differences.Add(
                                            (path: ConstructTraversal("/", child.Name, DictionaryUtilities.GetOrDefault(ocurrences, child.Name, 0)), 
                                            localValue: child.OuterXml, 
                                            newValue: ""));
                                    }
                                    else
                                    {
                                        // Recurses with currentTraversal as the parent path, so
                                        // nested differences carry full paths.
                                        child.GetDifferences(ch, differences, currentTraversal);
                                    }
                                    ocurrences[child.Name] = DictionaryUtilities.GetOrDefault(ocurrences, child.Name, 0) + 1;
                                }
                            }
                        }


                        // Look for any in the other document that are new
                        if (other.ChildNodes.Count > 0)
                        {
                            using (var scope5 = CollectionCache.GetDictionaryScoped<string, int>())
                            {
                                var ocurrences = scope5.Value;
                                foreach (XmlNode child in other.ChildNodes)
                                {
                                    // Reverse pass using the same pairing, reporting only other's
                                    // unpaired children, since paired ones were already recursed
                                    // into.
                                    var ch = node.FindChildOccurrence(child.Name, DictionaryUtilities.GetOrDefault(ocurrences, child.Name, 0));
                                    if (ch == null)
                                    {
                                        differences.Add(
                                            (path: ConstructTraversal("/", child.Name, DictionaryUtilities.GetOrDefault(ocurrences, child.Name, 0)), 
                                            localValue: "", 
                                            newValue: child.OuterXml));

                                    }
                                    ocurrences[child.Name] = DictionaryUtilities.GetOrDefault(ocurrences, child.Name, 0) + 1;
                                }
                            }
                        }

                    }
                }
                
            }

            if (releaseParentOnCapture)
            {
                // Returns the builder rented by the outermost call to the cache.
                CollectionCache.ReleaseStringBuilder(ref parentTraversal);
            }
        }

        /// <summary>
        /// Returns the zero-based i-th direct child with that name, or null when there are fewer;
        /// for example, i = 1 skips the first match.
        /// </summary>
        internal static XmlNode FindChildOccurrence(this XmlNode xmlNode, string name, int i)
        {
            int numOcurrences = 0;
            foreach (XmlNode child in xmlNode.ChildNodes)
            {
                if (child.Name == name)
                {
                    if (numOcurrences == i)
                        return child;
                    ++numOcurrences;
                }
            }

            return null;
        }
    }
}
