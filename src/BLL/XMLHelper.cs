/*
 * Static helpers that parse, reformat, query and edit XML text and LINQ to XML documents. Each
 * lookup and update builds names in the root element's namespace, so elements in any other
 * namespace are not matched. The two formatters return the input unchanged when it won't parse.
 * The two document builders log the parse error through BaseDAL and return an empty document. The
 * response helpers strip a delimiter from raw text before formatting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using CYRINO.CORE.DAL;

namespace CYRINO.CORE.BLL
{
    public class XMLHelper
    {
        /// <summary>
        /// Reparses the text and writes it back out with default indentation, so
        /// "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;" becomes three lines with an indented "&lt;b /&gt;". Null
        /// or malformed input comes back as given.
        /// </summary>
        public static string FormatXml(string xml)
        {
            try
            {
                var doc = XDocument.Parse(xml);
                return doc.ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }

        public static string FormatXmlToHumanRead(string xml)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                XElement element = XElement.Parse(xml);

                // Drops the declaration and puts each attribute on its own line, so <a x="1"
                // y="2"/> becomes "<a" followed by indented x="1" and y="2" /> lines.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.Indent = true;
                settings.NewLineOnAttributes = true;

                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    element.Save(writer);
                }

                // Read only after the using block, because disposing the writer flushes its
                // buffered output into sb.
                return sb.ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }

        /// <summary>
        /// Lazily matches the root element and all of its descendants named elementName in the
        /// root's namespace. xDoc must have a root.
        /// </summary>
        public static IEnumerable<XElement> GetElementList(XDocument xDoc, string elementName)
        {
            XNamespace ns = xDoc.Root.Name.Namespace;
            return xDoc.Descendants(XName.Get(elementName, ns.NamespaceName));
        }

        public static string GetElementValue(XDocument xDoc, string elementName)
        {
            XNamespace ns = xDoc.Root.Name.Namespace;
            var element = xDoc.Descendants(XName.Get(elementName, ns.NamespaceName)).FirstOrDefault();
            return element?.Value;
        }

        /// <summary>
        /// Takes the first elementName2 found inside any elementName1, in document order. Value
        /// joins all descendant text, and the result is null when no such pair exists.
        /// </summary>
        public static string GetElementValue(XDocument xDoc, string elementName1, string elementName2)
        {
            XNamespace ns = xDoc.Root.Name.Namespace;
            var element = xDoc.Descendants(XName.Get(elementName1, ns.NamespaceName)).Descendants(XName.Get(elementName2, ns.NamespaceName)).FirstOrDefault();
            return element?.Value;
        }

        public static XDocument MakeXDocument(string xml)
        {
            // Starts empty so that a parse failure still returns a document. That document's Root
            // is null, though, and the lookup helpers here need a root.
            XDocument xdoc = new XDocument();

            try
            {
                xdoc = XDocument.Parse(xml);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return xdoc ;
        }

        public static XmlDocument MakeXMLDocument(string xml)
        {
            XmlDocument xdoc = new XmlDocument ();

            try
            {
                xdoc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return xdoc;
        }

        /// <summary>
        /// The matching element must exist, because with no match the assignment goes through a
        /// null element and throws. Setting Value replaces all of the element's child content with
        /// the text.
        /// </summary>
        public static void UpdateElement(XDocument xDoc, string elementName, string sValue)
        {
            XNamespace ns = xDoc.Root.Name.Namespace;

            var element = xDoc.Descendants(XName.Get(elementName, ns.NamespaceName)).FirstOrDefault();
            element.Value = sValue;
        }

        public static void UpdateElement(XDocument xDoc, string elementName1, string elementName2, string sValue)
        {
            XNamespace ns = xDoc.Root.Name.Namespace;

            var element = xDoc.Descendants(XName.Get(elementName1, ns.NamespaceName)).Descendants(XName.Get(elementName2, ns.NamespaceName)).FirstOrDefault();
            element.Value = sValue;
        }

        public static void UpdateElement(XDocument xDoc, string elementName1, string elementName2, string elementName3, string sValue)
        {
            XNamespace ns = xDoc.Root.Name.Namespace;

            var element = xDoc.Descendants(XName.Get(elementName1, ns.NamespaceName)).Descendants(XName.Get(elementName2, ns.NamespaceName))
                .Descendants(XName.Get(elementName3, ns.NamespaceName)).FirstOrDefault();
            element.Value = sValue;
        }

        /// <summary>
        /// Removes every occurrence of recordDelimiter, then formats the text with attributes on
        /// separate lines. A null result or delimiter throws.
        /// </summary>
        public static string GetRespondedResultToTEXT(string result, string recordDelimiter)
        {
            try
            {
                return FormatXmlToHumanRead(result.Replace(recordDelimiter, string.Empty));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static string GetRespondedResultToXML(string result, string recordDelimiter)
        {
            try
            {
                return FormatXml(result.Replace(recordDelimiter, string.Empty));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
 }
