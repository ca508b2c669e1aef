/*
 * Fills an AppX manifest template with image paths from a ProjectImages table and returns the
 * document as UTF-8 text. The template is parsed into an XDocument, and elements are found through
 * a local XPath helper bound to the prefixes x and uap. Every path is written with backslashes. A
 * template that lacks a required element throws, and so does output that still contains the image
 * placeholder text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using WinPlayerBuildProgram.Data;
using System.Xml.Linq;
using System.Xml.XPath;
using NiceIO;

namespace WinPlayerBuildProgram
{
    static class WindowsAppManifestTemplateProcessor
    {
        static readonly XNamespace DefaultNamespace = "http://schemas.microsoft.com/appx/manifest/foundation/windows10";
        static readonly XNamespace UapNamespace = "http://schemas.microsoft.com/appx/manifest/uap/windows10";

        public static string CreateManifestFromTemplate(string template, ProjectImages images)
        {
            var manifest = XDocument.Parse(template);

            // Prefix x maps to the foundation namespace and uap to the UAP namespace for all XPath
            // queries below.
            var namespaceManager = new System.Xml.XmlNamespaceManager(new System.Xml.NameTable());
            namespaceManager.AddNamespace("x", DefaultNamespace.NamespaceName);
            namespaceManager.AddNamespace("uap", UapNamespace.NamespaceName);

            // Logo
            var logo = XPath(@"/x:Package/x:Properties/x:Logo", null);
            // Slashes are turned backward, e.g. Assets/Wide.png is written as Assets\Wide.png. The
            // logo, 150x150, 44x44 and wide entries are read without a null check, so they are
            // expected to be set.
            logo.Value = images[ImageType.APPLIST].ToString(SlashMode.Backward);

            // VisualElements
            var visualElements = XPath(@"/x:Package/x:Applications/x:Application/uap:VisualElements", null);
            visualElements.SetAttributeValue("Square150x150Logo", images[ImageType.UAP_SQUARE150X150LOGO].ToString(SlashMode.Backward));
            visualElements.SetAttributeValue("Square44x44Logo", images[ImageType.UAP_SQUARE44X44LOGO].ToString(SlashMode.Backward));

            //uap:DefaultTile
            var defaultTile = XPath("uap:DefaultTile", visualElements);
            defaultTile.SetAttributeValue("Wide310x150Logo", images[ImageType.UAP_WIDE310X150LOGO].ToString(SlashMode.Backward));
            // The 71x71 and 310x310 entries may be null; a null removes the attribute if it exists
            // instead of writing one.
            if (images[ImageType.UAP_SQUARE71X71LOGO] == null)
                defaultTile.Attribute("Square71x71Logo")?.Remove();
            else
                defaultTile.SetAttributeValue("Square71x71Logo", images[ImageType.UAP_SQUARE71X71LOGO].ToString(SlashMode.Backward));

            if (images[ImageType.UAP_SQUARE310X310LOGO] == null)
            {
                defaultTile.Attribute("Square310x310Logo")?.Remove();

                //find ShowOn Tile="square310x310Logo"
                var showNameOnTilesElem = defaultTile.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName == "ShowNameOnTiles" && x.Name.NamespaceName == UapNamespace);
                var showOnAttributes = showNameOnTilesElem?.Descendants(UapNamespace + "ShowOn").Select(x => x.Attribute("Tile")).Where(x => x != null).ToArray();
                if (showOnAttributes != null)
                    foreach (var attr in showOnAttributes)
                    {
                        if (attr?.Value == "square310x310Logo")
                        {
                            attr.Parent?.Remove();
                            break;
                        }
                    }
            }
            else
                defaultTile.SetAttributeValue("Square310x310Logo", images[ImageType.UAP_SQUARE310X310LOGO].ToString(SlashMode.Backward));

            // UTF-8
            using (var stringWriter = new Utf8StringWriter())
            {
                // Saving through Utf8StringWriter makes the XML declaration say utf-8 instead of
                // the UTF-16 a plain StringWriter reports.
                manifest.Save(stringWriter);
                var kTmpPlaceholder = "**UNITY_IMAGE_PLACEHOLDER**";
                var output = stringWriter.ToString();
                // Placeholder text left after saving means the template has image slots this
                // method does not fill.
                if (output.Contains(kTmpPlaceholder))
                    throw new Exception("AppXManifest template contained unexpected image placeholders");
                return output;
            }

            // local functions
            XElement XPath(string xpath, XNode parent)
            {
                // The path is resolved against parent when one is given, otherwise against the
                // whole document. A missing element throws with the path in the message.
                var element = (parent ?? manifest).XPathSelectElement(xpath, namespaceManager);
                if (element == null)
                    throw new Exception("Manifest template didn't have a \"" + xpath + "\" element");
                return element;
            }
        }

        // StringWriter forcing UTF-8
        class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// Overriding only Encoding is enough to change the declared encoding of the saved XML.
            /// </summary>
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
} // namespace WinPlayerBuildProgram
