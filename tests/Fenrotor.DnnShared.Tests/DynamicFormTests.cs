/*
 * Builds DynamicForm objects from a fixed XML definition of four fields (text box, date picker,
 * check box, check box list). The tests check the typed fields it parses, the default and posted
 * results it produces, and the collecting and restoring of values on nested Web controls. They
 * also cover refusing unsafe template markup and spreading a validation group. Form() sets up a
 * request before each parse, so every test gets a fresh form.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Web.UI.DynamicControls;
using Xunit;

namespace Fenrotor.DnnShared.Tests
{
    /// <summary>The dynamic form library (Fenrotor.Web.UI.DynamicControls).</summary>
    public class DynamicFormTests
    {
        /// <summary>
        /// The order of the fields matters: the first test expects the field types in this order,
        /// and Fields[0] is the required text box.
        /// </summary>
        private const string Definition = @"<fields>
  <field><textBox><id>Name</id><required>true</required><dataType>String</dataType><text><text en-US='Anonymous' /></text><textMode>SingleLine</textMode><wrap>true</wrap></textBox></field>
  <field><datePicker><id>When</id><required>true</required></datePicker></field>
  <field><checkBox><id>Agree</id><checked>true</checked></checkBox></field>
  <field><checkBoxList><id>Colours</id><listItems>
    <listItem><name><n en-US='Red' /></name><value>red</value><selected>true</selected></listItem>
    <listItem><name><n en-US='Blue' /></name><value>blue</value><selected>false</selected></listItem>
  </listItems></checkBoxList></field>
</fields>";

        private static DynamicForm Form()
        {
            Web.Request("http://127.0.0.1/Default.aspx");
            return new DynamicForm(XElement.Parse(Definition));
        }

        [Fact]
        public void DefinitionGivesTypedFieldsAndAMissingRequiredElementThrows()
        {
            var form = Form();
            Assert.Equal(new[] { typeof(TextBoxField), typeof(DatePickerField), typeof(Fenrotor.Web.UI.DynamicControls.CheckBoxField), typeof(CheckBoxListField) }, form.Fields.Select(f => f.GetType()));
            Assert.True(((TextBoxField)form.Fields[0]).Required);

            // A text box with only an id lacks elements the parser reads, and it fails with
            // NullReferenceException rather than a dedicated error.
            Assert.Throws<NullReferenceException>(() => new DynamicForm(XElement.Parse("<fields><field><textBox><id>Name</id></textBox></field></fields>")));
        }

        [Fact]
        public void ARequiredFieldStaysRequiredAfterSavingAndReloading()
        {
            var field = (TextBoxField)Form().Fields[0];
            // Writes the field back to XML and parses it again, so Required must survive the round
            // trip.
            Assert.True(new TextBoxField(field.ToXElement()).Required);
        }

        [Fact]
        public void InitialResultHoldsTheDefaultsAndTodayForARequiredDate()
        {
            var result = Form().InitialDynamicFormResult();
            Func<string, XElement> field = id => result.Elements("field").Single(f => (string)f.Attribute("id") == id);

            Assert.Equal("Anonymous", field("Name").Value);
            // The date field has no default, but being required it starts at today's UTC date.
            Assert.Equal(DateTime.UtcNow.Date, DateTime.Parse(field("When").Element("selected").Value).Date);
            Assert.Equal("true", field("Agree").Value);
            // Only the list item marked selected appears in the result: red, not blue.
            Assert.Equal(new[] { "red" }, field("Colours").Elements("selected").Select(s => s.Value));
        }

        [Fact]
        public void PostedValuesBecomeTheResult()
        {
            var posted = new NameValueCollection { { "Name", "Ann" }, { "When", "2024-05-01" }, { "Colours", "red,blue" } };
            var result = Form().ParseDynamicFormResult(posted, false, null);
            Func<string, XElement> field = id => result.Elements("field").Single(f => (string)f.Attribute("id") == id);

            Assert.Equal("Ann", field("Name").Value);
            Assert.Equal(new DateTime(2024, 5, 1), DateTime.Parse(field("When").Element("selected").Value));
            // "Agree" is absent from the posted values, as an unchecked HTML check box is never
            // posted, so it reads false even though it starts checked.
            Assert.Equal("false", field("Agree").Value);
            // A comma-separated posted value selects each listed item.
            Assert.Equal(new[] { "red", "blue" }, field("Colours").Elements("selected").Select(s => s.Value));
        }

        [Fact]
        public void ControlsAreCollectedAndRestoredFromAResult()
        {
            var panel = new Panel();
            var inner = new Panel();
            // The controls sit in an inner panel, so collecting and restoring must walk child
            // controls at any depth.
            panel.Controls.Add(inner);
            inner.Controls.Add(new TextBox { ID = "Name", Text = "Ann" });
            inner.Controls.Add(new CheckBox { ID = "Agree", Checked = true });
            var list = new CheckBoxList { ID = "Colours" };
            list.Items.Add(new ListItem("Red", "red"));
            list.Items.Add(new ListItem("Blue", "blue") { Selected = true });
            inner.Controls.Add(list);

            var result = new XElement("fields");
            DynamicForm.CollectDynamicFormResult(panel, result);
            // Values come out in control order: the text, the check box as "true", and the one
            // selected list value.
            Assert.Equal(new[] { "Ann", "true", "blue" }, result.Elements("field").Select(f => f.Value));

            ((TextBox)inner.Controls[0]).Text = "";
            ((CheckBox)inner.Controls[1]).Checked = false;
            // Selecting Red first shows that restoring changes the list's selection back to Blue.
            list.SelectedIndex = 0;
            DynamicForm.RestoreControlValuesFromResult(panel, result);
            Assert.Equal("Ann", ((TextBox)inner.Controls[0]).Text);
            Assert.True(((CheckBox)inner.Controls[1]).Checked);
            Assert.Equal("blue", list.SelectedValue);
        }

        [Fact]
        public void TemplateCodeWithServerCodeOrDataSourcesIsRefused()
        {
            Assert.True(DynamicForm.ValidateCode("<div><asp:TextBox ID='Name' runat='server' /></div>"));
            // Each of these markups carries inline code, a server-side script or a data source
            // control, and each must be refused. The plain server TextBox above is accepted.
            foreach (var code in new[] { "<%= DateTime.Now %>", "<%# Eval(\"x\") %>", "<script runat=\"server\">x</script>", "<asp:SqlDataSource ID='s' runat='server' />", "<asp:ObjectDataSource runat='server' />" })
                Assert.False(DynamicForm.ValidateCode(code));
        }

        [Fact]
        public void EveryNestedValidatorJoinsTheGroup()
        {
            var panel = new Panel();
            var inner = new Panel();
            panel.Controls.Add(inner);
            inner.Controls.Add(new RequiredFieldValidator());
            panel.Controls.Add(new RegularExpressionValidator());

            // One validator is nested one panel deep and the other sits directly in the outer
            // panel. Both must receive the group.
            DynamicForm.SetControlValidationGroup(panel, "Checkout");

            Assert.Equal("Checkout", ((BaseValidator)inner.Controls[0]).ValidationGroup);
            Assert.Equal("Checkout", ((BaseValidator)panel.Controls[1]).ValidationGroup);
        }
    }
}
