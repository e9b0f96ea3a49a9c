/*
 * Checks three things: that XslTokenTransform renders XSL written with braces in place of angle
 * brackets against an element, that its escaping round-trips unchanged, and that XslTransform
 * throws InvalidOperationException for a stylesheet that does not compile.
 */
using System.Xml.Linq;
using Fenrotor.Xml.Xsl;
using Xunit;

public class XmlXslTests
{
    [Fact]
    public void TokenTransformRendersTheXslTokensOfATemplate()
    {
        var product = new XElement("product", new XElement("name", "Pen"));
        Assert.Equal("Name: Pen", XslTokenTransform.Transform(product, "Name: {xsl:value-of select='/product/name'/}", false));
        Assert.Equal("<b>Pen</b>, Pen", XslTokenTransform.Transform(product, "{xsl:element name='b'}{xsl:value-of select='/product/name'/}{/xsl:element}, {xsl:value-of select='/product/name'/}", false));
    }

    [Fact]
    public void EscapedTokensComeBackUnchanged()
    {
        const string template = "{xsl:if test='a'}x{/xsl:if}";
        Assert.Equal(template, XslTokenTransform.UnescapeTokens(XslTokenTransform.EscapeTokens(template)));
    }

    [Fact]
    public void AStylesheetThatDoesNotCompileIsRefused()
    {
        // xsl:bogus is not an XSL element, and in a version 1.0 stylesheet that stops compilation.
        Assert.Throws<System.InvalidOperationException>(() => new XslTransform().Transform(new XElement("a"), "<xsl:transform version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:bogus/></xsl:transform>"));
    }
}
