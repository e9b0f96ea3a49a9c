/*
 * Turns an XML form definition into typed field objects and moves form answers between ASP.NET
 * controls, posted name/value data and a flat XML result made of "field" elements keyed by an "id"
 * attribute. The constructor builds Fields from the definition, and InitialDynamicFormResult and
 * ParseDynamicFormResult walk those fields to produce a result. The static
 * CollectDynamicFormResult overloads either read a result straight from a live control tree or
 * finish one by writing embedded base64 files to disk. RestoreControlValuesFromResult goes the
 * other way, finding controls by id and pushing stored values back into them. FieldResult reads
 * one field element back into an object.
 */
using Fenrotor.Data.Dnn;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
    /// <summary>
    /// Holds the ordered field definitions of one form; every instance method depends on Fields
    /// having been filled by the XElement constructor.
    /// </summary>
    public class DynamicForm
    {
        #region ----- Constructors -----

        /// <summary>
        /// Leaves Fields null, so an instance made here must have Fields assigned before
        /// InitialDynamicFormResult or ParseDynamicFormResult enumerate it.
        /// </summary>
        private DynamicForm()
        {
        }

        /// <summary>
        /// Each child of xFields is a wrapper whose first child element names the field type and is
        /// itself handed to that type's constructor, e.g. &lt;field&gt;&lt;textBox
        /// .../&gt;&lt;/field&gt; yields a TextBoxField built from the textBox element.
        /// </summary>
        public DynamicForm(XElement xFields)
        {
            // Starts empty so a null definition, or one with no recognised types, still gives a
            // usable zero-field form.
            Fields = new List<Field>();

            if(xFields != null)
                foreach(XElement xField in xFields.Elements())
                {
                    // Only the first child element of each wrapper counts; any later siblings are
                    // ignored.
                    XElement xFieldType = xField.Elements().FirstOrDefault();
                    // Wrappers with no child element are skipped rather than causing an error.
                    if(xFieldType != null)
                    {
                        // The XName comparison is case-sensitive, so "Calendar" or "TextBox" would
                        // fall through every branch and the wrapper would be dropped silently.
                        if(xFieldType.Name == "calendar")
                        {
                            CalendarField calendarField = new CalendarField(xFieldType);
                            Fields.Add(calendarField);
                        }

                        else if(xFieldType.Name == "checkBox")
                        {
                            CheckBoxField checkBoxField = new CheckBoxField(xFieldType);
                            Fields.Add(checkBoxField);
                        }

                        else if(xFieldType.Name == "checkBoxList")
                        {
                            CheckBoxListField checkBoxListField = new CheckBoxListField(xFieldType);
                            Fields.Add(checkBoxListField);
                        }

                        else if(xFieldType.Name == "datePicker")
                        {
                            DatePickerField datePickerField = new DatePickerField(xFieldType);
                            Fields.Add(datePickerField);
                        }

                        else if(xFieldType.Name == "dropDownList")
                        {
                            DropDownListField dropDownListField = new DropDownListField(xFieldType);
                            Fields.Add(dropDownListField);
                        }

                        else if(xFieldType.Name == "fileUpload")
                        {
                            FileUploadField fileUploadField = new FileUploadField(xFieldType);
                            Fields.Add(fileUploadField);
                        }

                        else if(xFieldType.Name == "hidden")
                        {
                            // Inside this namespace the bare name HiddenField resolves to the
                            // field-definition class, not the web control, which is why the web
                            // control is written out in full elsewhere in this file.
                            HiddenField hiddenField = new HiddenField(xFieldType);
                            Fields.Add(hiddenField);
                        }

                        else if(xFieldType.Name == "listBox")
                        {
                            ListBoxField listBoxField = new ListBoxField(xFieldType);
                            Fields.Add(listBoxField);
                        }

                        else if(xFieldType.Name == "literal")
                        {
                            LiteralField literalField = new LiteralField(xFieldType);
                            Fields.Add(literalField);
                        }

                        else if(xFieldType.Name == "radioButtonList")
                        {
                            RadioButtonListField radioButtonListField = new RadioButtonListField(xFieldType);
                            Fields.Add(radioButtonListField);
                        }

                        else if(xFieldType.Name == "textBox")
                        {
                            TextBoxField textBoxField = new TextBoxField(xFieldType);
                            Fields.Add(textBoxField);
                        }
                    }
                }
        }

        #endregion

        #region ----- Properties -----

        /// <summary>
        /// Keeps definition order, which is also the order of the field elements in the results
        /// built from it.
        /// </summary>
        public List<Field> Fields { get; set; }

        #endregion

        #region ----- Functions -----

        /// <summary>
        /// Walks the whole control tree depth-first; a validator gets the group and its own
        /// children are not visited, while every other control is descended into.
        /// </summary>
        public static void SetControlValidationGroup(Control ctl, String validationGroup)
        {
            // Lets callers pass a missing container without checking first.
            if(ctl == null)
                return;

            foreach(Control childControl in ctl.Controls)
            {
                if(childControl is BaseValidator)
                    ((BaseValidator)childControl).ValidationGroup = validationGroup;
                else
                    SetControlValidationGroup(childControl, validationGroup);
            }
        }

        /// <summary>
        /// Returns false as soon as any of the listed patterns occurs anywhere in the text and true
        /// only when none match; an empty string therefore returns true.
        /// </summary>
        public static bool ValidateCode(String code)
        {
            // Singleline lets the lazy ".+?" cross line breaks, so a script tag whose attributes
            // span several lines is still caught.
            if(Regex.Match(code, @"<script[^>]+?runat=""server"".+?>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<%\s", RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<%@\s", RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<%#\s", RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<%\$\s", RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<%:\s", RegexOptions.IgnoreCase).Success)
                return false;
            // Unlike the other inline markers this one needs no whitespace after it, so "<%=x%>"
            // is matched directly.
            if(Regex.Match(code, @"<%=", RegexOptions.IgnoreCase).Success)
                return false;
            // These four checks look only for the opening tag prefix, so any attributes or casing
            // after it still match.
            if(Regex.Match(code, @"<asp:SqlDataSource", RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<asp:ObjectDataSource", RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<asp:LinqDataSource", RegexOptions.IgnoreCase).Success)
                return false;
            if(Regex.Match(code, @"<asp:EntityDataSource", RegexOptions.IgnoreCase).Success)
                return false;
            return true;
        }

        /// <summary>
        /// Reads a result without saving uploads; because files are recorded only when saved, file
        /// upload controls produce no element through this overload.
        /// </summary>
        public static void CollectDynamicFormResult(Control ctl, XElement xDoc)
        {
            DynamicForm.CollectDynamicFormResult(ctl, xDoc, false, null);
        }

        /// <summary>
        /// Appends one field element per recognised control found under ctl, using the control's ID
        /// as the id; recognised controls are not descended into, while every other control is
        /// searched recursively so nested containers are covered.
        /// </summary>
        public static void CollectDynamicFormResult(Control ctl, XElement xDoc, bool savePostedFile, String fileUploadFolder)
        {
            // A null container adds nothing, which also ends the recursion safely.
            if(ctl == null)
                return;

            foreach(Control childControl in ctl.Controls)
            {
                if(childControl is TextBox)
                {
                    XElement xField = new XElement("field",
                        new XAttribute("id", childControl.ID),
                        ((TextBox)childControl).Text
                    );
                    xDoc.Add(xField);
                }

                // This if starts a separate else-if chain from the TextBox check above, so the
                // branches that follow decide how every non-hidden control is handled.
                if(childControl is System.Web.UI.WebControls.HiddenField)
                {
                    XElement xField = new XElement("field",
                        new XAttribute("id", childControl.ID),
                        ((System.Web.UI.WebControls.HiddenField)childControl).Value
                        );
                    xDoc.Add(xField);
                }
                else if(childControl is Calendar)
                {
                    XElement xField = new XElement("field",
                        new XAttribute("id", childControl.ID)
                    );

                    // Each selected date becomes its own "selected" child; a calendar with no
                    // selection gives an empty field element.
                    foreach(DateTime selectedValue in ((Calendar)childControl).SelectedDates)
                        xField.Add(new XElement("selected", selectedValue));

                    xDoc.Add(xField);
                }
                else if(childControl is CheckBox)
                {
                    // The Boolean content is written as "true" or "false", which is what the
                    // restore methods feed to bool.Parse.
                    XElement xField = new XElement("field",
                        new XAttribute("id", childControl.ID),
                        ((CheckBox)childControl).Checked
                        );
                    xDoc.Add(xField);
                }
                else if(childControl is FileUpload)
                {
                    FileUpload fileUpload = (FileUpload)childControl;
                    // Without a saved file nothing is added, so the result has no element at all
                    // for that upload control.
                    if(savePostedFile && fileUpload.HasFile)
                    {
                        if(!Directory.Exists(fileUploadFolder))
                            Directory.CreateDirectory(fileUploadFolder);

                        // The stored name is a fresh GUID plus the client file's extension, e.g.
                        // "report.pdf" becomes "<guid>.pdf", so two uploads of the same name never
                        // overwrite each other.
                        String storageFileName = Guid.NewGuid().ToString() + Path.GetExtension(fileUpload.PostedFile.FileName);
                        // Trimming then re-adding one backslash gives a single separator whether
                        // or not the folder ends in one, e.g. "uploads\" and "uploads" both give
                        // "uploads\<guid>.pdf".
                        String storageFilePath = fileUploadFolder.TrimEnd('\\') + "\\" + storageFileName;
                        fileUpload.PostedFile.SaveAs(storageFilePath);

                        XElement xField = new XElement("field",
                            new XAttribute("id", childControl.ID)
                            );

                        XElement xPostedFile = new XElement("postedFile");
                        xField.Add(xPostedFile);

                        // Both the client's original name and the GUID storage name are kept, so
                        // the file can be found on disk and still shown under its own name.
                        xPostedFile.Add(new XElement("fileName", fileUpload.PostedFile.FileName));
                        xPostedFile.Add(new XElement("contentLength", fileUpload.PostedFile.ContentLength));
                        xPostedFile.Add(new XElement("contentType", fileUpload.PostedFile.ContentType));
                        xPostedFile.Add(new XElement("storageFileName", storageFileName));
                        xDoc.Add(xField);
                    }
                }
                else if(childControl is ListControl)
                {
                    // Covers every ListControl subclass; only selected items are written, one
                    // "selected" child each, using the item value rather than its text.
                    XElement xField = new XElement("field",
                        new XAttribute("id", childControl.ID)
                    );

                    foreach(ListItem listItem in ((ListControl)childControl).Items)
                    {
                        if(listItem.Selected)
                            xField.Add(new XElement("selected", listItem.Value));
                    }

                    xDoc.Add(xField);
                }
                else
                {
                    CollectDynamicFormResult(childControl, xDoc, savePostedFile, fileUploadFolder);
                }
            }
        }

        /// <summary>
        /// Finishes an XML result in place: each field whose postedFile holds a base64 "data" child
        /// has that data written to disk and swapped for a storageFileName child, and the same xDoc
        /// is returned.
        /// </summary>
        public static XElement CollectDynamicFormResult(XElement xDoc, bool savePostedFile, String fileUploadFolder)
        {
            if(xDoc == null)
                return null;

            foreach(XElement xField in xDoc.Elements("field"))
            {
                // Only the first postedFile per field is looked at, and nothing happens at all
                // when savePostedFile is false.
                XElement xPostedFile = xField.Elements("postedFile").FirstOrDefault();
                if(xPostedFile !=  null & savePostedFile)
                {
                    // A postedFile without data, such as the empty placeholder from
                    // ParseDynamicFormResult, is left untouched.
                    XElement xFileData = xPostedFile.Elements("data").FirstOrDefault();
                    if(xFileData != null)
                    {
                        if(!Directory.Exists(fileUploadFolder))
                            Directory.CreateDirectory(fileUploadFolder);

                        // First() throws when the postedFile has no fileName child, so any field
                        // carrying data must also carry its name.
                        String storageFileName = Guid.NewGuid().ToString() + Path.GetExtension(xPostedFile.Elements("fileName").First().Value);
                        String storageFilePath = fileUploadFolder.TrimEnd('\\') + "\\" + storageFileName;
                        // Convert.FromBase64String throws FormatException on text that is not
                        // valid base64, stopping the loop with the earlier files already written.
                        File.WriteAllBytes(storageFilePath, Convert.FromBase64String(xFileData.Value));

                        // Removing the payload after writing keeps the returned XML small and
                        // leaves only the storage reference behind.
                        xFileData.Remove();

                        xPostedFile.Add(new XElement("storageFileName", storageFileName));
                    }
                }
            }
            
            return xDoc;
        }

        /// <summary>
        /// Builds the starting result from the field definitions alone, with no posted data, in the
        /// same element shape the parsing and collecting methods produce.
        /// </summary>
        public XElement InitialDynamicFormResult()
        {
            XElement xFields = new XElement("fields");

            foreach(Field field in Fields)
            {
                // The cast below assumes both date field types derive from DateField and would
                // throw otherwise.
                if(field is CalendarField || field is DatePickerField)
                {
                    DateField df = (DateField)field;
                    XElement xField = new XElement("field",
                        new XAttribute("id", df.ID)
                    );

                    // Non-required date fields get an empty element; required ones default to
                    // their configured dates, or to the current UTC time when none are configured.
                    if(df.Required)
                    {
                        if(df.SelectedDates.Count == 0)
                            xField.Add(new XElement("selected", DateTime.UtcNow));
                        else
                        {
                            foreach(DateTime selectedDate in df.SelectedDates)
                                xField.Add(new XElement("selected", selectedDate));
                        }
                    }

                    xFields.Add(xField);
                }
                else if(field is CheckBoxField)
                {
                    CheckBoxField cbf = (CheckBoxField)field;
                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID),
                        cbf.Checked
                    );
                    xFields.Add(xField);
                }
                else if(field is FileUploadField)
                {
                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID)
                    );

                    // An empty postedFile child marks the upload slot; its details are filled in
                    // later when a file is actually saved.
                    xField.Add(new XElement("postedFile"));

                    xFields.Add(xField);
                }
                else if(field is HiddenField)
                {
                    HiddenField hf = (HiddenField)field;
                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID),
                        hf.Value
                    );
                    xFields.Add(xField);
                }
                else if(field is TextBoxField)
                {
                    TextBoxField tf = (TextBoxField)field;
                    // The starting text goes through ContentLocale.GetValue before being stored,
                    // rather than being used raw.
                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID),
                        ContentLocale.GetValue(tf.Text)
                    );
                    xFields.Add(xField);
                }
                else if(field is ListField)
                {
                    // Only list items flagged Selected in the definition are written, by value; a
                    // definition type matching none of these branches adds no element.
                    ListField lf = (ListField)field;

                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID)
                    );

                    foreach(ListItemField item in lf.ListItems)
                    {
                        if(item.Selected)
                            xField.Add(new XElement("selected", item.Value));
                    }

                    xFields.Add(xField);
                }
            }

            return xFields;
        }

        /// <summary>
        /// Rebuilds a result from posted name/value data keyed by field ID, producing one element
        /// per recognised field in definition order.
        /// </summary>
        public XElement ParseDynamicFormResult(NameValueCollection resultCollection, bool savePostedFile, String fileUploadFolder)
        {
            XElement xFields = new XElement("fields");

            foreach(Field field in Fields)
            {
                if(field is CalendarField || field is DatePickerField)
                {
                    DateTime? value = null;

                    // A missing or unparsable date leaves the field element empty instead of
                    // failing the whole parse.
                    if(resultCollection[field.ID] != null)
                    {
                        DateTime dateValue;
                        if(DateTime.TryParse(resultCollection[field.ID], out dateValue))
                            value = dateValue;
                    }

                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID)
                    );

                    if(value != null)
                        xField.Add(new XElement("selected", value.Value.ToString("o")));

                    xFields.Add(xField);
                }
                else if(field is CheckBoxField)
                {
                    // Browsers send a checkbox only when it is checked, so mere presence of the
                    // key gives true and absence gives false, whatever value was posted.
                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID),
                        resultCollection.AllKeys.Contains(field.ID)
                        );
                    xFields.Add(xField);
                }
                else if(field is FileUploadField)
                {
                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID)
                    );

                    // Posted name/value data carries no file content, so only the empty
                    // placeholder is written here.
                    xField.Add(new XElement("postedFile"));

                    xFields.Add(xField);
                }
                else if(field is HiddenField ||
                    field is TextBoxField)
                {
                    // When the key is missing the null content is dropped by XElement, giving an
                    // empty field element.
                    XElement xField = new XElement("field",
                        new XAttribute("id", field.ID),
                        resultCollection[field.ID]
                    );
                    xFields.Add(xField);
                }
                else if(field is ListField)
                {
                    XElement xField = new XElement("field",
                       new XAttribute("id", field.ID)
                   );

                    if(resultCollection[field.ID] != null)
                    {
                        // Multiple selections arrive comma-joined, e.g. "a,,b" gives "selected"
                        // children "a" and "b" with the empty piece skipped; a value that itself
                        // contains a comma is split apart.
                        foreach(String item in resultCollection[field.ID].Split(',').Where(item => !String.IsNullOrEmpty(item)))
                            xField.Add(new XElement("selected", item));
                    }

                    xFields.Add(xField);
                }
            }

            return xFields;
        }

        /// <summary>
        /// For each key, finds the control with that ID anywhere under ctl and sets its value;
        /// Calendar and list values are '|'-separated here, not comma-separated as in
        /// ParseDynamicFormResult.
        /// </summary>
        public static void RestoreControlValuesFromResult(Control ctl, NameValueCollection dynamicFormCollection)
        {
            if(dynamicFormCollection != null)
                foreach(String key in dynamicFormCollection)
                {
                    // Any failure, such as an unparsable date or Boolean, is swallowed per key so
                    // the remaining keys are still restored.
                    try
                    {
                        // Keys matching no control are ignored.
                        Control c = WebControls.Util.FindControlRecursive(ctl, key);
                        if(c != null)
                        {
                            if(c is TextBox)
                                ((TextBox)c).Text = dynamicFormCollection[key];
                            else if(c is System.Web.UI.WebControls.HiddenField)
                                ((System.Web.UI.WebControls.HiddenField)c).Value = dynamicFormCollection[key];
                            else if(c is Calendar)
                            {
                                ((Calendar)c).SelectedDates.Clear();

                                // The dates were cleared first, so a parse failure part-way keeps
                                // only the dates added before it.
                                foreach(String strDate in dynamicFormCollection[key].Split('|'))
                                    ((Calendar)c).SelectedDates.Add(DateTime.Parse(strDate));
                            }
                            else if(c is CheckBox)
                            {
                                ((CheckBox)c).Checked = bool.Parse(dynamicFormCollection[key]);
                            }
                            else if(c is ListControl)
                            {
                                ((ListControl)c).SelectedIndex = -1;
                                // Selection is cleared via SelectedIndex = -1 first, then every
                                // item whose value equals a listed entry is selected; for "a|b"
                                // both items are selected on a multi-select list.
                                foreach(String item in dynamicFormCollection[key].Split('|'))
                                    foreach(ListItem listItem in ((ListControl)c).Items)
                                    {
                                        if(listItem.Value == item)
                                            listItem.Selected = true;
                                    }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
        }

        /// <summary>
        /// Same restoring as the NameValueCollection overload but reading an XML result;
        /// Descendants finds field elements at any depth, not only direct children.
        /// </summary>
        public static void RestoreControlValuesFromResult(Control ctl, XElement xDynamicFormResult)
        {
            if(xDynamicFormResult != null)
                foreach(XElement xField in xDynamicFormResult.Descendants("field"))
                {
                    try
                    {
                        // A field without an id attribute throws here and is skipped by the catch
                        // below.
                        Control c = WebControls.Util.FindControlRecursive(ctl, xField.Attribute("id").Value);
                        if(c != null)
                        {
                            if(c is TextBox)
                                ((TextBox)c).Text = xField.Value;
                            else if(c is System.Web.UI.WebControls.HiddenField)
                                ((System.Web.UI.WebControls.HiddenField)c).Value = xField.Value;
                            else if(c is Calendar)
                            {
                                ((Calendar)c).SelectedDates.Clear();

                                // Each "selected" child is parsed as one date, matching the
                                // elements written by the collect and parse methods.
                                foreach(XElement xSelectedValue in xField.Descendants("selected"))
                                    ((Calendar)c).SelectedDates.Add(DateTime.Parse(xSelectedValue.Value));
                            }
                            else if(c is CheckBox)
                                ((CheckBox)c).Checked = bool.Parse(xField.Value);
                            else if(c is ListControl)
                            {
                                ((ListControl)c).SelectedIndex = -1;

                                foreach(XElement xSelectedValue in xField.Descendants("selected"))
                                    foreach(ListItem listItem in ((ListControl)c).Items)
                                    {
                                        // Comparison is by item value and case-sensitive, so a
                                        // stored value with different casing selects nothing.
                                        if(listItem.Value == xSelectedValue.Value)
                                            listItem.Selected = true;
                                    }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
        }

        #endregion
    }

    /// <summary>
    /// Describes one option of a list field: Name holds its label element, Value the string written
    /// to results when it is selected, and Selected defaults to false.
    /// </summary>
    public class ListItemField
    {
        #region ----- Constructors -----
        public ListItemField()
        {
        }

        public ListItemField(XElement name, String value)
        {
            Name = name;
            Value = value;
        }

        #endregion

        #region ----- Properties -----

        public XElement Name { get; set; }
        public String Value { get; set; }
        public Boolean Selected { get; set; }

        #endregion
    }

    /// <summary>
    /// Object form of one result "field" element, with its id, text value, selected values and any
    /// posted file details.
    /// </summary>
    public class FieldResult
    {
        #region ----- Constructors -----

        public FieldResult()
        {
            this.PostedFile = new PostedFileResult();
            this.SelectedValues = new List<string>();
        }

        /// <summary>
        /// Constructor.
        /// Input an XElement "field" element, then you got a C# object.
        /// </summary>
        public FieldResult(XElement xField)
        {
            // Both collections are created up front so callers never see null even when xField is
            // null or lacks those children.
            this.PostedFile = new PostedFileResult();
            this.SelectedValues = new List<string>();

            if(xField != null)
            {
                if(xField.Attribute("id") != null)
                    this.ID = xField.Attribute("id").Value;
                // XElement.Value joins the text of all descendants, so for a field with "selected"
                // or postedFile children this also includes their concatenated text.
                if(xField.Value != null)
                    this.Value = xField.Value;

                this.SelectedValues = new List<string>();
                foreach(XElement xSelected in xField.Elements("selected"))
                {
                    this.SelectedValues.Add(xSelected.Value);
                }

                XElement xPostedFile = xField.Element("postedFile");
                if(xPostedFile != null)
                {
                    this.PostedFile = new PostedFileResult();
                    // int.Parse throws on a non-numeric contentLength, so a malformed result fails
                    // here rather than giving a zero length.
                    if(xField.Element("postedFile").Element("contentLength") !=  null)
                        this.PostedFile.ContentLength = int.Parse(xField.Element("postedFile").Element("contentLength").Value);
                    if(xField.Element("postedFile").Element("contentType") !=  null)
                        this.PostedFile.ContentType = xField.Element("postedFile").Element("contentType").Value;
                    if(xField.Element("postedFile").Element("fileName") !=  null)
                        this.PostedFile.FileName = xField.Element("postedFile").Element("fileName").Value;
                    if(xField.Element("postedFile").Element("storageFileName") !=  null)
                        this.PostedFile.StorageFileName = xField.Element("postedFile").Element("storageFileName").Value;
                }
            }
        }
        #endregion

        #region ----- Properties -----

        public String ID { get; set; }

        public String Value { get; set; }

        public List<String> SelectedValues { get; set; }

        #endregion

        #region ----- Functions -----

        /// <summary>
        /// Return an XElement result of current Field Result.
        /// This result XML can be parsed by DynamicForm instance.
        /// </summary>
        public XElement ToXElement()
        {
            // Writes the id, one "selected" child per entry and Value as text; PostedFile is not
            // written, and a null ID makes the XAttribute constructor throw.
            return new XElement("field",
                new XAttribute("id", this.ID),
                from selectedValue in this.SelectedValues
                select new XElement("selected", selectedValue),
                this.Value);
        }

        #endregion

        #region ----- Properties -----

        /// <summary>
        /// Always non-null after either constructor; fields without a postedFile element keep an
        /// empty instance.
        /// </summary>
        public PostedFileResult PostedFile { get; set; }

        #endregion


    }
}
