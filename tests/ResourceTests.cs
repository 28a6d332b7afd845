/*
 * Tests resource lookup from the assembly that holds TemplateTranslator, the default about
 * information that ApplicationVersion builds for a product name or a type, and TemplateTranslator
 * rendering a ComponentSnapShot for each output target. The asserted defaults come from the
 * library's own resources and assembly version, not from anything the tests supply.
 */
using System;
using System.Drawing;
using System.IO;
using AldeVex.Util;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ResourceLoaderResolvesStringsAndTextFilesAndRejectsMissingNames()
        {
            ResourceLoader loader = new ResourceLoader(typeof(TemplateTranslator));
            Assert.Equal("TemplateMappings.xml", loader.ResolveString("TemplateMappings"));
            // A missing string key gives an empty string, while a missing bitmap throws; see the
            // loop below.
            Assert.Equal("", loader.ResolveString("NoSuchKey"));
            // GetTextFile takes the same key that ResolveString maps to a file name, and returns
            // the file's content.
            Assert.Contains("<Mapping>", loader.GetTextFile("TemplateMappings"));
            Assert.Contains("xsl:stylesheet", loader.GetTextFile("ComponentSnapShotText"));

            // A second lookup of a missing name gives the same error, not a cache clash.
            for (int i = 0; i < 2; i++)
            {
                ApplicationException ex = Assert.Throws<ApplicationException>(() => loader.GetBitmap("NoSuchBitmap"));
                Assert.Contains("NoSuchBitmap", ex.Message);
            }
        }

        [Fact]
        public void ApplicationVersionGivesDefaultsForClassNamesAndTypes()
        {
            string foundationVersion = typeof(ApplicationVersion).Assembly.GetName().Version.ToString();
            // A product name with no entries of its own falls back to the defaults checked below.
            // The internal version is the library assembly's version.
            AboutInfo byName = ApplicationVersion.GetAboutInfo("ResourceTestsProduct", false);
            Assert.Equal("", byName.PublishedName);
            Assert.Equal("1.0", byName.ExternalVersion);
            Assert.Equal(foundationVersion, byName.InternalVersion);
            Assert.Equal("Copyright (c) AldeVex. All rights reserved.", byName.Legal);
            Assert.Equal(Color.DarkBlue, byName.VersionColor);
            Assert.Equal(new Size(8, 8), byName.Offset);
            Assert.Equal(10f, byName.FontSize);
            Assert.Null(byName.ProductImage);
            // A second request for the same name returns the same cached instance.
            Assert.Same(byName, ApplicationVersion.GetAboutInfo("ResourceTestsProduct", false));

            AboutInfo byType = ApplicationVersion.GetAboutInfo(typeof(SnapShot), false);
            // ToString gives the external version followed by the internal version in parentheses.
            Assert.Equal("1.0 (" + foundationVersion + ")", byType.ToString());
            Assert.Equal(byName.Legal, byType.Legal);
            // No product image is embedded, so asking for one fails.
            Assert.Throws<ApplicationException>(() => ApplicationVersion.GetAboutInfo(typeof(SnapShot), true));
        }

        [Fact]
        public void TemplateTranslatorRendersComponentSnapShotForEachTarget()
        {
            string image = Path.Combine(Path.GetTempPath(), "shots", "cam1.jpg");
            ComponentSnapShot snap = new ComponentSnapShot { ImageUrl = "file://" + image, ComponentID = Guid.NewGuid(), TimeStamp = new DateTime(2020, 1, 2) };
            TemplateTranslator translator = new TemplateTranslator();

            string html = translator.TransformForHTMLEmail(snap);
            // The HTML email output keeps the full file URL as the image source.
            Assert.Contains("<img src=\"file://" + image + "\">", html);
            Assert.Contains(snap.ComponentID.ToString(), html);
            // Print output, and Transform with the email target and false, produce the same text
            // as the HTML email.
            Assert.Equal(html, translator.TransformForPrint(snap));
            Assert.Equal(html, translator.Transform(snap, TemplateTranslator.EmailHtmlTarget, false));
            // HTML export rewrites the source to the image's folder and file name, joined with a
            // backslash.
            Assert.Contains("<img src=\"shots\\cam1.jpg\">", translator.TransformForHtmlExport(snap));

            string text = translator.TransformForTextEmail(snap);
            Assert.Contains("Image: file://" + image + "\n", text);
            Assert.DoesNotContain("<", text);

            // An unmapped type, an unknown target and a null target each throw
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => translator.Transform("not mapped", TemplateTranslator.PrintTarget));
            Assert.Throws<ApplicationException>(() => translator.Transform(snap, "Fax"));
            Assert.Throws<ApplicationException>(() => translator.GetTemplate(typeof(ComponentSnapShot), null));
        }
    }
}
