namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Resource keys of the order-line tables and line descriptions the checkout builds; each
    /// name is the key of its text in the display's resource file.
    /// </summary>
    public enum LocalizedKeys
    {
        BookingStartDate, BookingStopDate, Components, DynamicFormResult, ElementAttributesQty, HasThumbnail, ImageAlternateText, IsBooking, Label, PartName, Price, ProductFullName, Quantity, SalesOrderDetailID, Static, Thumbnail, TotalAmount, XAttribute_ElementType, XAttribute_Prompt, XElement_Element, XElement_HtmlBreak, XElement_HtmlBreakClose, XElement_HtmlBreakSelf, XElement_HtmlBreakSpace, XElement_HtmlItalic, XElement_HtmlItalicEnd, XElement_HtmlNewLine, XElement_HtmlStrong, XElement_HtmlStrongColon, XElement_HtmlStrongEnd, XElement_HtmlUnderline, XElement_HtmlUnderlineEnd
    }
}
